/*
 * Wraps a Java HashMap through Unity's Android bridge as an opaque object handle that callers fill
 * with string pairs and must release with Free.
 */
using UnityEngine;

namespace RalteNex
{
	public static class NativeDictionary
	{
		public static object Create (int capacity)
		{
			return new AndroidJavaObject ("java.util.HashMap", capacity);
		}

		public static void Free (object handle)
		{
			( (AndroidJavaObject)handle ).Dispose ();
		}

		public static void AddString (object handle, string key, string value)
		{
			( (AndroidJavaObject)handle ).Call<string> ("put", key, value);
		}
	}
}
