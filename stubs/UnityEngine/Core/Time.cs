// Stand-in for UnityEngine.Time: simulated time; each frame lasts 1/targetFrameRate seconds (30 fps if unset), scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }

		public static float deltaTime { get; private set; }

		public static float unscaledTime { get; private set; }

		public static float unscaledDeltaTime { get; private set; }

		/// <summary>
		/// In this stub the value equals unscaledTime and only moves once per frame, unlike Unity,
		/// where it is wall-clock time that also moves within a frame.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }

		public static float timeScale { get; set; } = 1f;

		public static int frameCount { get; private set; }

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
			timeScale = 1f;
			frameCount = 0;
		}

		internal static void Advance()
		{
			int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
			unscaledDeltaTime = 1f / fps;
			unscaledTime += unscaledDeltaTime;
			deltaTime = unscaledDeltaTime * timeScale;
			time += deltaTime;
			frameCount++;
		}
	}
}
