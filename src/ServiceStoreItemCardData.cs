using UnityEngine;

using System;

using DorvaDex.Data;

/// <summary>
/// Represents a card that is associated with a store item.
/// </summary>
public class ServiceStoreItemCardData : ServiceData
{
    public int MinRarity;
    public int Quantity;
    public int CardId;
    public int CardLevel;
    public string Type;

    /// <summary>
    /// Constructs a new ServiceStoreItemCardData.
    /// </summary>
    public ServiceStoreItemCardData()
    {
    }

    /// <summary>
    /// Constructs and maps a new ServiceStoreItemCardData to the provided JSON data.
    /// </summary>
/// <param name="json">The JSON data to map to this object..</param>
public ServiceStoreItemCardData(JSONObject json)
{
    Map(json);
}

/// <summary>
/// Maps JSON data to this data object.
/// </summary>
/// <param name="json">JSON data to map to this object.</param>
public override void Map(JSONObject json)
{
    MinRarity = json.ToJSONInt("min_rarity");
    // The quantity is read from the "number" key, and the card identifier from "id".
    Quantity = json.ToJSONInt("number");
    CardId = json.ToJSONInt("id");
    // Only the level passes a second argument, 1, to ToJSONInt; the other fields use the
    // one-argument form.
    CardLevel = json.ToJSONInt("level", 1);
    Type = json.ToJSONString("type");
}
}
