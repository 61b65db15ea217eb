/*
 * A compact commander card showing the HUD portrait and an optional name. Instantiate loads the
 * Resources prefab and runs Init, which also loads stats for the given level.
 */
using System;
using LanviMex.Utils;
using UnityEngine;

public class LeaderCardSmall : MonoBehaviour {
    public tk2dSprite Portrait;
    public TMPro.TextMeshPro NameText;

    public static LeaderCardSmall Instantiate(LanviMex.Data.Card c, int l=1) {
        GameObject cp = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/LeaderCardSmall"));
        LeaderCardSmall card = cp.GetComponent<LeaderCardSmall>();
        card.Init(c, l);

        return card;
    }

    public LanviMex.Data.Card model { get; private set; }
    public int level { get; private set; }
    public LanviMex.Data.CardLevelStats stats { get; private set; }
    public ServiceCommanderUnlockData unlockData { get; private set; }

    /// <summary>
    /// Expects a non-null card, as model.ID is read at once. The level defaults to 1.
    /// </summary>
    public void Init(LanviMex.Data.Card c, int l=1) {
        model = c;
        level = l;
        stats = Managers.Card.GetCardStats(model.ID,level);

        Managers.Sprite.LoadSprite<tk2dSprite>(Portrait, model.LeaderPictureHUD, model.BundleID);
        if (NameText != null) {
            NameText.text = model.Name;
        }
    }

    private System.Action _OnClick = null;

    public void SetOnClick(System.Action callback) {
        _OnClick = callback;
    }

    /// <summary>
    /// Does nothing until SetOnClick has supplied a callback.
    /// </summary>
    public void OnClick() {
        if(_OnClick != null) {
            _OnClick();
        }
    }
}
