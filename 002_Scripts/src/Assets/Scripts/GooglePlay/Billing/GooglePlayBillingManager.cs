/*
 * Drives in-app purchases through a Java billing object fetched on awake. Requests go out to that
 * object, and results come back as named calls on the nested Behaviour carrying a notification id,
 * which getResult turns into the payload. Product requests and callback-style recovery pair with a
 * callback stored under that id. Purchases, recovered purchases and purchase errors go to
 * multicast handler properties instead, and are queued while no handler is set. A handler may
 * return an enumerator; the remaining handlers then continue after it in a coroutine. A purchase
 * is consumed only after its handlers finish and have marked it applied and consumed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace RalteNex.GooglePlay.Billing {
    public class GooglePlayBillingManager : GlobalSingleton2<GooglePlayBillingManager, GooglePlayBillingManager.Behaviour>
    {
        /// <summary>
        /// Receives the Java callbacks and reads shared state through _singleton without a null
        /// check, so the singleton must exist when results arrive.
        /// </summary>
        public class Behaviour : GlobalSingletonHelper2<GooglePlayBillingManager, Behaviour>
        {
            /// <summary>
            /// Builds the product list for the callback RequestProducts stored under this id. Each
            /// field is copied out of its Java wrapper, and the wrapper is disposed right away.
            /// </summary>
            void _PPGoogleBilling_Callback_RequestProducts(string notificationId)
            {
                var callback = UnityPluginManager.ExtractCallback<GooglePlayBillingProductsRequestCallback>(notificationId);

                var productsWrapper = _singleton.billingManager.Call<AndroidJavaObject[]>("getResult", notificationId);

                var products = new GooglePlayBillingProduct[productsWrapper.Length];
                for(int i = 0; i < productsWrapper.Length; ++i) {
                    var et = productsWrapper[i];
                    products[i].Id = et.Get<string>("productId");
                    products[i].Title = et.Get<string>("title");
                    products[i].PriceText = et.Get<string>("priceText");
                    products[i].PriceValue = et.Get<double>("priceValue");
                    products[i].PriceCurrency = et.Get<string>("priceCurrency");

                    et.Dispose();
                }

                if(callback != null)
                    callback(products);
            }

            /// <summary>
            /// The result is fetched only so its wrapper can be disposed. The callback receives
            /// null, which callers can tell apart from the empty array a request with no ids gets.
            /// </summary>
            void _PPGoogleBilling_Callback_RequestProductsError(string notificationId)
            {
                var callback = UnityPluginManager.ExtractCallback<GooglePlayBillingProductsRequestCallback>(notificationId);
                var  data = _singleton.billingManager.Call<AndroidJavaObject>("getResult", notificationId);
                if(data != null)
                    data.Dispose();

                if(callback != null)
                    callback(null);
            }

            void _PPGoogleBilling_Callback_PurchaseProduct(string notificationId)
            {
                GooglePlayBillingPurchase purchase;
                using(var receiptWrapper = _singleton.billingManager.Call<AndroidJavaObject>("getResult", notificationId)) {
                    purchase = _singleton.MakePurchase(receiptWrapper);
                }

                // With no handler registered, the purchase waits unconsumed in completedPurchases
                // until PurchaseCompleted is first assigned.
                if(_singleton.purchaseCompleted == null) {
                    if(_singleton.completedPurchases == null) {
                        _singleton.completedPurchases = new Queue<GooglePlayBillingPurchase>();
                    }
                    _singleton.completedPurchases.Enqueue(purchase);
                } else {
                    // Handlers run in order until one returns an enumerator, and WaitForPurchase
                    // carries on from there. Example: with handlers A, B and C where B returns an
                    // enumerator, A and B are called here, B's enumerator is drained over frames,
                    // C runs after it, and only then does CompletePurchase run.
                    var delegates = _singleton.purchaseCompleted.GetInvocationList();
                    var wait = false;
                    for(int i = 0; i < delegates.Length; ++i) {
                        var e = ((GooglePlayBillingPurchaseHandler)delegates[i])(purchase);
                        if(e != null) {
                            wait = true;
                            StartCoroutine(_singleton.WaitForPurchase(e, delegates, i, purchase));
                            break;
                        }
                    }
                    if(!wait) {
                        _singleton.CompletePurchase(purchase);
                    }
                }
            }

            /// <summary>
            /// Recovered purchases may be handled over several frames, so the whole batch runs as a
            /// coroutine on this component.
            /// </summary>
            void _PPGoogleBilling_Callback_RecoverPurchases(string notificationId)
            {
                StartCoroutine(_singleton.RecoverPurchasesCoroutine(notificationId));
            }


            void _PPGoogleBilling_Callback_PurchaseProductError(string notificationId)
            {
                int errorCode;
                using(var data = _singleton.billingManager.Call<AndroidJavaObject>("getResult", notificationId)) {
                    errorCode = data.Get<int>("errorCode");
                }

                // Errors use the same queue-or-dispatch pattern as purchases, but there is no
                // completion step.
                if(_singleton.purchaseError == null) {
                    if(_singleton.pendingPurchaseErrors == null) {
                        _singleton.pendingPurchaseErrors = new Queue<int>();
                    }
                    _singleton.pendingPurchaseErrors.Enqueue(errorCode);
                } else {
                    var delegates = _singleton.purchaseError.GetInvocationList();
                    for(int i = 0; i < delegates.Length; ++i) {
                        var e = ((GooglePlayBillingErrorHandler)delegates[i])(errorCode);
                        if(e != null) {
                            StartCoroutine(ProcessErrorsCoroutine(errorCode, e, delegates, i));
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Drains the enumerator from the handler at index and yields its values so Unity waits
            /// on them. It then calls each later handler and drains any enumerator it returns.
            /// </summary>
            IEnumerator ProcessErrorsCoroutine(int errorCode, IEnumerator e, Delegate[] delegates, int index)
            {
                while(e.MoveNext()) {
                    yield return e.Current;
                }

                for(int i = index + 1; i < delegates.Length; ++i) {
                    e = ((GooglePlayBillingErrorHandler)delegates[i])(errorCode);

                    if(e != null) {
                        while(e.MoveNext()) {
                            yield return e.Current;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Codes 0 to 8 follow the Google Play billing response codes, while 101 and 102 sit in a
        /// separate range.
        /// </summary>
        public const int ResultOK = 0;
        public const int ResultUserCanceled = 1;
        public const int ResultServiceUnavailable = 2;
        public const int ResultBillingUnavailable = 3;
        public const int ResultItemUnavailable = 4;
        public const int ResultDeveloperError = 5;
        public const int ResultError = 6;
        public const int ResultItemAlreadyOwned = 7;
        public const int ResultItemNotOwned = 8;
        public const int ResultAppError = 101;
        public const int ResultAppErrorAlreadyOwned = 102;

        /// <summary>
        /// This field is null before DoAwake and after DoDestroy; the handler setters check it
        /// before starting a drain.
        /// </summary>
        private AndroidJavaObject billingManager;

        private Queue<GooglePlayBillingPurchase> completedPurchases;
        private GooglePlayBillingPurchaseHandler purchaseCompleted;

        private Queue<GooglePlayBillingPurchase> recoveredPurchases;
        private GooglePlayBillingPurchaseHandler purchaseRecovered;

        private Queue<int> pendingPurchaseErrors;
        private GooglePlayBillingErrorHandler purchaseError;

        protected override Behaviour AddHelper(GameObject obj)
        {
            return obj.AddComponent<GooglePlayBillingManagerBehaviour>();
        }

        protected override string ResolveHelperName()
        {
            return "PPGoogleBillingManager";
        }

        public bool CanMakePurchases { get { return billingManager.Call<bool>("canMakePurchases"); } }

        /// <summary>
        /// Each setter starts draining its queue only when a handler goes from null to non-null
        /// while items wait. Replacing one handler with another, or clearing it, starts nothing.
        /// </summary>
        public GooglePlayBillingErrorHandler PurchaseError {
            get { return purchaseError; }
            set { if(billingManager != null && value != null && purchaseError == null && pendingPurchaseErrors != null && pendingPurchaseErrors.Count > 0) { _helper.StartCoroutine(ProcessPurchaseErrors()); } purchaseError = value; }
        }
        public GooglePlayBillingPurchaseHandler PurchaseCompleted {
            get { return purchaseCompleted; }
            set { if(billingManager != null && value != null && purchaseCompleted == null && completedPurchases != null && completedPurchases.Count > 0) { _helper.StartCoroutine(ProcessCompletedPurchases()); } purchaseCompleted = value; }
        }
        public GooglePlayBillingPurchaseHandler PurchaseRecovered {
            get { return purchaseRecovered; }
            set { if(billingManager != null && value != null && purchaseRecovered == null && recoveredPurchases != null && recoveredPurchases.Count > 0) { _helper.StartCoroutine(ProcessRecoveredPurchases()); } purchaseRecovered = value; }
        }

        /// <summary>
        /// A null or empty id list gets an empty array at once and never reaches Java. Otherwise
        /// the id returned by requestProducts keys the stored callback. The ids are wrapped in an
        /// object array so the string array travels as one argument instead of being spread over
        /// the params list.
        /// </summary>
        public void RequestProducts(GooglePlayBillingProductsRequestCallback callback, params string[] productIds)
        {
            if(productIds == null || productIds.Length == 0) {
                if(callback != null)
                    callback(new GooglePlayBillingProduct[0]);
            } else
                UnityPluginManager.StoreCallback<GooglePlayBillingProductsRequestCallback>(billingManager.Call<string>("requestProducts", new object[] { productIds }), callback);
        }

        /// <summary>
        /// A null payload is sent as an empty string. The outcome arrives later through
        /// PurchaseCompleted or PurchaseError.
        /// </summary>
        public void Purchase(string productId, string payload)
        {
            billingManager.Call("purchaseProduct", productId, payload ?? string.Empty);
        }

        public void RecoverPurchases()
        {
            billingManager.Call("recoverPurchases");
        }

        /// <summary>
        /// The callback gets true or false from RecoverPurchasesCoroutine once the final batch has
        /// been handled.
        /// </summary>
        public void RecoverPurchases(GooglePlayBillingRecoverPurchasesCallback callback)
        {
            UnityPluginManager.StoreCallback<GooglePlayBillingRecoverPurchasesCallback>(billingManager.Call<string>("recoverPurchasesWithCallback"), callback);
        }

        /// <summary>
        /// MakePurchase leaves IsApplied and IsConsumed false, so a purchase stays unconsumed
        /// unless a handler sets both.
        /// </summary>
        public void CompletePurchase(GooglePlayBillingPurchase purchase)
        {
            if(purchase.IsApplied && purchase.IsConsumed) {
                billingManager.Call("consumePurchase", purchase.PurchaseToken);
            }
        }

        protected override void DoAwake()
        {
            // Only the class wrapper is disposed; the instance returned by getInstance is kept and
            // then initialized.
            base.DoAwake();

            using(var pluginWrapper = new AndroidJavaClass("com.belsafen.tech.googleplay.BillingManager")) {
                billingManager = pluginWrapper.CallStatic<AndroidJavaObject>("getInstance");
            }

            billingManager.Call("initialize");
        }

        protected override void DoDestroy()
        {
            // Nulling the field after release keeps the handler setters from starting drains
            // later.
            if(billingManager != null) {
                billingManager.Call("uninitialize");

                billingManager.Dispose();
                billingManager = null;
            }

            base.DoDestroy();
        }

        /// <summary>
        /// Steps e by hand, yielding its values, then calls and drains each later handler in turn.
        /// CompletePurchase runs only at the very end.
        /// </summary>
        IEnumerator WaitForPurchase(IEnumerator e, Delegate[] delegates, int index, GooglePlayBillingPurchase purchase)
        {
            while(e.MoveNext()) {
                yield return e.Current;
            }


            for(int i = index + 1; i < delegates.Length; ++i) {
                e = ((GooglePlayBillingPurchaseHandler)delegates[i])(purchase);

                if(e != null) {
                    while(e.MoveNext()) {
                        yield return e.Current;
                    }
                }
            }
            CompletePurchase(purchase);
        }

        IEnumerator ProcessCompletedPurchases()
        {
            // StartCoroutine runs this body up to its first yield inside the setter, before the
            // new handler is stored. Waiting one frame lets the check below see that handler.
            yield return null;

            if(completedPurchases == null || purchaseCompleted == null)
                yield break;

            // Queued purchases are taken strictly one at a time, each through every handler,
            // before it is completed.
            while(completedPurchases.Count > 0) {
                var purchase = completedPurchases.Dequeue();
                if(purchase == null) {
                    Debug.LogError("t is null");
                }
                var delegates = purchaseCompleted.GetInvocationList();
                if(delegates == null) {
                    Debug.LogError("delegates is null");
                }
                for(int i = 0; i < delegates.Length; ++i) {
                    if(delegates[i] == null) {
                        Debug.LogError("delegates[i] is null");
                    }
                    var e = ((GooglePlayBillingPurchaseHandler)delegates[i])(purchase);

                    if(e != null) {
                        while(e.MoveNext()) {
                            yield return e.Current;
                        }
                    }
                }
                CompletePurchase(purchase);
            }
        }
        /// <summary>
        /// Drains queued error codes in the same way as purchases, without a completion step.
        /// </summary>
        IEnumerator ProcessPurchaseErrors()
        {
            yield return null;

            if(pendingPurchaseErrors == null || purchaseError == null)
                yield break;

            while(pendingPurchaseErrors.Count > 0) {
                var errorCode = pendingPurchaseErrors.Dequeue();

                var delegates = purchaseError.GetInvocationList();
                for(int i = 0; i < delegates.Length; ++i) {
                    var e = ((GooglePlayBillingErrorHandler)delegates[i])(errorCode);

                    if(e != null) {
                        while(e.MoveNext()) {
                            yield return e.Current;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Drains recovered purchases the same way, completing each one after its handlers finish.
        /// </summary>
        IEnumerator ProcessRecoveredPurchases()
        {
            yield return null;

            if(recoveredPurchases == null || purchaseRecovered == null)
                yield break;

            while(recoveredPurchases.Count > 0) {
                var purchase = recoveredPurchases.Dequeue();

                var delegates = purchaseRecovered.GetInvocationList();
                for(int i = 0; i < delegates.Length; ++i) {
                    var e = ((GooglePlayBillingPurchaseHandler)delegates[i])(purchase);

                    if(e != null) {
                        while(e.MoveNext()) {
                            yield return e.Current;
                        }
                    }
                }
                CompletePurchase(purchase);
            }
        }

        /// <summary>
        /// Reads the raw data and signature strings from the result, and the other fields from its
        /// detail JSON object. For a missing key, optString gives an empty string and optBoolean
        /// gives false.
        /// </summary>
        GooglePlayBillingPurchase MakePurchase(AndroidJavaObject purchaseData)
        {
            using(var detailsWrapper = purchaseData.Get<AndroidJavaObject>("detail")) {
                var purchase = new GooglePlayBillingPurchase();
                purchase.PurchaseData = purchaseData.Get<string>("data");
                purchase.PurchaseSignature = purchaseData.Get<string>("signature");
                purchase.ProductId = detailsWrapper.Call<string>("optString", "productId");
                purchase.OrderId = detailsWrapper.Call<string>("optString", "orderId");
                purchase.PurchaseToken = detailsWrapper.Call<string>("optString", "purchaseToken");
                purchase.Payload = detailsWrapper.Call<string>("optString", "developerPayload");
                purchase.IsRecovered = detailsWrapper.Call<bool>("optBoolean", "isRecoveredPurchase");
                return purchase;
            }
        }

        IEnumerator RecoverPurchasesCoroutine(string notificationId)
        {
            // The using block spans every yield, so the Java result stays alive until the whole
            // batch is handled.
            using(var resultWrapper = billingManager.Call<AndroidJavaObject>("getResult", notificationId)) {
                var dataArray = resultWrapper.Get<AndroidJavaObject[]>("data");
                if(dataArray != null) {
                    foreach(var data in dataArray) {
                        var purchase = MakePurchase(data);
                        data.Dispose();

                        if(purchaseRecovered == null) {
                            if(recoveredPurchases == null) {
                                recoveredPurchases = new Queue<GooglePlayBillingPurchase>();
                            }
                            recoveredPurchases.Enqueue(purchase);
                        } else {
                            var delegates = purchaseRecovered.GetInvocationList();
                            for(int i = 0; i < delegates.Length; ++i) {
                                IEnumerator e;
                                // A handler that throws when called is logged and skipped so the
                                // rest still run. Exceptions raised later while its enumerator
                                // runs are not caught here.
                                try {
                                    e = ((GooglePlayBillingPurchaseHandler)delegates[i])(purchase);
                                } catch(Exception x) {
                                    Debug.LogError(x);
                                    continue;
                                }

                                if(e != null) {
                                    while(e.MoveNext()) {
                                        yield return e.Current;
                                    }
                                }
                            }
                            CompletePurchase(purchase);
                        }
                    }
                }

                // The callback is taken only when one was registered and no continuation follows,
                // so it stays stored across batches. It gets true when this batch carried a data
                // array.
                if(resultWrapper.Get<bool>("hasCallback") && !resultWrapper.Get<bool>("hasContinuation")) {
                    var callback = UnityPluginManager.ExtractCallback<GooglePlayBillingRecoverPurchasesCallback>(notificationId);
                    if(callback != null)
                        callback(dataArray != null);
                }
            }
        }
    }

}
