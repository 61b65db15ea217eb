using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;

/// <summary>
/// Awake caches this component, so Init must not run before Awake.
/// </summary>
[RequireComponent( typeof( AssetPrefab ) )]
public class Trophy : MonoBehaviour
{
    private AssetPrefab _prefab;

    public void Init( TrophyData data )
    {
        // The label can only be set in the load callback, once the prefab instance exists. It goes
        // on the first TextMeshPro found under it.
        _prefab.LoadAsset( data.Prefab, delegate( GameObject trophy )
        {
            // If the trophy data includes a label make sure that the loaded prefab
            // has a label component to set the text on
            if( string.IsNullOrEmpty( data.Label ) == false )
            {
                TMPro.TextMeshPro label = trophy.GetComponentInChildren<TMPro.TextMeshPro>();
                if( label == null )
                    DorvaDex.MilaNex.Fail( "Trophy data {0} had label but the trophy prefab didn't have a text field", data );
                else
                    label.text = data.Label;
            }
        } );
    }

    void Awake()
    {
        _prefab = GetComponent<AssetPrefab>();
    }
}
