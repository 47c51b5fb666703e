// Stand-in for Unity IAP's UnityEngine.Purchasing.PurchaseFailureReason: why a purchase failed (the reasons the game names).
namespace UnityEngine.Purchasing
{
	public enum PurchaseFailureReason
	{
		ProductUnavailable,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown
	}
}
