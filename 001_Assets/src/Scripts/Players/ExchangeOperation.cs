using System;
using LitJson;

namespace BravelandOnline.Core
{
	/// <summary>
	/// A trade the server reserves first (Remote.ReserveExchangeOperation), which the player then applies and keeps
	/// until a save confirms it. Subclasses add what is traded; "type" names them in JSON.
	/// </summary>
	public abstract class ExchangeOperation
	{
		public long timestamp { get; private set; }

		/// <summary>The server's id once it has reserved the operation, else 0.</summary>
		public int id { get; private set; }

		protected ExchangeOperation(long timestamp)
		{
			this.timestamp = timestamp;
		}

		protected ExchangeOperation(JObject json)
		{
			timestamp = long.Parse(json.String("ts") ?? "0");
			id = json.Int("id");
		}

		public abstract string type { get; }

		/// <summary>Milliseconds since 1970 (UTC): the operation's key on the device and the server.</summary>
		public static long GetTimestamp()
		{
			return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		public virtual JObject ToJson()
		{
			var json = new JObject { { "type", type }, { "ts", timestamp } };
			if (id != 0)
				json.Add("id", id);
			return json;
		}

		/// <summary>Gives the player what was traded for, and takes the price.</summary>
		public virtual void Apply()
		{
		}

		/// <summary>This operation as a save's answer confirms it (among its "exchangeOperations"), or null.</summary>
		public JObject FindConfirmation(JObject answer)
		{
			var confirmed = answer == null ? null : answer.Array("exchangeOperations");
			if (confirmed == null)
				return null;
			foreach (var op in confirmed)
			{
				var o = op as JObject;
				if (o != null && o.Int("id") == id && o.String("ts") == timestamp.ToString())
					return o;
			}
			return null;
		}
	}
}
