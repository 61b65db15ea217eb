/*
 * Stands in for a prefab: on Awake when AutoLoad is set, or on demand, it replaces itself with an
 * instance that copies its parent, local transform, layer and tag.
 */
using UnityEngine;

public class PrefabProxy : MonoBehaviour
{
    public GameObject Prefab;
    public bool AutoLoad;

    public string Name = string.Empty;

    void Awake()
    {
        if (AutoLoad)
        {
            LoadPrefab();
        }
    }

    public GameObject LoadPrefab()
    {
        GameObject newPrefab = (GameObject)GameObject.Instantiate(Prefab);
        // An empty Name keeps the proxy's own name.
        newPrefab.name = Name == string.Empty ? transform.name : Name;
        newPrefab.transform.SetParent(transform.parent);
        newPrefab.transform.localScale = transform.localScale;
        newPrefab.transform.localPosition = transform.localPosition;
        newPrefab.transform.localRotation = transform.localRotation;
        LanviMex.Utils.ScreenUtil.SetLayer(newPrefab, gameObject.layer, true);
        newPrefab.tag = gameObject.tag;
        // The proxy is destroyed, so callers must keep the returned instance.
        GameObject.Destroy(gameObject);
        return newPrefab;
    }

    public T LoadPrefab<T>() where T : Component
    {
        return LoadPrefab().GetComponent<T>();
    }
}
