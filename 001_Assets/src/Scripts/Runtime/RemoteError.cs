/*
 * Carries a failure code from a remote call plus its extra data, which is never null. CheckOffline
 * is true only for the five listed Remote codes: timeout, HTTP, invalid response, server and
 * maintenance.
 */
using LitJson;

namespace BravelandOnline.Core
{
	public class RemoteError
	{
		public string code { get; private set; }

		public JObject extra { get; private set; }

		public RemoteError(string code, JObject extra = null)
		{
			this.code = code;
			this.extra = extra ?? new JObject();
		}

		public bool CheckOffline()
		{
			return code == Remote.ErrorHttpTimeout || code == Remote.ErrorHttp || code == Remote.ErrorInvalidResponse
				|| code == Remote.ErrorServer || code == Remote.ErrorMaintenance;
		}

		public override string ToString()
		{
			return code;
		}
	}
}
