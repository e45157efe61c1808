/*
 * Tracks one in-app purchase of a product id through its phases to a final result, collecting the
 * parcels it delivered. Finish sets the result and the Finished phase together, so IsCompleted
 * only turns true once a result exists. ConfigureLoadingPopup then turns that result into the
 * alert the user sees.
 */
using System.Collections.Generic;
using RalteNex;

namespace BravelandOnline.Core
{
	public enum IapPurchasePhase
	{
		Starting,
		Authorizing,
		Verifying,
		Finished,
	}

	public enum IapPurchaseResult
	{
		None,
		Completed,
		Waiting,
		Cancelled,
		NotAvailable,
		Failed,
	}

	public class IapPurchase
	{
		public string ProductId { get; private set; }

		public IapPurchasePhase Phase { get; internal set; }

		public IapPurchaseResult Result { get; private set; }

		public List<ParcelConsumedResult> ParcelResults { get; private set; }

		public bool IsCompleted
		{
			get { return Phase == IapPurchasePhase.Finished; }
		}

		internal IapPurchase(string productId)
		{
			ProductId = productId;
			ParcelResults = new List<ParcelConsumedResult>();
		}

		internal void Finish(IapPurchaseResult result)
		{
			Result = result;
			Phase = IapPurchasePhase.Finished;
		}

		/// <summary>
		/// Closes the loading popup if one is given. Only Waiting, NotAvailable and Failed raise an
		/// alert; Completed, Cancelled and None show nothing.
		/// </summary>
		public void ConfigureLoadingPopup(LoadingPopup loading)
		{
			if (loading)
			{
				loading.Close();
			}
			switch (Result)
			{
				case IapPurchaseResult.Waiting:
					AlertPopup.Create(Localization.GetMessage("IapPurchase.Waiting"));
					break;
				case IapPurchaseResult.NotAvailable:
					AlertPopup.Create(Localization.GetMessage("IapPurchase.NotAvailable"));
					break;
				case IapPurchaseResult.Failed:
					AlertPopup.Create(Localization.GetMessage("IapPurchase.Failed"));
					break;
			}
		}
	}
}
