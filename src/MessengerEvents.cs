/// <summary>
/// Names of the game's data Messenger events. Each value is the event name used as a literal
/// elsewhere.
/// </summary>
public static class MessengerEvents
{
	public const string LOADING_EVENT = "LOADING_EVENT";
	public const string INITIAL_DATA_UPDATED = "INITIAL_DATA_UPDATED";
	public const string VERSION_UPDATED = "VERSION_UPDATED";
	public const string ITEM_INVENTORY_UPDATED = "ITEM_INVENTORY_UPDATED";
	public const string PLAYER_CURRENCY_UPDATED = "PLAYER_CURRENCY_UPDATED";
	public const string IAP_PURCHASE_FAILED = "IAP_PURCHASE_FAILED";
}
