using UnityEngine;

namespace BravelandOnline.Core
{
	/// <summary>
	/// A request that signs the player in (a new game, or authentication by token, Facebook, VK or e-mail):
	/// the session the server answers with becomes the session of the following secure requests.
	/// </summary>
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
