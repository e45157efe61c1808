/*
 * Popup that offers to cover a gold shortfall with diamonds. Spawn loads the prefab and clamps the
 * shortfall at zero. OnConfigure builds the message and wires the buttons. OnClose settles the
 * result and hands it once to OnResult.
 */
using System;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public enum GoldBuyDirectlyResult
	{
		None,
		Yes,
		No,
	}

	public class GoldBuyDirectlyPopup : Popup
	{
		public PPTextMesh message;
		public PPButtonBase yesButton;
		public PPButtonBase noButton;

		[NonSerialized]
		public GoldBuyDirectlyResult result;

		public Action<GoldBuyDirectlyPopup> OnResult { get; set; }

		public int gold { get; private set; }

		public string itemId { get; private set; }

		public int diamonds
		{
			// Rounds up so the diamonds charged always cover the gold; e.g. if GoldPerDiamond were
			// 100, a shortfall of 250 gives 2.5, charged as 3.
			get { return Mathf.CeilToInt(gold / (float)Tables.GoldPerDiamond); }
		}

		public static GoldBuyDirectlyPopup Spawn(int notEnoughGold, string itemId)
		{
			GoldBuyDirectlyPopup popup = (GoldBuyDirectlyPopup)Spawn(Resources.Load<Popup>("Prefabs/GoldBuyDirectlyPopup"));
			popup.gold = Mathf.Max(0, notEnoughGold);
			popup.itemId = itemId;
			return popup;
		}

		protected override void OnConfigure()
		{
			message.text = string.Format(Localization.GetMessage("GoldBuyDirectlyPopup.Buy"), gold, diamonds,
				PPText.Decline(diamonds, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural")));
			noButton.Tap = CloseHandler;
			yesButton.Tap = b =>
			{
				Player player = Player.current;
				// A failed spend closes the popup first, so the result is No, and then opens the
				// diamond shop.
				if (!player.SpendDiamonds(diamonds, "GoldDirectly", itemId))
				{
					Close();
					DiamondShopPopup.ShowNotEnough();
					return;
				}
				player.AddGold(gold);
				result = GoldBuyDirectlyResult.Yes;
				Close();
			};
		}

		protected override void OnClose()
		{
			// Any close that did not come from a paid Yes, such as the No button or a failed
			// spend, counts as No.
			if (result == GoldBuyDirectlyResult.None)
			{
				result = GoldBuyDirectlyResult.No;
			}
			Action<GoldBuyDirectlyPopup> callback = OnResult;
			// Cleared before the call so that a later close cannot invoke the same callback again.
			OnResult = null;
			if (callback != null)
			{
				callback(this);
			}
		}
	}
}
