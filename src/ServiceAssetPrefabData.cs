/*
 * Json.NET model for a prefab asset reference. The constructor sets the scale to 1, so a missing
 * "scale" leaves it at 1 rather than 0.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using UnityEngine;

public class ServiceAssetPrefabData
{
	[JsonProperty("asset")]
	public string assetName { get; set; }

	[JsonProperty("bundle_id")]
	public int assetBundleID { get; set; }

	[JsonProperty("card_id")]
	public int assetCardID { get; set; }

	[JsonProperty("card_level")]
	public int assetCardLevel { get; set; }

	[DefaultValue(1f)]
	[JsonProperty("scale")]
	public float assetScale { get; set; }

	public ServiceAssetPrefabData()
	{
		assetScale = 1f;
	}
}
