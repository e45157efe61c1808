/*
 * Base popup for selling one server-side offer through the store. OnConfigure fetches the store
 * showcase and starts LoadOffers. LoadOffers either uses a list given through StartAt, or receives
 * pending parcels (which also fill the offer ids), shows them, and then describes one offer.
 * Describe fetches the offer, refreshes it if it has expired, waits for the showcase, sets the
 * price and passes the offer to OnOffer. Buy arms the offer on the server before the store
 * purchase. An offer that is still armed when the popup closes gets another ArmOffer call, with
 * its flag true.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;

namespace BravelandOnline {
public abstract class IapSupportPopup : Popup {
	public PPButtonBase buyButton;
	public PPTextMesh priceLabel;

	protected readonly List<int> offers = new List<int>();
	protected JObject offer;
	private IapShowcase _showcase;
	private bool _loading;
	private bool _armed;
	private bool _buying;
	private int _startIndex;

	/// <summary>
	/// Holds the base fade-in back until the offer list is known, on top of the texture loading
	/// that the base checks.
	/// </summary>
	protected override bool CheckLoading() {
		return _loading || base.CheckLoading();
	}

	protected override void OnConfigure() {
		_loading = true;
		buyButton.Tap = b => StartCoroutine(Buy());
		_showcase = GlobalSingleton<IapManager>.current.GetShowcase();
		StartCoroutine(LoadOffers());
	}

	/// <summary>
	/// Must be called between Spawn and the popup's Start. A filled list makes LoadOffers skip
	/// receiving parcels, and index must lie within the list.
	/// </summary>
	public void StartAt(List<int> list, int index) {
		offers.AddRange(list);
		_startIndex = index;
	}

	protected abstract void OnOffer(JObject offer);

	private IEnumerator LoadOffers() {
		if (offers.Count > 0) {
			_loading = false;
			yield return StartCoroutine(Describe(offers[_startIndex]));
			yield break;
		}
		// Receive fills both received and the offers list passed here.
		List<ParcelConsumedResult> received = new List<ParcelConsumedResult>();
		IEnumerator parcels = ParcelConsumedResult.Receive(false, received, offers);
		while (parcels.MoveNext()) {
			yield return parcels.Current;
		}
		foreach (ParcelConsumedResult result in received) {
			IEnumerator display = result.Display(ParcelConsumedResultDisplayMode.Foreground);
			while (display.MoveNext()) {
				yield return display.Current;
			}
		}
		_loading = false;
		// Nothing to sell after receiving parcels, so the user is alerted and the popup closes.
		if (offers.Count == 0) {
			AlertPopup.Create(Localization.GetMessage("IapSupportPopup.NoOffers"));
			Close();
			yield break;
		}
		yield return StartCoroutine(Describe(offers[0]));
	}

	protected IEnumerator Describe(int id) {
		using (RemoteRequestSecure r = Remote.current.DescribeOffer(id)) {
			while (r.status == RemoteRequestStatus.Working) {
				yield return null;
			}
			// On failure, offer keeps its earlier value. That value is null on the first load, and
			// Buy then does nothing.
			if (r.status != RemoteRequestStatus.Success) {
				AlertPopup.Create(Localization.GetMessage("IapSupportPopup.NetworkNotReachable"));
				yield break;
			}
			offer = r.result.Object("offer");
		}
		// If the refresh fails, the expired offer is still shown.
		if (offer.Bool("expired")) {
			using (RemoteRequestSecure r = Remote.current.RefreshOffer(id)) {
				while (r.status == RemoteRequestStatus.Working) {
					yield return null;
				}
				if (r.status == RemoteRequestStatus.Success) {
					offer = r.result.Object("offer");
				}
			}
		}
		while (!_showcase.IsLoaded) {
			yield return null;
		}
		int index = _showcase.IndexOf(offer.String("product"));
		// Shows "-" when the product is missing from the showcase or is not available.
		priceLabel.text = index >= 0 && _showcase.Products[index].IsAvailable ? _showcase.Products[index].Product.PriceText : "-";
		OnOffer(offer);
	}

	private IEnumerator Buy() {
		if (offer == null || _buying) {
			yield break;
		}
		_buying = true;
		LoadingPopup loading = LoadingPopup.Create(Localization.GetMessage("DiamondShopPopup.MakePurchase"));
		int id = offer.Int("id");
		// Arming must succeed before the store purchase starts; a failed arm leads to the network
		// alert below.
		using (RemoteRequestSecure r = Remote.current.ArmOffer(id, false, 0)) {
			while (r.status == RemoteRequestStatus.Working) {
				yield return null;
			}
			_armed = r.status == RemoteRequestStatus.Success;
		}
		IapPurchase purchase = _armed ? GlobalSingleton<IapManager>.current.Purchase(_showcase, offer.String("product"), id) : null;
		while (purchase != null && !purchase.IsCompleted) {
			yield return null;
		}
		if (purchase == null) {
			loading.Close();
			AlertPopup.Create(Localization.GetMessage("IapSupportPopup.NetworkNotReachable"));
		} else {
			purchase.ConfigureLoadingPopup(loading);
			foreach (ParcelConsumedResult result in purchase.ParcelResults) {
				IEnumerator display = result.Display(ParcelConsumedResultDisplayMode.ForegroundPurchase);
				while (display.MoveNext()) {
					yield return display.Current;
				}
			}
			// Only a completed purchase clears _armed. Any other result leaves it set for OnClose.
			if (purchase.Result == IapPurchaseResult.Completed) {
				_armed = false;
			}
		}
		_buying = false;
	}

	protected override void OnClose() {
		if (_armed) {
			Remote.current.ArmOffer(offer.Int("id"), true, 0);
		}
		// _showcase stays null if the popup closes before OnConfigure has run.
		if (_showcase != null) {
			_showcase.Release();
		}
	}
}
}
