/*
 * Shows a gold shop popup whose slots are filled from lot data by matching index, and gives a
 * static entry point for when the player lacks gold. ShowNotEnoughGold picks a direct-buy popup or
 * a prompt leading to the shop, based on the player's cached setting and on payment support.
 */
using System;
using UnityEngine;
using RalteNex;
using BravelandOnline.Core;
using BravelandOnline.GUI;

namespace BravelandOnline
{
	public class CurrencyShopPopup : Popup
	{
		public PPButtonBase		closeButton;
		public CurrencyShopSlot[]	shopSlots;
		public CurrencyShopLot[]	shopLots;

		public static CurrencyShopPopup SpawnGoldShop ()
		{
			return (CurrencyShopPopup)Popup.Spawn (Resources.Load <Popup>("Prefabs/GoldShopPopup"));
		}

		protected override void Awake ()
		{
			base.Awake ();
			if (closeButton) closeButton.Tap = CloseHandler;
		}

		/// <summary>
		/// onSuccess runs only when the direct-buy popup answers Yes; the prompt path just opens
		/// the gold shop and never calls it.
		/// </summary>
		public static void ShowNotEnoughGold (int notEnoughGold, string itemId, Action onSuccess)
		{
			if (GlobalSingleton <Player>.current.cache.buyingGoldDirectly)
			{
				GoldBuyDirectlyPopup.Spawn (notEnoughGold, itemId).OnResult = (GoldBuyDirectlyPopup p) =>
				{
					if (p.result == GoldBuyDirectlyResult.Yes)
						onSuccess ();
				};
			}
			else
			{
				if (!GlobalSingleton <IapManager>.current.CanMakePayments)
				{
					AlertPopup.Create (Localization.GetMessage ("CurrencyShopPopup.NotEnoughGold"));
					return;
				}
				PromptPopup.Create (Localization.GetMessage ("CurrencyShopPopup.NotEnoughGold2"), 1.0f, 1.0f).onResult = (PromptPopup p) =>
				{
					if (p.result == PromptPopupResult.Yes)
						SpawnGoldShop ();
				};
			}
		}

		protected override void OnConfigure ()
		{
			base.OnConfigure ();
			ConfigureSlots ();
		}

		private void ConfigureSlots ()
		{
			// Null arrays count as empty, and pairing stops at the shorter array, so with 4 slots
			// and 3 lots the fourth slot is left unconfigured.
			int slots = shopSlots != null ? shopSlots.Length : 0;
			int lots = shopLots != null ? shopLots.Length : 0;

			for (int i = 0; i < Mathf.Min (slots, lots); i++)
				shopSlots[i].Configure (shopLots [i]);
		}
	}
}
