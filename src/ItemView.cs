/*
 * Displays one item: icon, name, description, quantity or consume progress, level restriction and
 * an optional decay countdown. Callers pass an item ID or data to initialize, which fills or hides
 * each optional field that is assigned. A null item turns the view into a "No Items" placeholder.
 * Update then keeps the countdown in step with game time, and ShowInfo hands the shown data to a
 * callback set with SetOnShowInfo.
 */
using LanviMex.Utils;
using System;
using UnityEngine;

public class ItemView : MonoBehaviour {
    public AssetPrefab IconAsset;
    public TMPro.TextMeshPro TitleText;
    public TMPro.TextMeshPro DescriptionText;
    public TMPro.TextMeshPro QuantityText;
    public tk2dUIProgressBar QuantityProgress;
    public TMPro.TextMeshPro RestrictionText;
    public tk2dBaseSprite Frame;
    public GameObject TimerFrame;
    public TMPro.TextMeshPro TimerText;

    public int itemID { get; private set; }

    public ServiceItemData model { get; private set; }
    /// <summary>
    /// Seconds until model.DecayTime. It is set in initialize only when TimerFrame is assigned, and
    /// Update keeps it current from then on.
    /// </summary>
    public long timeRemaining { get; private set; }

    public bool ShowLargeVersion = false;

    private System.Action<ServiceItemData> _OnShowInfo = null;

    /// <summary>
    /// Keeps the countdown in step with game time, redrawing only when the remaining seconds
    /// change. Once it reaches zero it stays there. The check order means model is not read when
    /// there is none or nothing is counting down.
    /// </summary>
    void Update() {
        if (model == null || timeRemaining <= 0 || timeRemaining == model.DecayTime - DorvaDex.AbstractManagers.GameTime.seconds) {
            return;
        }
        // For example, DecayTime 500 at game time 440 gives 60, and the text is redrawn on each
        // change until this reaches zero.
        timeRemaining = model.DecayTime - DorvaDex.AbstractManagers.GameTime.seconds;
        RefreshCountdownDisplay();
    }

    void RefreshCountdownDisplay() {
        if (TimerText == null) {
            return;
        }
        LanviMex.Utils.ScreenUtil.ShowCountdown(TimerText, timeRemaining, LocalizationUtil.LocalizeUI("Expired"), string.Empty);
    }

    /// <summary>
    /// Looks the data up through Managers.Items and leaves the rest of the work to the overload
    /// below.
    /// </summary>
    public void initialize(int ItemID) {
        initialize(Managers.Items.GetItem(ItemID));
    }

    public void initialize(ServiceItemData data) {
        model = data;

        // Placeholder path: model is already null here, so Update stops counting, while itemID and
        // timeRemaining keep any earlier values.
        if(data == null) {
            if(TimerFrame != null) {
                TimerFrame.SetActive(false);
            }
            if(IconAsset != null) {
                IconAsset.gameObject.SetActive(false);
            }
            if(QuantityProgress != null) {
                QuantityProgress.gameObject.SetActive(false);
                if(QuantityText != null) {
                    QuantityText.gameObject.SetActive(false);
                }
            }
            if(RestrictionText != null) {
                RestrictionText.gameObject.SetActive(false);
            }
            if(TitleText != null) {
                TitleText.text = LocalizationUtil.LocalizeUI("No Items");
            }
            if(DescriptionText != null) {
                DescriptionText.text = LocalizationUtil.LocalizeMessage("Play the game to earn new items.", "No Item Message");
            }
            return;
        }
        itemID = data.ItemID;
        if(TimerFrame != null) {
            timeRemaining = model.DecayTime - DorvaDex.AbstractManagers.GameTime.seconds;
            // The frame is shown only for items with a DecayTime above zero, and only then is the
            // first countdown text drawn.
            TimerFrame.SetActive(model.DecayTime > 0);
            if(TimerFrame.activeSelf) {
                RefreshCountdownDisplay();
            }
        }
        if(IconAsset != null) {
            IconAsset.gameObject.SetActive(true);
            // SetCallback(null) clears an OnIconLoaded callback left from an earlier load, so it
            // does not run for a prefab load. Only the bundle path, used when neither prefab is
            // set, needs the callback to pick the sprite.
            if(ShowLargeVersion && data.AssetPrefabLarge != null) {
                IconAsset.SetCallback(null);
                IconAsset.LoadAsset(data.AssetPrefabLarge);
            }
            else if(data.AssetPrefab != null) {
                IconAsset.SetCallback(null);
                IconAsset.LoadAsset(data.AssetPrefab);
            }
            else {
                IconAsset.SetCallback(OnIconLoaded);
                IconAsset.LoadAsset("ItemIcon", data.IconBundleID);
            }
        }
        if(TitleText != null) {
            TitleText.text = data.Name;
        }
        if(DescriptionText != null) {
            DescriptionText.text = data.Description;
            if(data.ActivatedDate != string.Empty) {
                DescriptionText.text += LocalizationUtil.LocalizeUI("\n\nActivated") + ": " + data.ActivatedDate;
            }
        }
        if(QuantityText != null) {
            // For example, quantity 3 with cap 10 shows "3/10", and with cap 0 just "3".
            QuantityText.text = (data.QuantityCap == 0) ? data.Quantity.ToString() : data.Quantity.ToString() + "/" + data.QuantityCap.ToString();
            QuantityText.gameObject.SetActive(true);
            QuantityText.transform.parent.gameObject.SetActive(true);
        }
        if(QuantityProgress != null) {
            // A consume quantity swaps the text's parent for a bar filled to, say, 2 of 5. This
            // runs after the block above, which made the parent visible.
            if(data.ConsumeQuantity > 0) {
                QuantityProgress.MaxValue = data.ConsumeQuantity;
                QuantityProgress.Value = data.Quantity;
                QuantityProgress.gameObject.SetActive(true);
                if(QuantityText != null) {
                    QuantityText.transform.parent.gameObject.SetActive(false);
                }
            }
            else {
                QuantityProgress.gameObject.SetActive(false);
                if(QuantityText != null) {
                    QuantityText.transform.parent.gameObject.SetActive(true);
                }
            }
        }
        if(RestrictionText != null) {
            // The text is rewritten only when a level is required, with {x} replaced by that
            // level, and it is hidden otherwise.
            if(data.LevelReq > 0) {
                string RestrictionString = LocalizationUtil.getLocalizedString("Messages/Item Level Message", "Must be Level {x} to use.");
                RestrictionString = RestrictionString.Replace("{x}", data.LevelReq.ToString());
                RestrictionText.text = RestrictionString;
            }
            RestrictionText.gameObject.SetActive(data.LevelReq > 0);
        }
    }

    private void OnIconLoaded(GameObject go) {
        if(go != null) {
            // With ShowLargeVersion the sprite name gets "_large" appended, and model.Icon is also
            // passed to SetSprite alongside it.
            string spriteName = ShowLargeVersion ? model.Icon + "_large" : model.Icon;
            SpriteUtils.SetSprite(go.GetComponent<tk2dSprite>(), spriteName, model.Icon);
            go.SetActive(true);
        }
    }

    public void SetOnShowInfo(System.Action<ServiceItemData> onShowInfo) {
        _OnShowInfo = onShowInfo;
    }

    /// <summary>
    /// The callback gets the current model, which is null after initialize was given no item.
    /// </summary>
    public void ShowInfo() {
        if(_OnShowInfo != null) {
            _OnShowInfo(model);
        }
    }
}
