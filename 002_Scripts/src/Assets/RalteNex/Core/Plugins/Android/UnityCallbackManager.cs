/*
 * Keeps callbacks passed to native code in a static map keyed by id. StoreCallback registers one,
 * ExtractCallback removes it and returns it, and plugin fetches the Java singleton on first
 * access.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalteNex
{
	public static class UnityPluginManager
	{
		private static readonly Dictionary<string, object> callbacks = new Dictionary<string, object>();

		private static AndroidJavaObject _plugin;

		public static AndroidJavaObject plugin
		{
			get {
				if (_plugin == null) {
					using (var pluginClass = new AndroidJavaClass ("com.belsafen.tech.core.UnityCallbackManager")) {
						_plugin = pluginClass.CallStatic<AndroidJavaObject> ("getInstance");
					}
				}
				return _plugin;
			}
		}

		public static void StoreCallback<T>(string id, T callback)
		{
			if (id == null || callback == null) {
				return;
			}
			// Storing under an existing id replaces the earlier callback.
			callbacks [id] = callback;
		}

		public static T ExtractCallback<T>(string id)
		{
			if (id == null) {
				return default(T);
			}
			object result;
			if (!callbacks.TryGetValue (id, out result)) {
				return default(T);
			}
			// The entry is removed before the cast, so each stored callback can be extracted only
			// once.
			callbacks.Remove (id);
			if (result == null) {
				return default(T);
			}
			return (T)result;
		}

		public static class Android
		{
			public static AndroidJavaObject RecoverData (string id)
			{
				return plugin.Call<AndroidJavaObject> ("recoverData", id);
			}
		}
	}
}
