/*
 * Plain request that adds no session field and no completion hook.
 */
using UnityEngine;

namespace BravelandOnline.Core
{
	public class RemoteRequestUnsecure : RemoteRequest
	{
		public RemoteRequestUnsecure(string[] hosts, string action, WWWForm form) : base(hosts, action, form)
		{
		}
	}
}
