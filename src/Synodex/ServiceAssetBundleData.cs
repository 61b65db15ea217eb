/*
 * Maps an asset bundle entry with fallbacks for missing fields: a default bundle file name,
 * version 1, preload on and persistent off.
 */
using DorvaDex.Data;

namespace Synodex
{
	public class ServiceAssetBundleData : ServiceData
	{
		public int id { get; set; }

		public string name { get; set; }

		public int version { get; set; }

		public bool preload { get; set; }

		public bool persistent { get; set; }

		public ServiceAssetBundleData()
		{
		}

		public ServiceAssetBundleData(JSONObject json)
		{
			Map(json);
		}

		public override void Map(JSONObject json)
		{
			// base.Map is not called here, so only these five fields are filled.
			id = json.ToJSONInt("id");
			name = json.ToJSONString("bundle_name", "bundle1.unity3d");
			version = json.ToJSONInt("version", 1);
			preload = json.ToJSONBool("preload", defaultValue: true);
			persistent = json.ToJSONBool("persistent", defaultValue: false);
		}
	}
}
