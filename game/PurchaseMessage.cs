/*
 * Immutable message that reports a product purchase state, with an optional transaction id and a
 * Unity IAP failure reason used only on failures.
 */
using UnityEngine.Purchasing;



public struct PurchaseMessage
{
    public readonly PurchaseState State;
    public readonly MetaModel.MetaProduct Product;
    public readonly string TransactionID;
    public readonly PurchaseFailureReason? FailureReason;

    /// <summary>
    /// FailureReason stays null through this constructor.
    /// </summary>
    public PurchaseMessage(PurchaseState state, MetaModel.MetaProduct product, string transactionId = null)
    {
        State = state;
        Product = product;
        FailureReason = null;
        TransactionID = transactionId;
    }

    /// <summary>
    /// Chains to the first constructor, so TransactionID is null, then sets the reason.
    /// </summary>
    public PurchaseMessage(PurchaseState state, MetaModel.MetaProduct product, PurchaseFailureReason reason) : this(state, product)
    {
        FailureReason = reason;
    }

    public enum PurchaseState
    {
        Performed,
        Succeeded,
        Failed,

        // Other names callers use for the states above.
        Start = Performed,
        /// <summary>
        /// The aliases share values with the states above, so Success equals Succeeded and a switch
        /// cannot list both.
        /// </summary>
        Success = Succeeded,
        Failure = Failed,
    }
}
