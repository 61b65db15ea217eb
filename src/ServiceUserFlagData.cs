/*
 * Holds per-user settings flags read from a JSON object. Map fills each mapped property from its
 * key, or from a fallback default when the key is absent.
 */
using DorvaDex.Data;

public class ServiceUserFlagData : ServiceData
{
    public ServiceUserFlagData()
        : base()
    {
        // These match Map's fallbacks for missing music and sound keys. NumDecksEnabled stays 0
        // here, although Map defaults it to 3.
        MusicOn = SoundOn = true;
    }

    public ServiceUserFlagData(JSONObject json)
    {
        Map(json);
    }

    public bool MusicOn { get; set; }
    public bool SoundOn { get; set; }
    public int Tutorial { get; set; }
    public bool AutoPilotOn { get; set; }
    public bool AutoComboOn { get; set; }
    public bool AutoDeckOn { get; set; }
    public int Speed { get; set; }
    public bool ShowFilters { get; set; }
    public bool ShowMissions { get; set; }
    public int NumDecksEnabled { get; set; }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        MusicOn = JSONUtils.ToJSONBool(json, "music", true);
        SoundOn = JSONUtils.ToJSONBool(json, "sound", true);
        Tutorial = JSONUtils.ToJSONInt(json, "tutorial", 0);

        AutoPilotOn = JSONUtils.ToJSONBool(json, "autopilot", false);
        Speed = JSONUtils.ToJSONInt(json, "speed", 0);

        AutoComboOn = JSONUtils.ToJSONBool(json, "autocombo", false);
        AutoDeckOn = JSONUtils.ToJSONBool(json, "autodeck", false);

        // A payload without decks_enabled yields 3 enabled decks.
        NumDecksEnabled = JSONUtils.ToJSONInt(json, "decks_enabled", 3);
    }
}
