/*
 * A diamond product slot that shows the product's total amount and store price, and passes its
 * product id to a handler when the buy button is tapped.
 */
using System;
using UnityEngine;
using RalteNex;
using BravelandOnline;

namespace BravelandOnline
{
	public class DiamondShopSlot : MonoBehaviour
	{
		public PPOpacityController	opacityController;
		public PPButtonBase			buyButton;
		public PPTextMesh			goldLabel;
		public PPTextMesh			priceLabel;

		private Action<string>		_handler;

		public string	id { get; private set; }

		public void Configure (ref IapShowcaseProduct product, Action<string> handler)
		{
			// An unavailable product leaves the slot's labels, id and handler untouched.
			if (!product.IsAvailable)
				return;

			id = product.Product.Id;
			goldLabel.text = MakeAmountText (product.BaseValue, product.BonusValue);
			priceLabel.text = product.Product.PriceText;
			buyButton.Tap = OnBuy;
			_handler = handler;
		}

		private string MakeAmountText (int amount, int bonus)
		{
			// The total comes first: amount 100 with bonus 20 reads 120, followed in green by the
			// localized profit text and 20.
			string st = (amount + bonus).ToString ();

			if (bonus > 0)
			{
				st += " (<color=#008000>" + Localization.GetMessage ("DiamondShopSlot.Profit") + bonus.ToString () + "</color>)";
			}

			return st;
		}

		private void OnBuy (PPButtonBase b)
		{
			if (_handler != null)
				_handler (id);
		}
	}
}
