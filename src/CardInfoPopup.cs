using TMPro;
using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// Card details: the card, its name, rarity and description, level, combo count, a note about the
/// card from the caller, and tabs with its skills and health by level. A card in the player's
/// inventory can be upgraded from here through the UpgradeCardPopup this popup keeps; an uncrafted
/// mythic is crafted (CraftCardPopup) once its fragments suffice, else the popup tells where to find
/// them (FragmentCallToActionPopup). The screen's card lists are told what changed.
/// </summary>
public class CardInfoPopup : Popup
{
    public PrefabProxy CardProxy;
    public GameObject UpgradeCardPopupPrefab;

    public TextMeshPro NameText;
    public TextMeshPro RarityText;
    public TextMeshPro DescriptionText;
    public GameObject LevelPanel;
    public TextMeshPro LevelText;
    public GameObject ComboCountPanel;
    public TextMeshPro ComboCountText;
    public GameObject CommentPanel;
    public TextMeshPro CommentText;
    public tk2dSprite CommentImage;
    public GameObject UpgradeButton;

    public GameObject DetailsPanel;
    public tk2dUIToggleButtonGroup Tabs;
    public GameObject[] TabPanels;
    public CardSkillsView SkillsView;
    public HealthProgressionView HealthView;

    public CardViewFull Card { get; private set; }
    public UpgradeCardPopup UpgradeCardPopup { get; private set; }

    /// <summary>
    /// These flags stay set across uses of the same popup; Init reads them.
    /// </summary>
    public bool ShowUpgrade { get; set; } = true;
    public bool ShowLevel { get; set; } = true;
    public bool ShowDetails { get; set; } = true;
    public bool ShowComboCount { get; set; } = true;
    public bool IsRewardCard { get; set; }
    public bool IsOpponentCard { get; set; }
    public int DefaultSelectedTabIndex { get; set; }

    private ServiceCardData _cardData;
    private CardViewFull _sourceCard;

    void OnDestroy()
    {
        if (UpgradeCardPopup != null)
        {
            Destroy(UpgradeCardPopup.gameObject);
        }
    }

    /// <summary>
    /// comment is a note shown under the card, e.g. why it does not combo, with commentImage as its
    /// banner sprite. The upgrade popup is loaded here, so callers can set it up before Show.
    /// </summary>
    public CardInfoPopup Init(ServiceCardData cardData, CardViewFull cardView, string comment = null, string commentImage = null)
    {
        base.Init();

        if (Card == null)
        {
            Card = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
        }
        if (ShowUpgrade && UpgradeCardPopup == null)
        {
            UpgradeCardPopup = Managers.Popup.Load<UpgradeCardPopup>(UpgradeCardPopupPrefab);
            UpgradeCardPopup.DontDestroyOnHide = true;
            UpgradeCardPopup.setOnHide(OnUpgradeCardPopupHidden);
        }

        _sourceCard = cardView;

        CommentPanel.SetActive(comment != null);
        if (comment != null)
        {
            CommentText.text = comment;
            if (commentImage != null)
            {
                CommentImage.SetSprite(commentImage);
            }
        }
        CommentImage.gameObject.SetActive(commentImage != null);

        DetailsPanel.SetActive(ShowDetails);
        Tabs.SelectedIndex = DefaultSelectedTabIndex;

        ShowCard(cardData);

        return this;
    }

