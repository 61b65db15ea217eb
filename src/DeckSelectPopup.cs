/*
 * Lists the player's enabled decks for selection, plus an add-deck button while the player is
 * below the maximum deck count. The parameterless Init opens an editable list whose selection
 * becomes the active deck on hide. The deck-ID overload is read-only and only records
 * SelectedDeckID for the caller. A "NEW_DECK_ADDED" message rebuilds the list while keeping the
 * scroll position.
 */
using UnityEngine;
using static DorvaDex.AbstractManagers;
using LanviMex.Utils;
using TMPro;

public class DeckSelectPopup : Popup
{
    public tk2dUIScrollableArea DeckListScroller;
    public tk2dUILayoutContainerSizer DeckListContainer;
    public TextMeshPro TitleText;

    /// <summary>
    /// Set by each Init overload. It decides whether entries are built as editable and whether
    /// OnHide saves the selection.
    /// </summary>
    public bool _isEditable = false;

    public GameObject DeckEntryPrefab;
    public GameObject AddDeckButtonPrefab;

    /// <summary>
    /// The deck selected at Init, kept so a caller can compare it with SelectedDeckID.
    /// </summary>
    public int OriginalSelectedDeckID { get; private set; }
    public int SelectedDeckID { get; private set; }

    private void Awake()
    {
        // Registered here and removed in OnDestroy, so each registration is paired with a removal.
        Messenger.AddListener("NEW_DECK_ADDED", updateDecks);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("NEW_DECK_ADDED", updateDecks);
    }
    
    public DeckSelectPopup Init(string title = "")
    {
        base.Init();

        _isEditable = true;
        initializeDeckList();

        OriginalSelectedDeckID = Managers.Deck.CurrentDeckID;
        SelectDeck(Managers.Deck.CurrentDeckID);
        TitleText.text = (title != string.Empty) ? title : LocalizationUtil.LocalizeUI("Deck Selection", null);
        return this;
    }

    public DeckSelectPopup Init(int currentDeckID, string title = "")
    {
        base.Init();

        _isEditable = false;
        initializeDeckList();

        // Passing 0 means "use the player's current deck".
        if (currentDeckID == 0)
        {
            currentDeckID = Managers.Deck.CurrentDeckID;
        }
        OriginalSelectedDeckID = currentDeckID;
        SelectDeck(currentDeckID);
        TitleText.text = (title != string.Empty) ? title : LocalizationUtil.LocalizeUI("Deck Selection", null); ;
        return this;
    }

    private void updateDecks()
    {
        initializeDeckList(false);
        // After the rebuild, the selection goes back to the current deck, dropping a choice that
        // was not saved.
        SelectDeck(Managers.Deck.CurrentDeckID);
    }

    private void initializeDeckList(bool resetScroller = true)
    {
        // The container is cleared first so rebuilt entries are not added twice.
        DeckListContainer.Clear();

        int numDecks = Managers.Player.NumDecksEnabled;
        // Takes the first NumDecksEnabled entries of Decks, in order.
        for(int i = 0; i < numDecks; ++i)
        {
            ServiceDeckData deck = Managers.Deck.Decks[i];
            DeckEntry entry = Instantiate(DeckEntryPrefab).GetComponent<DeckEntry>();
            entry.initialize(deck, _isEditable);
            entry.name = "DeckEntry " + deck.DeckID;
            // A tap selects the deck and closes the popup; in editable mode the hide then saves
            // the choice.
            entry.SetOnTap(delegate
            {
                SelectDeck(entry.Model.DeckID, true);
            });
            entry.SetOnRename(delegate
            {
                Managers.Popup.Load<DeckRenamePopup>(null).Init(entry.Model.DeckID).Show();
            });
            DeckListContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }

        if(numDecks < Managers.Player.ConfigData.MaximumNumDecks)
        {
            GameObject button = Instantiate(AddDeckButtonPrefab);
            button.name = "AddDeckButton";
            DeckListContainer.AddLayout(button.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }

        // Sets the scroll length to the laid-out content height.
        DeckListScroller.ContentLength = DeckListContainer.GetInnerSize().y;

        if(resetScroller)
        {
            // The scroll position is reset to the top only when resetScroller is true, as in the
            // Init calls.
            DeckListContainer.transform.localPosition = new Vector3(DeckListContainer.transform.localPosition.x, 0, DeckListContainer.transform.localPosition.z);
        }
    }

    public void SelectDeck(int deckID, bool closePopup = false)
    {
        SelectedDeckID = deckID;

        for(int i = 0; i < DeckListContainer.transform.childCount; ++i)
        {
            DeckEntry entry = DeckListContainer.transform.GetChild(i).GetComponent<DeckEntry>();
            // Children without a DeckEntry, such as the add-deck button, are skipped.
            if(entry != null)
            {
                entry.IsSelected = (entry.Model.DeckID == SelectedDeckID);
            }
        }

        if(closePopup)
        {
            Hide();
        }
    }

    public void OnAddDeck()
    {
        LoadingPopup loading = Managers.Popup.Loading(string.Empty);
        // The list is not rebuilt in this callback.
        Managers.Deck.AddDeck(delegate(SetDeckResponse x)
        {
            Managers.Tutorial.EventTriggered("deckAdded", null);
            loading.Hide();
        });
    }

    private void OnDeckAdded()
    {
        Messenger.RemoveListener("PLAYER_SETTING_UPDATED", OnDeckAdded);
    }

    public override void OnHide()
    {
        // Makes no server call when the list is read-only or the selection is unchanged. Otherwise
        // the hide finishes only after SetActiveDeck replies.
        if(!_isEditable || SelectedDeckID == Managers.Deck.CurrentDeckID)
        {
            base.OnHide();
            return;
        }

        LoadingPopup loading = Managers.Popup.Loading(string.Empty);
        Managers.Deck.SetActiveDeck(SelectedDeckID, delegate(SetDeckResponse x)
        {
            loading.Hide();
            base.OnHide();
        });
    }
}
