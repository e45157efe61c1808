/*
 * Posts the session token (empty when null) and, when fullStatus is set, an empty "fullStatus"
 * field; both go into the caller's form object before anything is sent. On success, an answer
 * holding "registerType" is passed to the current Player as a RegisterProviderType.
 */
using UnityEngine;

namespace BravelandOnline.Core
{
	public class RemoteRequestSecure : RemoteRequest
	{
		public string sessionToken { get; private set; }

		public RemoteRequestSecure(string sessionToken, string[] hosts, string action, WWWForm form, bool fullStatus)
			: base(hosts, action, form)
		{
			this.sessionToken = sessionToken;
			this.form.AddField("session", sessionToken ?? string.Empty);
			if (fullStatus)
				this.form.AddField("fullStatus", string.Empty);
		}

		protected override void DoComplete()
		{
			if (status == RemoteRequestStatus.Success && result.Value("registerType") != null)
				GlobalSingleton<Player>.current.OnRegistered((RegisterProviderType)result.Int("registerType"));
		}
	}
}
