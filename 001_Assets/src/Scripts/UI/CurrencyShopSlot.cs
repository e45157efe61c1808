/*
 * A shop slot view that renders a lot's amount and price into text labels and routes buy-button
 * taps to the virtual OnBuy hook, which does nothing in this class.
 */
using UnityEngine;
using RalteNex;
using BravelandOnline;
using BravelandOnline.GUI;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public class CurrencyShopSlot : MonoBehaviour
	{

		public PPTextMesh			goldLabel;
		public PPTextMesh			priceLabel;
		public PPButtonBase			buyButton;

		protected CurrencyShopLot	lot;

		protected virtual void Awake ()
		{
			if (buyButton)
				buyButton.Tap = (PPButtonBase b) => OnBuy ();
		}

		public virtual void Configure (CurrencyShopLot newLot)
		{
			// Labels are rebuilt only when a different lot is passed, so configuring again with
			// the same lot leaves the text as it is.
			if (lot != newLot)
			{
				lot = newLot;


				if (goldLabel) goldLabel.text = MakeAmountText ();
				if (priceLabel) priceLabel.text = MakePriceText ();
			}
		}

		public virtual void OnBuy ()
		{
		}

		protected virtual string MakeAmountText ()
		{
			string st = null;
			int amount = 0, bonus = 0;

			if (lot != null)
			{
				amount = lot.amount;
				bonus = lot.bonus;
			}

			// A null lot renders as 0; N0 gives digit grouping with no decimals, and a positive
			// bonus appends a green +bonus with the localized bonus word.
			st = amount.ToString ("N0", Tables.NumberFormat);

			if (bonus > 0)
			{
				st += " (<color=#008000>+" + bonus.ToString ("N0", Tables.NumberFormat) +" "+ Localization.GetMessage("Common.Bonus") +"</color>)";
			}

			return st;
		}

		protected virtual string MakePriceText ()
		{
			return (lot != null ? lot.price : 0).ToString ();
		}
	}
}
