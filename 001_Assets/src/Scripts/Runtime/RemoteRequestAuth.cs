/*
 * Request whose successful answer may carry a "session" value; a non-empty one is handed to the
 * Remote singleton as the current session.
 */
using UnityEngine;

namespace BravelandOnline.Core
{
	public class RemoteRequestAuth : RemoteRequest
	{
		public RemoteRequestAuth(string[] hosts, string action, WWWForm form) : base(hosts, action, form)
		{
		}

		protected override void DoComplete()
		{
			if (status == RemoteRequestStatus.Success && !string.IsNullOrEmpty(result.String("session")))
				GlobalSingleton<Remote>.current.SetRemoteSession(result.String("session"));
		}
	}
}
