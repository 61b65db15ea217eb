using System.Collections.Generic;
using LanviMex.Data;
using DorvaDex.Data;

/// <summary>
/// Represents detailed information about a specific siege location, including ownership, health, and defenders.
/// </summary>
public class ServiceSiegeLocationData : ServiceData
{
    /// <summary>
    /// Gets or sets the unique identifier of the guild that currently owns this location.
    /// </summary>
    public int GuildID { get; set; }

    /// <summary>
    /// Gets or sets the slot identifier where this location is positioned.
    /// </summary>
    public int SlotID { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier of the location at this slot.
    /// </summary>
    public int LocationID { get; set; }

    /// <summary>
    /// Gets or sets the current health of this location.
    /// </summary>
    public int Health { get; set; }

    /// <summary>
    /// Gets or sets the maximum possible health of this location.
    /// </summary>
    public int MaxHealth { get; set; }

    /// <summary>
    /// Gets or sets the bonus victory points awarded for each siege on this location.
    /// </summary>
    public int BonusPoints { get; set; }

    /// <summary>
    /// Gets or sets detailed information about the location, including its name and descriptions.
    /// </summary>
    public ServiceSiegeLocationIslandData Island { get; set; }

    /// <summary>
    /// Gets or sets a list of all the guild members that are defending this location.
    /// </summary>
    public List<ServiceGuildMemberData> Defenders { get; set; }

    /// <summary>
    /// Maps JSON data to this service data object.
    /// </summary>
    /// <param name="json">JSON data to map to this object.</param>
    public override void Map(JSONObject json)
    {
        // The owning guild is read from the "faction_id" key, not a key named after guilds.
        this.GuildID = json.ToJSONInt("faction_id");
        this.SlotID = json.ToJSONInt("slot_id");
        this.LocationID = json.ToJSONInt("location_id");
        // Health and MaxHealth are read separately, and nothing here keeps Health at or below
        // MaxHealth.
        this.Health = json.ToJSONInt("hp");
        this.MaxHealth = json.ToJSONInt("max_hp");
        // Each of these values is read from a key with a different name from its property.
        this.BonusPoints = json.ToJSONInt("bonus_points");
        
        // The server currently uses the same data object as it does for siege islands, but it returns a lot more information.
        // Specifically, it returns all of the guild members that are marked as defenders of this location.
        this.Island = json.ToJSONValue<ServiceSiegeLocationIslandData>("data");
        // The defenders come from the "users" array beside "data", not from inside the island
        // object.
        this.Defenders = json.DeserializeList<ServiceGuildMemberData>("users");
    }
}
