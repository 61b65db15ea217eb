/*
 * Presents one choosable island with its terrain and battleground effect, plus a selection marker
 * whose active state is the selection.
 */
using TMPro;
using UnityEngine;


public class GuildSiegeIslandSelectView : MonoBehaviour {
    public GameObject Selected;
    public tk2dSprite IslandSprite;
    public tk2dSprite BGESprite;
    public TextMeshPro BGEText;

    public ServiceSiegeLocationIslandData Data { get; private set; }

    /// <summary>
    /// Without a Selected object the view always reads as unselected, and setting the property does
    /// nothing.
    /// </summary>
    public bool IsSelected {
        get { return Selected != null ? Selected.activeSelf : false; }
        set { if (Selected != null) { Selected.SetActive(value); } }
    }

    public void Init(ServiceSiegeLocationIslandData data) {
        Data = data;
        IsSelected = false;

        IslandSprite.SetSprite(data.Terrain);

        ServiceCombatBattlegroundEffectData bgeData = Managers.Combat.GetBattlegroundEffect(Data.BattlegroundID);
        // When no effect exists, the sprite and text keep whatever they showed before.
        if(BGESprite != null && bgeData != null) {
            Managers.Sprite.LoadSprite(BGESprite, bgeData.Asset.assetName, bgeData.Asset.assetBundleID);
        }

        if(BGEText != null && bgeData != null) {
            BGEText.SetText(bgeData.Description);
        }
    }
}
