/*
 * Maps a post-battle guide popup's text, character, asset bundle and navigation fields from JSON,
 * after ServiceDeepLinkData maps its own fields through base.Map. The setters are private, so
 * these values change only through Map.
 */
using DorvaDex.Data;

public class ServicePostBattleGuideData : ServiceDeepLinkData
{
	public string Title { get; private set; }

	public string Description { get; private set; }

	public string ButtonText { get; private set; }

	public string CharacterText { get; private set; }

	public string Character { get; private set; }

	public int CharacterBundleId { get; private set; }

	public string Navigation { get; private set; }

	public ServicePostBattleGuideData()
	{
	}

	public ServicePostBattleGuideData(JSONObject json)
	{
		Map(json);
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);
		Title = json.ToJSONString("title");
		Description = json.ToJSONString("desc");
		ButtonText = json.ToJSONString("button_text");
		CharacterText = json.ToJSONString("character_text");
		Character = json.ToJSONString("character");
		// Passes 1 as the second argument for "asset_bundle", unlike the other reads in this
		// method.
		CharacterBundleId = json.ToJSONInt("asset_bundle", 1);
		Navigation = json.ToJSONString("nav");
	}
}
