/// <summary>
/// What the store needs from a platform's in-app purchase manager. Results come back as the
/// Messenger broadcasts IAP_PURCHASE_SUCCESS (VerifyPurchaseResponse) and IAP_PURCHASE_FAILED
/// (string).
/// </summary>
public interface IPurchaseManager
{
	/// <summary>
	/// False when the device or account cannot buy anything.
	/// </summary>
	bool CanMakePayments { get; }

	/// <summary>
	/// Re-reads the store's product ids and fetches their prices from the platform.
	/// </summary>
	void RefreshItems();

	/// <summary>
	/// Starts the platform purchase of the product with this id.
	/// </summary>
	void Purchase(string identifier);
}
