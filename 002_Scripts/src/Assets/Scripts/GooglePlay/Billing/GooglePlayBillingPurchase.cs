/*
 * Data for one purchase as read by MakePurchase; handlers set IsApplied and IsConsumed so that
 * CompletePurchase consumes it.
 */
namespace RalteNex.GooglePlay.Billing {
    public class GooglePlayBillingPurchase
    {
        public string PurchaseData;
        public string PurchaseSignature;

        public string PurchaseToken;

        public string ProductId;
        public string OrderId;

        public string Payload;

        public bool IsRecovered;
        public bool IsApplied;
        public bool IsConsumed;
    }
}
