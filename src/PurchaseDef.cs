using UnityEngine.Purchasing;

/// <summary>
/// One purchase of a product: waiting for the store, succeeded (to be delivered) or failed with
/// the store's reason.
/// </summary>
public class PurchaseDef
{
	public string productId;
	public PurchaseFailureReason failureReason;
}
