/*
 * Describes one combat effect's asset, sounds and timing, filled from JSON whose snake_case keys
 * map onto properties with private setters.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public class ServiceCombatEffectData
{
	/// <summary>
	/// Json.NET uses this empty constructor when deserializing, so the defaults below do not apply
	/// to JSON-loaded effects.
	/// </summary>
	public ServiceCombatEffectData()
	{
	}

	/// <summary>
	/// Sets bundle 1, duration 0.6, delay 0.2 and animation waiting; Sound and EndSound stay null.
	/// </summary>
	public ServiceCombatEffectData(string asset)
	{
		Asset = asset;
		Bundle = 1;
		Duration = 0.6f;
		Delay = 0.2f;
		WaitForAnimation = true;
	}
	[JsonProperty("asset")]
	public string Asset { get; private set; }
	[JsonProperty("bundle")]
	public int Bundle { get; private set; }
	[JsonProperty("sound")]
	public string Sound { get; private set; }
	[JsonProperty("end_sound")]
	public string EndSound { get; private set; }
	[DefaultValue(typeof(float), "0")]
	[JsonProperty("duration")]
	public float Duration { get; private set; }
	[DefaultValue(typeof(float), "0")]
	[JsonProperty("delay")]
	public float Delay { get; private set; }
	[JsonProperty("wait_for_animation")]
	public bool WaitForAnimation { get; private set; }
}
