using RalteNex.GooglePlay.Billing;

namespace BravelandOnline
{
	/// <summary>A product the game sells: the diamonds it gives (and the bonus), and the store's offer of it.</summary>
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
