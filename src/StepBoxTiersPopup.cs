/*
 * Lists every tier of a step box as views in a scroll area: Init stores the item, sets the title
 * when a name exists, and rebuilds the list.
 */
using UnityEngine;
using DorvaDex;

public class StepBoxTiersPopup : Popup {
    #region Members
    [Header("Prefabs")]
    [SerializeField] private GameObject TierViewPrefab;

    [Header("References")]
    [SerializeField] private TMPro.TextMeshPro TitleLabel;
    [SerializeField] private tk2dUIScrollableArea ContentScroller;
    [SerializeField] private tk2dUILayoutContainerSizer ContentContainer;

    private ServiceStoreItemData model;
    #endregion

    #region Public Methods
    /// <summary>
    /// Initializes the pop-up with the given store item.
    /// </summary>
    /// <returns>The initialized pop-up instance.</returns>
    /// <param name="storeItem">Store item.</param>
    public StepBoxTiersPopup Init(ServiceStoreItemData storeItem) {
        base.Init();

        this.model = storeItem;

        if (!string.IsNullOrEmpty(this.model.Name)) {
            TitleLabel.text = this.model.Name;
        }

        RefreshContent();

        return this;
    }

    private void RefreshContent() {
        // Cleared first so calling Init again does not add the views twice.
        ContentContainer.Clear();

        foreach(StepBoxTierData tier in model.StepBoxTiers) {
            GameObject viewGO = GameObject.Instantiate(TierViewPrefab);
            viewGO.SetActive(true);

            StepBoxTierView view = viewGO.GetComponent<StepBoxTierView>();
            // A tier counts as passed when its ID is below the current tier.
            view.Init(model, tier.TierId, tier.TierId < model.CurrentStepBoxTier);
            ContentContainer.AddLayout(view.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }

        // The scroll length is the container's inner width after all views are added.
        ContentScroller.ContentLength = ContentContainer.GetInnerSize().x;
        // The start position is (current tier minus 1) over the tier count, e.g. tier 3 of 5 gives
        // 0.4 and tier 1 gives 0.
        ContentScroller.Value = (float)(model.CurrentStepBoxTier - 1) / model.MaxStepBoxTier;
    }
    #endregion

    #region Callbacks
    private void OnClickInfoButton() {
        Managers.Popup.Load<CardListPopup>().Init(this.model.StepBoxCardPool.ConvertAll<int>(x => x.ID), this.model.StepBoxItemPool, true).Show();
    }
    #endregion
}
