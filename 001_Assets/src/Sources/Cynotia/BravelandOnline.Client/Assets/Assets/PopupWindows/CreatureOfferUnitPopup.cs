/*
 * Shows one creature offer from the in-app offer list: its title (the metadata title, or the raw
 * creature name when no metadata is found), its amount, and the creature's view only when metadata
 * exists. Next and previous buttons cycle through the list by opening a fresh popup and closing
 * this one.
 */
using LitJson;
using UnityEngine;

namespace BravelandOnline {
public class CreatureOfferUnitPopup : CreatureOfferAnimationPopup {
	public PPButtonBase closeButton;
	public PPButtonBase nextButton;
	public PPButtonBase previousButton;
	public PPTextMesh titleLabel;
	public PPTextMesh amountLabel;

	protected override void OnConfigure() {
		closeButton.Tap = CloseHandler;
		nextButton.Tap = b => Show(1);
		previousButton.Tap = b => Show(-1);
		base.OnConfigure();
	}

	protected override void OnOffer(JObject offer) {
		string creatureName = offer.String("creature");
		CreatureMetadata meta = CreatureMetadata.Find(creatureName);
		titleLabel.text = meta ? meta.title : creatureName;
		amountLabel.text = "x" + offer.Int("amount");
		if (meta) {
			ShowCreature(creatureName);
		}
	}

	private void Show(int step) {
		if (offer == null || offers.Count < 2) {
			return;
		}
		// The index wraps both ways. With 3 offers, current index 0 and step -1, this gives (0 - 1
		// + 3) % 3 = 2.
		int index = (offers.IndexOf(offer.Int("id")) + step + offers.Count) % offers.Count;
		CreatureOfferUnitPopup popup = (CreatureOfferUnitPopup)Spawn(Resources.Load<Popup>(ViewPath));
		// This runs before the new popup's Start, so its LoadOffers finds the list already filled.
		popup.StartAt(offers, index);
		Close();
	}
}
}
