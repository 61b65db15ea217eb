using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// View for Store Bundle cell
/// </summary>
public class StoreBundleContentView : MonoBehaviour {

	public TMPro.TextMeshPro NameLabel;
	public TMPro.TextMeshPro QuantityLabel;
	public tk2dSprite Icon;
	public AssetPrefab IconAsset;
	public GameObject Leader;
	public tk2dSprite LeaderImage; 

	private System.Action _onTap;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Initialize the specified name, quantity and iconName.
	/// </summary>
	/// <param name="name">Name.</param>
	/// <param name="quantity">Quantity.</param>
	/// <param name="iconName">Icon name.</param>
	public void initialize(string name, string quantity, string iconName = "", ServiceAssetPrefabData prefab = null, LanviMex.Data.Card leader = null)
	{
		//set text
		NameLabel.text = name;
		QuantityLabel.text = quantity;

		//hide the icons
		Icon.gameObject.SetActive(false);
		// All three icon kinds are hidden first so a reused cell shows at most one. Priority is
		// prefab, then leader, then icon name; with none of them only the text shows.
		IconAsset.gameObject.SetActive(false);
		Leader.SetActive( false );

		//display prefab instead of icon
		if( prefab != null )
		{
			IconAsset.gameObject.SetActive(true);
			IconAsset.SetCallback(resizeIconAsset);
			IconAsset.LoadAsset(prefab, "Prefabs/", "Prefabs/LoadWheel");

		}
		else if( leader != null )
		{
			Leader.SetActive( true );
			Managers.Sprite.LoadSprite( LeaderImage, leader.LeaderPictureToken, leader.BundleID);
		}
		else if(iconName != string.Empty)
		{
			Icon.gameObject.SetActive(true);			
			Icon.SetSprite(iconName);
			// Icons are only ever shrunk to fit 0.54 tall and never enlarged. An icon 0.9 tall
			// gets scale 0.6.
			float icon_shrink_scale = (0.54f/Icon.GetBounds().size.y);//0.54 is our hardcoded height boundary for items on this scrolling display
			if(icon_shrink_scale < 1.0f)				
			{
				Icon.scale = new Vector3(icon_shrink_scale, icon_shrink_scale, icon_shrink_scale);
			}
		}
		
	}

	/// <summary>
	/// This applies the same shrink after the asset finishes loading, using its first tk2dSprite
	/// child. With no sprite the asset is left as loaded.
	/// </summary>
	void resizeIconAsset(GameObject prefab)
	{
		tk2dSprite spr = prefab.GetComponentInChildren<tk2dSprite>();
		if( spr )
		{
			float icon_shrink_scale = (0.54f/spr.GetBounds().size.y);//0.54 is our hardcoded height boundary for items on this scrolling display
			if(icon_shrink_scale < 1.0f)				
			{
				spr.scale = new Vector3(icon_shrink_scale, icon_shrink_scale, icon_shrink_scale);
			}
		}
	}

	public void SetOnTap( System.Action onTap )
	{
		_onTap = onTap;
	}

	public void OnTap()
	{	
		if( _onTap != null )
		{
			_onTap();
		}
	}
}
