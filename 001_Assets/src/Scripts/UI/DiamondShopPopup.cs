/*
 * Diamond purchase popup: on configure it loads the IAP showcase, builds a slot for each available
 * product whose id begins with "diamonds" (up to maxSlots), fades them in, and turns slot taps
 * into a single in-flight purchase. The showcase is retained twice; the coroutine releases its own
 * reference on each exit path, and Destroy releases the field's. WaitForPurchaseCoroutine follows
 * the purchase through authorization and completion, shows granted parcels, then clears it so the
 * next tap is accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;
using BravelandOnline.Core;
using BravelandOnline.GUI;
using PlayerRegisterType = BravelandOnline.Core.RegisterProviderType;

namespace BravelandOnline
{
	public class DiamondShopPopup : Popup
	{
		public PPButtonBase			closeButton;
		public DiamondShopSlot		slotPrototype;
		public Transform			slots;
		public PPSprite				waiting;
		public float				slotSpacing = 100.0f;
		public int					maxSlots = 4;

		private IapShowcase			_showcase;
		private IapPurchase			_pendingPurchase;
		private LoadingPopup		_loading;

		/// <summary>
		/// Without payment support only an alert is shown; otherwise a Yes on the prompt opens the
		/// diamond shop.
		/// </summary>
		public static void ShowNotEnough ()
		{
			if (!GlobalSingleton <IapManager>.current.CanMakePayments) 
			{
				AlertPopup.Create(Localization.GetMessage ("DiamondShopPopup.NotEnoughDiamonds"));
				return;
			}
			PromptPopup.Create (Localization.GetMessage ("DiamondShopPopup.NotEnoughDiamonds2"), 1.0f, 1.0f).onResult = (PromptPopup p) =>
			{
				if (p.result == PromptPopupResult.Yes)
					SpawnDiamondShop ();
			};
		}

		public static DiamondShopPopup SpawnDiamondShop ()
		{
			return (DiamondShopPopup)Popup.Spawn(Resources.Load<Popup> ("Prefabs/DiamondShopPopup"));
		}

		protected override void OnConfigure ()
		{
			base.OnConfigure ();
			StartCoroutine (ConfigureCoroutine ());
			closeButton.Tap = CloseHandler;
		}

		protected override void Destroy ()
		{
			if (_showcase != null)
			{
				_showcase.Release ();
				_showcase = null;
			}
			base.Destroy ();
		}


		private IEnumerator ConfigureCoroutine ()
		{
			IapManager		iap = GlobalSingleton <IapManager>.current;

			if (!iap.CanMakePayments)
			{
				AlertPopup.Create(Localization.GetMessage ("DiamondShopPopup.PurchaseDisabled"));
				Close ();
				yield break;
			}

			IapShowcase		showcase = iap.GetShowcase().Retain();

			_showcase = showcase.Retain();

			// Polls once per frame until the showcase finishes loading, whether or not it
			// succeeded.
			while (!showcase.IsLoaded)
				yield return null;

			if (!showcase.IsSuccessful || !showcase.IsAllowed)
			{
				showcase.Release ();
				AlertPopup.Create(Localization.GetMessage ("DiamondShopPopup.PurchaseDisabled2"));
				Close ();
				yield break;
			}

			// Выводим товары

			IapShowcaseProduct[]	products = _showcase.Products;
			int		count = 0;

			// The first pass only counts the slots that will be built, so the column can be
			// centred before any slot is placed.
			if (products != null)
			for (int i = 0; i < products.Length && count < maxSlots; i++)
			{
				if (!products[i].IsAvailable || !products[i].Id.StartsWith ("diamonds"))
					continue;

				count++;
			}

			if (count == 0)
			{
				showcase.Release ();
				AlertPopup.Create(Localization.GetMessage ("DiamondShopPopup.PurchaseDisabled2"));
				Close ();
				yield break;
			}

			PPOpacityController		opacity = slots.GetComponent <PPOpacityController>();
			Vector3	pos = Vector3.zero;

			// Centres the column around zero: with 3 slots and spacing 100 the first sits at y =
			// 100, then 0 and -100.
			pos.y +=0.5f * slotSpacing * (count - 1);


			count = 0;

			// The second pass uses the same filter and cap as the counting pass, so exactly count
			// slots are created.
			for (int i = 0 ; i < products.Length && count < maxSlots; i++)
			{
				if (!products[i].IsAvailable || !products[i].Id.StartsWith ("diamonds"))
					continue;
				
				DiamondShopSlot	slot = Instantiate (slotPrototype);

				slot.transform.AttachTo (slots, pos);
				pos.y -= slotSpacing;
				slot.opacityController.opacityController = opacity;
				slot.Configure (ref products[i], OnBuyTap);
				count++;
			}

			yield return null;

			// Прячем окно

			while (PPTextureManager.current.isLoading) yield return null;

			float	time = 0.0f;

			// Cross-fades over half a second: at time 0.25 the slots are at 0.5 opacity and the
			// waiting sprite at 0.5.
			while (time < 0.5f)
			{
				opacity.opacity = time / 0.5f;
				waiting.opacity = 1.0f - opacity.opacity;
				yield return null;
				time += Time.deltaTime;
			}
			opacity.opacity = 1.0f;
			Destroy (waiting.gameObject);
			showcase.Release ();
		}

		private void OnBuyTap (string id)
		{
			if (string.IsNullOrEmpty (id))
				return;

			// Taps are refused while a purchase is in flight; _pendingPurchase is cleared only at
			// the end of WaitForPurchaseCoroutine.
			if (_pendingPurchase != null)
			{
				AlertPopup.Create (Localization.GetMessage ("DiamondShopPopup.WaitUntilPurchase"));
				return;
			}

			_pendingPurchase = GlobalSingleton <IapManager>.current.Purchase(_showcase, id, 0);

			StartCoroutine (WaitForPurchaseCoroutine ());
		}

		private IEnumerator WaitForPurchaseCoroutine ()
		{
			if (!_loading) 
				_loading = LoadingPopup.Create(Localization.GetMessage ("DiamondShopPopup.MakePurchase"));

			// Stops waiting early if the purchase enters authorization, so the loading message can
			// be switched before the final wait.
			while (!_pendingPurchase.IsCompleted && _pendingPurchase.Phase != IapPurchasePhase.Authorizing)
				yield return null;

			if (_pendingPurchase.Phase == IapPurchasePhase.Authorizing)
			{
				if (!_loading)
					_loading = LoadingPopup.Create (Localization.GetMessage ("DiamondShopPopup.AuthorisePurchase"));
				else
					_loading.message = Localization.GetMessage ("DiamondShopPopup.AuthorisePurchase");
			}
			while (!_pendingPurchase.IsCompleted)
				yield return null;

			// If the loading popup is gone by now, the result is not shown and only the pending
			// purchase is cleared.
			if (_loading == null)
			{
				_pendingPurchase = null;
				yield break;
			}

			_pendingPurchase.ConfigureLoadingPopup(_loading);

			switch (_pendingPurchase.Result)
			{
			case IapPurchaseResult.Completed:
				List<ParcelConsumedResult>	results = _pendingPurchase.ParcelResults;

				if (results != null)
				for (int i = 0; i < results.Count; i++)
				{
					// Each parcel display enumerator is stepped inline with its yields forwarded,
					// so parcels are shown one after another within this coroutine.
					IEnumerator	e = results[i].Display(ParcelConsumedResultDisplayMode.ForegroundPurchase);

					if (e != null) while (e.MoveNext()) yield return e.Current;
				}
				// For a temporary premium registration, both a completed and a waiting purchase
				// set the offerRegistration flag.
				if (player.cache.registerType == PlayerRegisterType.TemporaryPremium)
					player.variables["offerRegistration"] = true;
				break;
			case IapPurchaseResult.Waiting:
				if (player.cache.registerType == PlayerRegisterType.TemporaryPremium)
					player.variables["offerRegistration"] = true;
				break;
			}

			_pendingPurchase = null;
		}
	}
}
