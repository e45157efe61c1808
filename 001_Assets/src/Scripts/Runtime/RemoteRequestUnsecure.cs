using UnityEngine;

namespace BravelandOnline.Core
{
	/// <summary>A request that needs no session.</summary>
	public class RemoteRequestUnsecure : RemoteRequest
	{
		public RemoteRequestUnsecure(string[] hosts, string action, WWWForm form) : base(hosts, action, form)
		{
		}
	}
}
