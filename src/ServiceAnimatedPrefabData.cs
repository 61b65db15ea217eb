/*
 * Maps an animated prefab description: prefab and animation names, the asset bundle id and the
 * "open_sound" clip name, after the base ServiceData mapping.
 */
using DorvaDex.Data;

public class ServiceAnimatedPrefabData : ServiceData
{
	public string PrefabName { get; set; }

	public string AnimationName { get; set; }

	public int BundleID { get; set; }

	public string Sound { get; set; }

	public ServiceAnimatedPrefabData()
	{
	}

	public ServiceAnimatedPrefabData(JSONObject json)
	{
		Map(json);
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);
		PrefabName = json.ToJSONString("prefab");
		AnimationName = json.ToJSONString("animation");
		BundleID = json.ToJSONInt("bundle_id");
		Sound = json.ToJSONString("open_sound");
	}
}
