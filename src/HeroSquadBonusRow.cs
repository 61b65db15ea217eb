/*
 * Fills one training bonus row from boost data: a percentage label, an optional unit-type icon
 * with the content shifted to make room, and an icon chosen by boost type. It also builds the text
 * that ShowTooltip later shows in a popup.
 */
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class HeroSquadBonusRow : MonoBehaviour
{
  public Transform BonusContainer;
  public AssetPrefab ItemIconAsset;
  public tk2dSprite StatIcon;
  public TextMeshPro BonusText;
  public tk2dSprite IPIcon;

  private string _tooltipText;

  public void Init(ServiceHeroTrainingBoostLevelData bonusData)
  {
    // Multiplier is a fraction. 0.15 becomes "+15%".
    int bonusAmount = Mathf.RoundToInt(bonusData.Multiplier * 100);
    string bonusText = "+" + bonusAmount + "%";
    BonusText.text = bonusText;

    // IPModifier is looked up as a unit type ID. With no matching type the IP icon is hidden and
    // the row content stays centred; otherwise it moves left 0.45 for the icon.
    UnitType ipModType = Managers.Card.GetUnitTypeByID(bonusData.IPModifier);
    if (ipModType == null)
    {
      IPIcon.gameObject.SetActive(false);
      BonusContainer.localPosition = Vector3.zero;
    }
    else
    {
      IPIcon.gameObject.SetActive(true);
      IPIcon.SetSprite(ipModType.Logo);

      BonusContainer.localPosition = new Vector3(-0.45f, 0, 0);
    }

    switch (bonusData.BoostType)
    {
      case "stat":
        ItemIconAsset.gameObject.SetActive(false);
        StatIcon.gameObject.SetActive(true);

        // Any stat boost other than "health" gets the attack icon and label.
        if (bonusData.BoostID == "health")
        {
          StatIcon.SetSprite("card_icon_health");
          _tooltipText = LocalizationUtil.LocalizeUI("Health") + " " + bonusText;
        }
        else
        {
          StatIcon.SetSprite("card_icon_attack");
          _tooltipText = LocalizationUtil.LocalizeUI("Attack") + " " + bonusText;
        }
        break;
      case "skill":
        ItemIconAsset.gameObject.SetActive(false);
        StatIcon.gameObject.SetActive(true);

        SkillType skillType = Managers.Card.GetSkillTypeByID(bonusData.BoostID);
        Managers.Sprite.LoadSprite<tk2dSprite>(StatIcon, skillType.Asset.assetName, skillType.Asset.assetBundleID);
        _tooltipText = skillType.Name + " " + bonusText;
        break;
      case "drop":
        ItemIconAsset.gameObject.SetActive(true);
        StatIcon.gameObject.SetActive(false);

        int itemId = 0;
        // A BoostID that doesn't parse as an int leaves itemId at 0.
        int.TryParse(bonusData.BoostID, out itemId);

        ServiceItemData itemData = Managers.Items.GetItem(itemId);

        ServiceAssetPrefabData itemAsset = (itemData != null && itemData.AssetPrefabSmall != null) ? itemData.AssetPrefabSmall : (itemData != null ? itemData.AssetPrefab : null);
        // The small prefab is used at 0.9 scale when it exists; otherwise the regular prefab is
        // used at 0.3.
        float itemScale = (itemData != null && itemData.AssetPrefabSmall != null) ? 0.9f : 0.3f;

        if (itemData != null) {
          // The scale is applied in the load callback, after the asset has been instantiated.
          ItemIconAsset.SetCallback((GameObject) => {
            ItemIconAsset.transform.localScale = Vector3.one * itemScale;
          });
          ItemIconAsset.LoadAsset(itemAsset);
        }

        _tooltipText = (itemData != null ? itemData.NamePlural : string.Empty) + " " + bonusText + "\n" + LocalizationUtil.LocalizeMessage("Drops in the {x}.", "Drops in Challenge Message");
        // Replaces {x} in the localized drop message with the current hero squad event's name.
        _tooltipText = _tooltipText.Replace("{x}", Managers.Events.CurrentHeroSquadEvent.Name);
        break;
    }
  }
  
  /// <summary>
  /// Shows the text built by the last Init. Boost types not handled in the switch leave it as it
  /// was.
  /// </summary>
  public void ShowTooltip()
  {
    Managers.Popup.Message(_tooltipText, null, null, 4f, 0f, 600f, 208f, false);
  }
}
