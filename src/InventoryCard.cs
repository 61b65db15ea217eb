/*
 * Owned-card model read by Json.NET; Reserved is true when the "reserved" value exceeds zero.
 */
using Newtonsoft.Json;

public class InventoryCard : CardId
{
	[JsonProperty("unit_index")]
	public UnitIndex UnitIndex { get; private set; }

	[JsonProperty("reserved")]
	private readonly int _reserved;

	public bool Reserved => _reserved > 0;

	public InventoryCard()
	{
	}
}
