using System.Collections.Generic;
using DorvaDex.Data;


/// <summary>
/// Represents the data returned from the Starter Pack Open call.
/// </summary>
public class ServiceStarterPackData : ServiceData
{
    /// <summary>
    /// Constructs a ServiceStarterPackData with the default cards list.
    /// </summary>
    public ServiceStarterPackData()
    {
        // Only this constructor starts with an empty list. The JSON constructor leaves CardIDs to
        // whatever Map reads from "card".
        CardIDs = new List<string>();
    }

    /// <summary>
    /// Constructs and maps a new ServiceStarterPackData to the provided JSON data.
    /// </summary>
    /// <param name="json">The JSON data to map to this object..</param>
    public ServiceStarterPackData(JSONObject json)
    {
        Map(json);
    }

    public int PackID { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string CommanderId { get; set; }

    public List<string> CardIDs { get; set; }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        // The pack identifier is read from the plain "id" key.
        PackID = json.ToJSONInt("id");
        Name = json.ToJSONString("name");
        Description = json.ToJSONString("description");
        CommanderId = json.ToJSONString("commander_id");
        // Each entry of the "card" array becomes one string ID.
        CardIDs = json.ToJSONStringList("card");
    }

    public override string ToString()
    {
        return string.Empty;
    }
}
