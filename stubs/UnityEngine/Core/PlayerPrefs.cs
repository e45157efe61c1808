// Stand-in for UnityEngine.PlayerPrefs: kept in PlayerPrefs.json in the settings' data folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> s_Values = new Dictionary<string, JsonElement>();

		/// <summary>
		/// Unity keeps preferences in each platform's own store instead; here a change reaches the
		/// file only when Save rewrites the whole dictionary.
		/// </summary>
		static string FilePath { get { return Path.Combine(EngineLoop.Settings.DataPath, "PlayerPrefs.json"); } }

		internal static void Load()
		{
			s_Values = File.Exists(FilePath)
				? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
				: new Dictionary<string, JsonElement>();
		}

		static void Set<T>(string key, T value) { s_Values[key] = JsonSerializer.SerializeToElement(value); }

		public static void SetInt(string key, int value) { Set(key, value); }

		public static void SetFloat(string key, float value) { Set(key, value); }

		public static void SetString(string key, string value) { Set(key, value); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			JsonElement v;
			return s_Values.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			JsonElement v;
			return s_Values.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			JsonElement v;
			return s_Values.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
		}

		public static bool HasKey(string key) { return s_Values.ContainsKey(key); }

		public static void DeleteKey(string key) { s_Values.Remove(key); }

		public static void Save()
		{
			Directory.CreateDirectory(EngineLoop.Settings.DataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Values));
		}
	}
}
