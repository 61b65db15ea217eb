/*
 * Lets a player pick which available siege locations fill a fixed set of guild defense slots. Init
 * loads the current choice per slot from the siege data (slot index i is SlotID i + 1) and fills a
 * scroll list of available locations, reusing pooled views before creating new ones. Clicking a
 * list entry puts it in the first empty slot or takes it out, clicking a slot clears it, and
 * Refresh redraws both the slots and the list's selected marks from _selected after every change.
 * OnDone refuses to continue while any slot is empty, then Save sends all slot and location IDs,
 * but only when something differs from the siege data.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanviMex.Utils;

public class SiegeIslandsSelectPopup : global::Popup
{
    public GuildSiegeIslandSelectView[] SelectedIslands;
    public UnityEngine.GameObject[] EmptyIslands;
    public tk2dUIScrollableArea Scroller;
    public tk2dUILayoutContainerSizer ScrollerItems;
    public UnityEngine.GameObject IslandPrefab;
    private ServiceSiegeStatusData _siege;
    /// <summary>
    /// One entry per slot, null when the slot is empty; its length equals SelectedIslands, and
    /// Refresh indexes EmptyIslands with the same indices.
    /// </summary>
    private List<ServiceSiegeLocationIslandData> _selected;
    /// <summary>
    /// Queried anew on each access; GetComponentsInChildren without arguments skips inactive
    /// objects, so hidden pooled views are left out.
    /// </summary>
    private GuildSiegeIslandSelectView[] AllIslands { get { return ScrollerItems.GetComponentsInChildren<GuildSiegeIslandSelectView>(); } }
    
    
    public SiegeIslandsSelectPopup Init(ServiceSiegeStatusData siege)
    {
        Init();
        _siege = siege;
        _selected = new List<ServiceSiegeLocationIslandData>(SelectedIslands.Length);
        for (int i = 0; i < SelectedIslands.Length; i++)
        {
            // For example, with five slots, a location whose SlotID is 3 fills index 2, and a slot
            // with no location stays null.
            ServiceSiegeLocationData loc = siege.Locations.FirstOrDefault(x => x.SlotID == i + 1);
            _selected.Add(loc == null ? null : loc.Island);
        }
        // All pooled views are hidden first; one is reactivated per available location, new ones
        // are created if too few exist, and extras stay hidden.
        ScrollerItems.layoutItems.ForEach(x => x.gameObj.SetActive(false));
        GuildSiegeIslandSelectView view;
        for (int i = 0; i < siege.AvailableLocations.Count; i++)
        {
            if (i < ScrollerItems.layoutItems.Count)
            {
                view = ScrollerItems.layoutItems[i].gameObj.GetComponent<GuildSiegeIslandSelectView>();
                ScrollerItems.layoutItems[i].gameObj.SetActive(true);
            }
            else
            {
                view = UnityEngine.Object.Instantiate(IslandPrefab).GetComponent<GuildSiegeIslandSelectView>();
                ScrollerItems.AddLayout(view.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }
            view.Init(siege.AvailableLocations[i]);
        }
        Scroller.ContentLength = Scroller.MeasureContentLength();
        Refresh();
        return this;
    }
    
    public void OnIslandClick(tk2dUIItem item)
    {
        var view = item.GetComponent<GuildSiegeIslandSelectView>();
        if(view.IsSelected)
        {
            view.IsSelected = false;
            // Deselecting matches by LocationID, so the entry is cleared from whichever slot holds
            // it.
            int index = _selected.FindIndex(x => x != null && x.LocationID == view.Data.LocationID);
            if(index >= 0)
                _selected[index] = null;
        }
        else
        {
            // Selecting fills the first empty slot; if every slot is full the click is ignored and
            // the entry stays unselected.
            int index = _selected.IndexOf(null);
            if (index >= 0)
            {
                _selected[index] = view.Data;
                view.IsSelected = true;
            }
        }
        Refresh();
    }

    public void OnSelectedIslandClick(tk2dUIItem item)
    {
        int index = System.Array.IndexOf(SelectedIslands, item.GetComponent<GuildSiegeIslandSelectView>());
        if (index < 0)
            return;
        // Refresh below also clears the matching list entry's selected mark.
        _selected[index] = null;
        Refresh();
    }

    public void OnDone()
    {
        // The check requires every slot to be filled, however many slots exist.
        if(_selected.Any(x => x == null))
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage ("You must select 5 defense Islands to continue.", "Siege Island Error Message"));
            return;
        }
        StartCoroutine(Save());
    }

    private IEnumerator Save()
    {
        var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Saving..."));
        bool isChange = false;
        var slotIds = new List<int>();
        var locationIds = new List<int>();
        for (int i = 0; i < _selected.Count; i++)
        {
            slotIds.Add(i + 1);
            locationIds.Add(_selected[i].LocationID);
            var current = _siege.Locations.Find(x => x.SlotID == i + 1);
            // A slot counts as changed if it had no location or a different one; if nothing
            // changed no request is sent, but the loading popup and this popup still close.
            if (current == null || current.LocationID != _selected[i].LocationID)
                isChange = true;
        }
        if (isChange)
            yield return Managers.GuildSiege.SelectGuildSiegeLocation(slotIds, locationIds);
        loading.Hide();
        Hide();
    }

    private void Refresh()
    {
        for(int i = 0; i < _selected.Count; i++)
        {
            if(_selected[i] == null)
            {
                SelectedIslands[i].gameObject.SetActive(false);
                EmptyIslands[i].gameObject.SetActive(true);
            }
            else
            {
                EmptyIslands[i].gameObject.SetActive(false);
                SelectedIslands[i].gameObject.SetActive(true);
                SelectedIslands[i].Init(_selected[i]);
            }
        }
        for(int i = 0; i < AllIslands.Length; i++)
        {
            AllIslands[i].IsSelected = _selected.Any(x => x != null && x.LocationID == AllIslands[i].Data.LocationID);
        }
    }
}
