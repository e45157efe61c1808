// Stand-in for UnityEngine.Input: touches and keys are fed by the host's typed commands and by tests (Input.Feed*),
// and read by the game through touchCount/GetTouch as on a phone.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4,
	}

	/// <summary>
	/// Only fingerId, position and phase here; Unity's Touch also carries deltaPosition, tapCount
	/// and more.
	/// </summary>
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>
	/// Only the keys the game reads, with Unity's values.
	/// </summary>
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		B = 98,
		N = 110,
		RightShift = 303,
		LeftShift = 304,
	}

	public static class Input
	{
		static readonly List<Touch> s_Touches = new List<Touch>();
		static readonly List<Touch> s_Pending = new List<Touch>();
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		static readonly List<KeyValuePair<KeyCode, bool>> s_PendingKeys = new List<KeyValuePair<KeyCode, bool>>();
		static string s_PendingString = string.Empty;

		public static int touchCount { get { return s_Touches.Count; } }

		public static Touch GetTouch(int index) { return s_Touches[index]; }

		public static string inputString { get; private set; } = string.Empty;

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }

		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }

		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }

		/// <summary>Queues a touch state for the next frame (host and tests).</summary>
		public static void FeedTouch(int fingerId, Vector2 position, TouchPhase phase)
		{
			s_Pending.RemoveAll(t => t.fingerId == fingerId);
			s_Pending.Add(new Touch { fingerId = fingerId, position = position, phase = phase });
		}

		/// <summary>Queues a key press (down, then up on the following frame) for the next frame.</summary>
		public static void FeedKey(KeyCode key, bool down)
		{
			s_PendingKeys.Add(new KeyValuePair<KeyCode, bool>(key, down));
		}

		/// <summary>Queues typed characters for the next frame's inputString ('\b' is backspace, '\n' return).</summary>
		public static void FeedString(string text) { s_PendingString += text; }

		internal static void Reset()
		{
			s_Touches.Clear();
			s_Pending.Clear();
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
			s_PendingKeys.Clear();
			s_PendingString = string.Empty;
			inputString = string.Empty;
		}

		internal static void BeginFrame()
		{
			foreach (var t in s_Pending)
			{
				s_Touches.RemoveAll(x => x.fingerId == t.fingerId);
				s_Touches.Add(t);
			}
			s_Pending.Clear();
			foreach (var k in s_PendingKeys)
			{
				if (k.Value) { s_Down.Add(k.Key); s_Held.Add(k.Key); }
				else { s_Up.Add(k.Key); s_Held.Remove(k.Key); }
			}
			s_PendingKeys.Clear();
			inputString = s_PendingString;
			s_PendingString = string.Empty;
		}

		internal static void EndFrame()
		{
			for (int i = s_Touches.Count - 1; i >= 0; i--)
			{
				var t = s_Touches[i];
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) s_Touches.RemoveAt(i);
				else if (t.phase == TouchPhase.Began || t.phase == TouchPhase.Moved)
				{
					t.phase = TouchPhase.Stationary;
					s_Touches[i] = t;
				}
			}
			s_Down.Clear();
			s_Up.Clear();
			inputString = string.Empty;
		}
	}
}
