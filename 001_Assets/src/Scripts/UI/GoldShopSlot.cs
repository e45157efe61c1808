/*
 * Gold shop slot. Buying spends the lot's price in diamonds, then grants amount plus bonus as
 * gold, saves and confirms. A missing lot or too few diamonds stops before any gold is added.
 */
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
	public class GoldShopSlot : CurrencyShopSlot
	{
		public override void OnBuy()
		{
			if (lot == null)
			{
				return;
			}
			Player player = Player.current;
			if (!player.SpendDiamonds(lot.price, "GoldShop", lot.amount.ToString()))
			{
				DiamondShopPopup.ShowNotEnough();
				return;
			}
			player.AddGold(lot.amount + lot.bonus);
			player.Save(false);
			AlertPopup.Create(string.Format(Localization.GetMessage("CurrencyShopPopup.Bought"), lot.amount + lot.bonus));
		}
	}
}
