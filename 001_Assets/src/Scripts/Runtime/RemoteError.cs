using LitJson;

namespace BravelandOnline.Core
{
	/// <summary>
	/// Why a request to the game server failed: a code (see the Remote.Error* constants) and what the server added.
	/// </summary>
	public class RemoteError
	{
		public string code { get; private set; }

		public JObject extra { get; private set; }

		public RemoteError(string code, JObject extra = null)
		{
			this.code = code;
			this.extra = extra ?? new JObject();
		}

		/// <summary>
		/// True when the server could not be reached or could not answer, so the game may go on offline.
		/// </summary>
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