    /// <summary>
    /// Fills everything that depends on the card. In battle the card shows the attack and health
    /// it has now, taken from the tapped card.
    /// </summary>
    private void ShowCard(ServiceCardData cardData)
    {
        _cardData = cardData;

        Card.initialize(cardData, CardView.CardStatus.ui);
        if (_sourceCard != null && _sourceCard.cardID == cardData.CardID)
        {
            Card.health = _sourceCard.health;
            Card.attack = _sourceCard.attack;
        }

        NameText.text = cardData.BaseCard.Name;
        RarityText.text = cardData.BaseCard.RarityDescription;
        DescriptionText.text = cardData.BaseCard.Desc;

        LevelPanel.SetActive(ShowLevel);
        LevelText.text = LocalizationUtil.LocalizeUI("Level") + " " + cardData.Level + "/" + cardData.MaxLevel;

        ComboCountPanel.SetActive(ShowComboCount);
        ComboCountText.text = Managers.Combo.GetCombosByComboCardID(cardData.CardID).Count.ToString();

        // Only the player's own inventory cards can be upgraded, and uncrafted mythics crafted.
        UpgradeButton.SetActive(ShowUpgrade && !IsRewardCard && !IsOpponentCard && (cardData.IsUncrafted || Managers.Deck.GetCard(cardData.UnitIndex) != null));

        SkillsView.showSkillsForCard(cardData.CardID, cardData.Level);
        HealthView.showHealthProgressionForCard(cardData.CardID, cardData.Level);
        OnTabChange();
    }

    /// <summary>
    /// Tab i shows TabPanels[i].
    /// </summary>
    public void OnTabChange()
    {
        for (int i = 0; i < TabPanels.Length; i++)
        {
            TabPanels[i].SetActive(i == Tabs.SelectedIndex);
        }
    }

    /// <summary>
    /// Button handler for the upgrade button.
    /// </summary>
    public void OnUpgrade()
    {
        if (_cardData.IsUncrafted)
        {
            ShowCraftPopup();
        }
        else
        {
            ShowUpgradePopup();
        }
    }

    /// <summary>
    /// Crafting needs the fragments of the first level; the screen's lists are rebuilt once the
    /// card has been crafted.
    /// </summary>
    private void ShowCraftPopup()
    {
        if (!_cardData.IsReadyToUpgrade)
        {
            Managers.Popup.Load<FragmentCallToActionPopup>(null).Init(_cardData).Show();
            return;
        }
        CraftCardPopup popup = Managers.Popup.Load<CraftCardPopup>(null).Init(_cardData, Card);
        popup.setOnHide((Popup a) =>
        {
            InventoryCard crafted = Managers.Deck.GetMythicCardById(_cardData.CardID);
            if (popup.cardCrafted && crafted != null)
            {
                ShowCard(new ServiceCardData(crafted));
                Messenger.Broadcast("REFRESH_CARD_INVENTORY");
            }
        });
        popup.Show();
    }

    public void ShowUpgradePopup()
    {
        UpgradeCardPopup.Init(_cardData.UnitIndex, Card).Show();
    }

    /// <summary>
    /// After an upgrade this popup shows the card as it is now. A fusion (the card became another
    /// unit), a mythic or a deck change rebuilds the screen's lists; a plain upgrade updates the
    /// one card.
    /// </summary>
    private void OnUpgradeCardPopupHidden(Popup popup)
    {
        if (!UpgradeCardPopup.changesMade)
        {
            return;
        }
        UnitIndex unitIndex = UpgradeCardPopup.cardData.UnitIndex;
        bool fused = unitIndex != _cardData.UnitIndex;
        if (Managers.Deck.GetCard(unitIndex) != null)
        {
            ShowCard(new ServiceCardData(Managers.Deck.GetCard(unitIndex)));
        }
        if (UpgradeCardPopup.needCardScrollerUpdate || UpgradeCardPopup.isMythic || fused)
        {
            Messenger.Broadcast("REFRESH_CARD_INVENTORY");
        }
        else if (Managers.Deck.GetCard(unitIndex) != null)
        {
            Messenger<ServiceCardData>.Broadcast("UPDATE_CARD_IN_INVENTORY", _cardData);
        }
    }

    /// <summary>
    /// Tags the skill icon at index so the tutorial can highlight it. BoardView renames the icons
    /// back to "Icon" when the popup hides.
    /// </summary>
    public void SetCardSkillHighlightableForTutorial(int index)
    {
        if (index < 0 || index >= Card.SkillIcons.Length)
        {
            return;
        }
        Card.SkillIcons[index].name = "TutorialSkillIcon";
        Managers.Tutorial.SetHighlightable(Card.SkillIcons[index].gameObject);
    }
}
