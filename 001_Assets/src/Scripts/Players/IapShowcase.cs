/*
 * Builds the store listing: it copies the product table, asks Google Play billing for those ids,
 * and fills in store data when the answer arrives. IsLoaded turns true when the callback runs,
 * whether or not it succeeded, so callers wait for it before reading Products.
 */
using RalteNex;
using RalteNex.GooglePlay.Billing;

namespace BravelandOnline.Core
{
	public class IapShowcase : IRefCountObject
	{
		private int _refCount = 1;

		public bool IsLoaded { get; private set; }

		public bool IsSuccessful { get; private set; }

		public bool IsAllowed { get; private set; }

		public IapShowcaseProduct[] Products { get; private set; }

		internal IapShowcase(GooglePlayBillingManager billing)
		{
			IsAllowed = billing.CanMakePurchases;
			// Cloning the struct array gives this showcase its own entries, so marking
			// availability here leaves the table untouched.
			Products = (IapShowcaseProduct[])Tables.IapProducts.Clone();
			var ids = new string[Products.Length];
			for (int i = 0; i < ids.Length; i++)
			{
				ids[i] = Products[i].Id;
			}
			billing.RequestProducts(OnProducts, ids);
		}

		private void OnProducts(GooglePlayBillingProduct[] products)
		{
			// A null answer counts as failure, and every product keeps IsAvailable false.
			IsSuccessful = products != null;
			if (products != null)
			{
				for (int i = 0; i < Products.Length; i++)
				{
					foreach (var product in products)
					{
						if (product.Id == Products[i].Id)
						{
							Products[i].Product = product;
							Products[i].IsAvailable = true;
						}
					}
				}
			}
			IsLoaded = true;
		}

		public int IndexOf(string id)
		{
			for (int i = 0; i < Products.Length; i++)
			{
				if (Products[i].Id == id)
				{
					return i;
				}
			}
			return -1;
		}

		public IapShowcase Retain()
		{
			_refCount++;
			return this;
		}

		IRefCountObject IRefCountObject.Retain()
		{
			return Retain();
		}

		public void Release()
		{
			if (_refCount > 0)
			{
				_refCount--;
			}
		}
	}
}
