/*
 * One sellable product: its id, base and bonus values, and the store product and availability,
 * which are filled in once billing returns a matching id.
 */
using RalteNex.GooglePlay.Billing;

namespace BravelandOnline
{
	public struct IapShowcaseProduct
	{
		public string Id;
		public int BaseValue;
		public int BonusValue;

		public bool IsAvailable;

		public GooglePlayBillingProduct Product;

		public IapShowcaseProduct(string id, int baseValue, int bonusValue)
		{
			Id = id;
			BaseValue = baseValue;
			BonusValue = bonusValue;
			IsAvailable = false;
			Product = default(GooglePlayBillingProduct);
		}
	}
}
