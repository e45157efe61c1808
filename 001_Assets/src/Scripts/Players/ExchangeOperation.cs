/*
 * Base for timestamped exchange operations that serialize to JSON and are matched against a server
 * answer. Timestamps are Unix milliseconds in UTC, and a missing "ts" parses as 0. The id is set
 * only when read from JSON and is written out only when non-zero. FindConfirmation returns the
 * entry in the answer's exchangeOperations array with the same id and the timestamp as a string,
 * or null.
 */
using System;
using LitJson;

namespace BravelandOnline.Core
{
	public abstract class ExchangeOperation
	{
		public long timestamp { get; private set; }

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

		public static long GetTimestamp()
		{
			return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		public virtual JObject ToJson()
		{
			var json = new JObject { { "type", type }, { "ts", timestamp } };
			if (id != 0)
			{
				json.Add("id", id);
			}
			return json;
		}

		public abstract void Apply();

		public JObject FindConfirmation(JObject answer)
		{
			var confirmed = answer == null ? null : answer.Array("exchangeOperations");
			if (confirmed == null)
			{
				return null;
			}
			foreach (var op in confirmed)
			{
				var o = op as JObject;
				if (o != null && o.Int("id") == id && o.String("ts") == timestamp.ToString())
				{
					return o;
				}
			}
			return null;
		}
	}
}
