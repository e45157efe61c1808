using UnityEngine;

namespace BravelandOnline.Core
{
	/// <summary>
	/// A request that needs no session: configuration, continuing a saved game, e-mail checks and reports.
	/// </summary>
	public class RemoteRequestUnsecure : RemoteRequest
	{
		public RemoteRequestUnsecure(string[] hosts, string action, WWWForm form) : base(hosts, action, form)
		{
		}
	}
}
