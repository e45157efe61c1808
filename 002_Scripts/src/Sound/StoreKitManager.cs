/*
 * Declares StoreKit callback types and a product record. Transaction and purchase-from-store
 * handlers return IEnumerator, so they can run as Unity coroutines. Product requests deliver an
 * array of StoreKitProduct.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#region IOS Billing


namespace RalteNex.StoreKit {
    public delegate IEnumerator StoreKitTransactionHandler(StoreKitTransaction transaction);
    public delegate IEnumerator StoreKitPurchaseFromStoreHandler(string id);

    public struct StoreKitProduct {
        public string Id;
        public string Title;
        public string PriceText;
        public double PriceValue;
        public string PriceCurrency;
    }

    public delegate void StoreKitProductsRequestCallback(StoreKitProduct[] products);
}
#endregion
