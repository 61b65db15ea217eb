/*
 * Json.NET payload describing unit changes as added, modified and deleted lists, together with a
 * checksum.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class UserUnitsDelta {
  [JsonProperty("checksum")]
  public readonly string Checksum;

  /// <summary>
  /// Lists start empty, so missing keys leave empty lists rather than null.
  /// </summary>
  [JsonProperty("added")]
  public readonly List<InventoryCard> Added = new List<InventoryCard>();

  [JsonProperty("modified")]
  public readonly List<InventoryCard> Modified = new List<InventoryCard>();

  [JsonProperty("deleted")]
  public readonly List<UnitIndex> Deleted = new List<UnitIndex>();
}
