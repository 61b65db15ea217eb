using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// View for Step Box Items
/// </summary>
public class StepBoxItemView : MonoBehaviour {

	public AssetPrefab Prefab;
	public ComboMasteryToken MasteryToken;

	private System.Action _onTap;

	public ServiceItemData model { get; private set; }

	/// <summary>
	/// Initialize the view with the given item id
	/// </summary>
	/// <param name="ItemID">Item Identifier</param>
	public void initialize(int ItemID) {
		initialize (Managers.Items.GetItem (ItemID));
	}

	/// <summary>
	/// Initialize the view with the given item
	/// </summary>
	/// <param name="data">Item</param>
	public void initialize(ServiceItemData data) {
		model = data;

		// With no data the view hides its prefab and keeps a null model.
		if (data == null) {
			if(Prefab != null)
			{
				Prefab.gameObject.SetActive(false);
			}
			return;
		}

		//handle loading mastery shards
		if(data.IsMasteryShard)
		{
			if(Prefab != null)
			{
				Prefab.gameObject.SetActive(false);
			}
			// Mastery shard item IDs are card IDs plus 2000000, so item 2000123 shows card 123.
			MasteryToken.initialize(Managers.Card.GetCardByID(data.ItemID - 2000000));
			if(MasteryToken != null)
			{
				MasteryToken.gameObject.SetActive(true);
			}
		}
		else
		{
			if(MasteryToken != null)
			{
				MasteryToken.gameObject.SetActive(false);
			}
			
			if( Prefab != null )
			{
				if(data.AssetPrefab != null)
				{
					// The callback is cleared so an earlier OnIconLoaded does not set an icon
					// sprite on the item's own asset.
					Prefab.SetCallback(null);
					Prefab.LoadAsset(data.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel" );
				}
				else
				{
					// Items without their own asset load the shared ItemIcon prefab, and the
					// sprite is set once it arrives.
					Prefab.SetCallback(OnIconLoaded);
					Prefab.LoadAsset("ItemIcon", data.IconBundleID, "Prefabs/", "Prefabs/LoadWheel" );
				}
				Prefab.gameObject.SetActive( true );
			}
		}
	}

	void OnIconLoaded( GameObject go)
	{
		if( go != null )
		{
			// This reads model at load time, so the latest initialize decides the sprite.
			go.GetComponent<tk2dSprite>().SetSprite( model.Icon );
			go.SetActive( true );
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
