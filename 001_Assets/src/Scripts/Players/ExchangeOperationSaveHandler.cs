/*
 * Listens to save status changes for one exchange operation. When a successful request's answer
 * confirms the operation, it unsubscribes from SaveManager and passes the confirmation entry to
 * OnOperationSuccess.
 */
using LitJson;

namespace BravelandOnline.Core
{
	public abstract class ExchangeOperationSaveHandler
	{
		protected readonly ExchangeOperation operation;

		protected ExchangeOperationSaveHandler(ExchangeOperation op)
		{
			operation = op;
		}

		public void StatusChangedHandler(RemoteRequestSecure request)
		{
			if (request.status != RemoteRequestStatus.Success)
			{
				return;
			}
			var confirmation = operation.FindConfirmation(request.result);
			if (confirmation == null)
			{
				return;
			}
			SaveManager.current.OnStatusChanged -= StatusChangedHandler;
			OnOperationSuccess(request, confirmation);
		}

		protected abstract void OnOperationSuccess(RemoteRequestSecure request, JObject obj);
	}
}
