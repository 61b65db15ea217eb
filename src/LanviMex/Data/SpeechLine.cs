/*
 * One line of dialogue that can be filled in two ways: by Newtonsoft, which reads only members
 * marked with JsonProperty, or from a JSONObject through Map.
 */
using Newtonsoft.Json;
using DorvaDex.Data;

namespace LanviMex.Data
{
	[JsonObject(MemberSerialization.OptIn)]
	public class SpeechLine : ServiceData
	{
		public SpeechLine () { }
		public SpeechLine(JSONObject json)
		{
			Map(json);
		}
		
		[JsonProperty("commander")]
		public string Picture { get; set; }
		
		[JsonProperty("enemy")]
		private int _enemy;
		
		[JsonProperty("asset_bundle")]
		public int BundleID { get; set; }
		
		[JsonProperty("text")]
		public string Text { get; set; }
		
		public bool IsEnemy
		{
			get
			{
				return _enemy > 0;
			}
		}
		
		/// <summary>
		/// Runs the base mapping first, then sets each field, passing string.Empty or 0 as the
		/// fallback argument. IsEnemy is true only for a positive "enemy" value.
		/// </summary>
		public override void Map (JSONObject json)
		{
			base.Map (json);
			Picture = JSONUtils.ToJSONString (json, "commander", string.Empty);
			BundleID = JSONUtils.ToJSONInt (json, "asset_bundle", 0);
			Text = JSONUtils.ToJSONString (json, "text", string.Empty);
			_enemy = JSONUtils.ToJSONInt (json, "enemy", 0);
		}
    }
}
