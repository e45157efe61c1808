/*
 * Declares Google Play billing callback types and a product record. Error and purchase handlers
 * return IEnumerator, so they can run as Unity coroutines. Product requests deliver an array of
 * GooglePlayBillingProduct, and purchase recovery reports its success as a bool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#region Obb Download


namespace RalteNex.GooglePlay.Billing {
    public delegate IEnumerator GooglePlayBillingErrorHandler(int errorCode);
    public delegate IEnumerator GooglePlayBillingPurchaseHandler(GooglePlayBillingPurchase purchase);

    public struct GooglePlayBillingProduct {
        public string Id;
        public string Title;
        public string PriceText;
        public double PriceValue;
        public string PriceCurrency;
    }

    public delegate void GooglePlayBillingProductsRequestCallback(GooglePlayBillingProduct[] products);
    public delegate void GooglePlayBillingRecoverPurchasesCallback(bool success);
}
#endregion
