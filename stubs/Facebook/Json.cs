// Stand-in for Facebook.MiniJSON (the Facebook SDK's JSON helper): objects become Dictionary<string, object>, arrays
// List<object>, numbers long or double, as MiniJSON gives them; parsing is System.Text.Json's.
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				using (var doc = JsonDocument.Parse(json))
					return Read(doc.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var o = new Dictionary<string, object>();
					foreach (var p in e.EnumerateObject())
						o[p.Name] = Read(p.Value);
					return o;
				case JsonValueKind.Array:
					var a = new List<object>();
					foreach (var item in e.EnumerateArray())
						a.Add(Read(item));
					return a;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object value)
		{
			return JsonSerializer.Serialize(Plain(value));
		}

		static object Plain(object value)
		{
			var d = value as IDictionary;
			if (d != null)
			{
				var o = new Dictionary<string, object>();
				foreach (DictionaryEntry p in d)
					o[p.Key.ToString()] = Plain(p.Value);
				return o;
			}
			var list = value as IList;
			if (list != null && !(value is string))
			{
				var a = new List<object>();
				foreach (var item in list)
					a.Add(Plain(item));
				return a;
			}
			// Other values go to System.Text.Json as they are, so an enum becomes its number,
			// where MiniJSON writes its ToString() as a string.
			return value;
		}
	}
}
