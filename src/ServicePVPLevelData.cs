using DorvaDex.Data;

/// <summary>
/// Settings for one PVP rank: point limits, win and loss points, gold, energy recharge and platinum
/// data.
/// </summary>
public class ServicePVPLevelData : ServiceData
{
    /// <summary>
    /// A basic constructor
    /// </summary>
    public ServicePVPLevelData()
        : base()
    {
    }

    /// <summary>
    /// A basic constructor
    /// </summary>
    /// <param name="json">The JSON to parse</param>
    public ServicePVPLevelData(JSONObject json)
        : base()
    {
        Map(json);
    }

    /// <summary>
    /// The id of the level
    /// </summary>
    public int Id
    {
        get;
        set;
    }


    /// <summary>
    /// The base rank points new challengers start out with
    /// </summary>
    public int BasePoints
    {
        get;
        set;
    }

    /// <summary>
    /// The maximum amount of rank points a challenger can have
    /// </summary>
    public int MaxPoints
    {
        get;
        set;
    }

    /// <summary>
    /// Any rank above this rank cannot lose points
    /// </summary>
    public int CannotDropLevel
    {
        get;
        set;
    }

	/// <summary>
	/// The gold a user can win
	/// </summary>
	public int Gold
    {
        get;
        set;
    }

	/// <summary>
	/// The amount of points a user can win
	/// </summary>
	public int WinPoints
    {
        get;
        set;
    }

	/// <summary>
	/// The amount of points a user lose on defeat
	/// </summary>
	public int LosePoints
    {
        get;
        set;
    }

	/// <summary>
	/// The time it takes to get one energy towards the user
	/// </summary>
	public int RechargeTime
    {
        get;
        set;
    }

    public int DefenseCardLevel
    {
        get;
        set;
    }

    /// <summary>
    /// If this rank is associated with a platinum user
    /// </summary>
    public bool IsPlatinum
    {
        get;
        set;
    }

    /// <summary>
    /// The rating for the platinum levels that helps with matchmaking highlighting when platinum takes over the pvp leaderboard
    /// </summary>
    public int PlatinumRating
    {
        get;
        set;
    }

    /// <summary>
    /// The image associated with this PVP level
    /// </summary>
    public string Image
    {
        get;
        set;
    }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        Id = json.ToJSONInt("id");

        // BasePoints is always 0 here and is never read from the JSON.
        BasePoints = 0;

        // The rank's maximum points come from the "points" field.
        MaxPoints = json.ToJSONInt("points");

        // Read from "cannot_drop_rank"; this value marks where rank points stop being lost.
        CannotDropLevel = json.ToJSONInt("cannot_drop_rank");

        Gold = json.ToJSONInt("gold");

        WinPoints = json.ToJSONInt("win");

        LosePoints = json.ToJSONInt("loss");

        RechargeTime = json.ToJSONInt("recharge_time");

        Image = json.ToJSONString("image");

        DefenseCardLevel = json.ToJSONInt("defense_card_level");

        // The "rating" field is kept as PlatinumRating, next to the platinum flag.
        IsPlatinum = json.ToJSONBool("platinum");

        PlatinumRating = json.ToJSONInt("rating");
    }
}
