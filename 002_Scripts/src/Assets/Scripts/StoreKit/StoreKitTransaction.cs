/*
 * Data for one store transaction: ids, receipts, quantity, error code, and consumed and deferred
 * flags.
 */
namespace RalteNex.StoreKit {
    public class StoreKitTransaction
    {
        internal string NotificationId;

        public string Id;
        public byte[] Receipt, ReceiptOld;
        public string ProductId;
        public int ProductQuantity;
        public int ErrorCode;
        public bool IsConsumed;
        public bool IsDeferred;
    }
}
