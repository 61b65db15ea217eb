/*
 * Shows a single asset as the child of this GameObject, loaded either from an asset bundle or from
 * Resources. The public LoadAsset overloads clear the per-load fields, copy in their arguments and
 * hand off to the private LoadAsset. That method either requests the bundle asset asynchronously,
 * showing a loading prefab while the bundle is absent, or loads from Resources at once.
 * OnLoadAsset finishes both paths. It replaces the existing children with an instance of the
 * prefab, sets up a card view when a card ID was given, and invokes the callback.
 */
using LanviMex.Utils;
using System;
using UnityEngine;

public class AssetPrefab : MonoBehaviour 
{
    /// <summary>
    /// Reset does not clear this field, so a callback set earlier stays in place for later loads.
    /// </summary>
    private Action<GameObject> _callback;

    private string _assetName;
    private int _bundleID;
    private int _cardID;
    private int _cardLevel;
    private float _scale;
    private string _localPrefix;
    private string _loadingPrefab;

    public void SetCallback(Action<GameObject> callback)
    {
        _callback = callback;
    }

    /// <summary>
    /// This restores the defaults before each load, including a scale of 1, so loads by name,
    /// bundle or prefab always use scale 1. Unity also calls a MonoBehaviour method named Reset in
    /// the editor.
    /// </summary>
    private void Reset()
    {
        this._assetName = string.Empty;
        this._bundleID = 0;
        this._cardID = 0;
        this._cardLevel = 0;
        this._scale = 1f;
        this._localPrefix = string.Empty;
    }

    public void LoadAsset(GameObject prefab)
    {
        Reset();

        this._assetName = prefab.name;
        // This skips both the bundle path and the Resources path and instantiates the given prefab
        // directly.
        this.OnLoadAsset(prefab.name, prefab);
    }

    public void LoadAsset(ServiceAssetPrefabData assetData, string localPrefix = "Prefabs/", string loadingPrefab = "Prefabs/LoadWheel")
    {
        if(assetData == null)
        {
            // A null argument returns before Reset, so earlier state is kept and the callback is
            // not invoked.
            return;
        }

        Reset();

        this._assetName = assetData.assetName;
        this._bundleID = assetData.assetBundleID;
        this._cardID = assetData.assetCardID;
        this._cardLevel = assetData.assetCardLevel;
        this._scale = assetData.assetScale;
        this._localPrefix = localPrefix;
        this._loadingPrefab = loadingPrefab;

        LoadAsset();
    }

    public void LoadAsset(ServiceAssetPrefabData assetData, Action<GameObject> onComplete)
    {
        this._callback = onComplete;
        LoadAsset(assetData, "Prefabs/", "Prefabs/LoadWheel");
    }

    public void LoadAsset(string assetName, int bundleID, string localPrefix = "Prefabs/", string loadingPrefab = "Prefabs/LoadWheel")
    {
        Reset();

        this._assetName = assetName;
        this._bundleID = bundleID;
        this._localPrefix = localPrefix;
        this._loadingPrefab = loadingPrefab;

        LoadAsset();
    }

    private void LoadAsset()
    {
        if(_bundleID > 0)
        {
            // The loading prefab is added as a child only while the bundle is not yet loaded.
            // OnLoadAsset later destroys it together with the other children.
            if (!Managers.Assets.IsBundleLoaded(_bundleID) && !string.IsNullOrEmpty(_loadingPrefab))
            {
                GameObject loading = Instantiate<GameObject>(ResourceCache.Load<GameObject>(_loadingPrefab)) as GameObject;
                loading.transform.parent = this.transform;
                loading.transform.localPosition = Vector3.zero;
                loading.SetActive(true);

                loading.SetLayer(this.gameObject.layer);
            }

            // The result arrives later through OnLoadAsset, tagged with the asset name that was
            // requested.
            Managers.Assets.LoadAsset<GameObject>(_assetName, _bundleID, OnLoadAsset);
        }
        else
        {
            GameObject asset = ResourceCache.Load<GameObject>(_localPrefix + _assetName);

            if(asset == null)
            {
                Debug.LogError("Asset Prefab Data broken, prefab=" + _assetName);

                if (_callback != null)
                {
                    // A missing Resources prefab reports null to the callback, so the caller is
                    // not left waiting.
                    _callback.Invoke(null);
                }

               return;
            }

            OnLoadAsset(_assetName, asset);
        }
    }

    private void OnLoadAsset(string assetName, GameObject prefab)
    {
        // Results whose name no longer matches _assetName come from an earlier request and are
        // ignored. The check this != null covers a component destroyed before the bundle arrived.
        // A null prefab skips the callback.
        if (assetName == _assetName && this != null && this.transform != null && prefab != null)
        {
            foreach (Transform t in this.transform)
            {
                // Destroy takes effect at the end of the frame, so removing children here does not
                // disturb the loop, and the new instance added afterward is not removed.
                Destroy(t.gameObject);
            }

            GameObject asset = Instantiate<GameObject>(prefab);
            asset.transform.parent = this.transform;
            asset.transform.localPosition = Vector3.zero;
            asset.transform.localScale = Vector3.one * _scale;
            asset.SetActive(true);

            asset.SetLayer(this.gameObject.layer);

            CardViewFull cvf = asset.GetComponent<CardViewFull>();
            if (_cardID > 0 && cvf != null)
            {
                if (_cardLevel == 0)
                {
                    // A card level of 0 is treated as level 1 when the card view is initialized.
                    _cardLevel = 1;
                }

                cvf.initialize(Managers.Card.GetCardByID(_cardID), _cardLevel, false, false);
                asset.GetComponentInChildren<BoxCollider>().enabled = false;
            }

            if (_callback != null)
            {
                _callback.Invoke(asset);
            }
        }
    }
}
