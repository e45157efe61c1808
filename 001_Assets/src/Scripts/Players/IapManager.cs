/*
 * Wraps the Google Play billing singleton for in-app purchases. Purchase starts at most one
 * purchase at a time, and billing callbacks finish it. Errors map to Cancelled, NotAvailable or
 * Failed. A completed or recovered payment is verified by polling for consumed parcels until one
 * with the same order id appears or VerifySeconds pass.
 */
using System.Collections;
using System.Collections.Generic;
using RalteNex.GooglePlay.Billing;
using UnityEngine;

namespace BravelandOnline.Core
{
	public class IapManager : GlobalSingleton<IapManager>
	{
		public const float VerifySeconds = 20f;
		private const float PollSeconds = 2f;

		private IapPurchase _current;

		private GooglePlayBillingManager billing
		{
			get { return GlobalSingleton<GooglePlayBillingManager>.current; }
		}

		protected override void DoAwake()
		{
			GlobalSingleton<GooglePlayBillingManager>.Initialize();
			billing.PurchaseCompleted += OnPurchaseCompleted;
			billing.PurchaseRecovered += OnPurchaseCompleted;
			billing.PurchaseError += OnPurchaseError;
		}

		public bool CanMakePayments
		{
			get { return billing.CanMakePurchases; }
		}

		public IapShowcase GetShowcase()
		{
			return new IapShowcase(billing);
		}

		public IapPurchase Purchase(IapShowcase showcase, string productId, int offerId)
		{
			var purchase = new IapPurchase(productId);
			int index = showcase == null ? -1 : showcase.IndexOf(productId);
			// Unknown or unavailable products, or another purchase still running, finish at once
			// as NotAvailable without calling billing.
			if (index < 0 || !showcase.Products[index].IsAvailable || (_current != null && !_current.IsCompleted))
			{
				purchase.Finish(IapPurchaseResult.NotAvailable);
				return purchase;
			}
			_current = purchase;
			purchase.Phase = IapPurchasePhase.Authorizing;
			// The second argument joins user id and offer id with a colon, for example "42:7".
			billing.Purchase(productId, Player.current.userId + ":" + offerId);
			return purchase;
		}

		public void RestorePurchases()
		{
			billing.RecoverPurchases();
		}

		private IEnumerator OnPurchaseError(int errorCode)
		{
			// Errors arriving with no purchase in progress are ignored.
			if (_current == null)
			{
				return null;
			}
			switch (errorCode)
			{
				case GooglePlayBillingManager.ResultUserCanceled:
					_current.Finish(IapPurchaseResult.Cancelled);
					break;
				case GooglePlayBillingManager.ResultServiceUnavailable:
				case GooglePlayBillingManager.ResultBillingUnavailable:
				case GooglePlayBillingManager.ResultItemUnavailable:
					_current.Finish(IapPurchaseResult.NotAvailable);
					break;
				default:
					_current.Finish(IapPurchaseResult.Failed);
					break;
			}
			_current = null;
			return null;
		}

		private IEnumerator OnPurchaseCompleted(GooglePlayBillingPurchase paid)
		{
			// A payment for another product, or one arriving with none pending, is tracked on a
			// new purchase object.
			var purchase = _current != null && _current.ProductId == paid.ProductId ? _current : new IapPurchase(paid.ProductId);
			purchase.Phase = IapPurchasePhase.Verifying;
			bool delivered = false;
			for (float waited = 0f; !delivered; waited += PollSeconds)
			{
				var results = new List<ParcelConsumedResult>();
				var received = ParcelConsumedResult.Receive(false, results);
				while (received.MoveNext())
				{
					yield return received.Current;
				}
				foreach (var result in results)
				{
					purchase.ParcelResults.Add(result);
					delivered |= result.orderId == paid.OrderId;
				}
				// With PollSeconds 2 and VerifySeconds 20, it polls at waited 0, 2, …, 20, eleven
				// times, sleeping 2 s of real time between polls.
				if (delivered || waited >= VerifySeconds)
				{
					break;
				}
				yield return new WaitForSecondsRealtime(PollSeconds);
			}
			// Only a delivered order is marked applied and consumed. Otherwise the purchase ends
			// as Waiting.
			paid.IsApplied = delivered;
			paid.IsConsumed = delivered;
			purchase.Finish(delivered ? IapPurchaseResult.Completed : IapPurchaseResult.Waiting);
			if (_current == purchase)
			{
				_current = null;
			}
		}
	}
}
