// Stand-in for UnityEngine.SceneManagement: scenes are the host's build list; a load replaces the scene's objects
// (DontDestroyOnLoad ones stay) with those of the view Resources/Scenes/<name>.json at the end of the frame.
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly string m_Name;
		readonly int m_BuildIndex;

		internal Scene(string name, int buildIndex)
		{
			m_Name = name;
			m_BuildIndex = buildIndex;
		}

		public string name { get { return m_Name; } }

		public int buildIndex { get { return m_BuildIndex; } }

		public bool IsValid() { return m_Name != null; }
	}

	public static class SceneManager
	{
		static string s_Active;

		internal static void Reset() { s_Active = null; }

		internal static void SetActive(string name) { s_Active = name; }

		static Scene Make(string name)
		{
			return new Scene(name, EngineLoop.Settings.Scenes.IndexOf(name));
		}

		public static Scene GetActiveScene() { return s_Active == null ? new Scene() : Make(s_Active); }

		public static void LoadScene(string sceneName)
		{
			if (!EngineLoop.Settings.Scenes.Contains(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			EngineLoop.RequestScene(sceneName);
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			var scenes = EngineLoop.Settings.Scenes;
			if (sceneBuildIndex < 0 || sceneBuildIndex >= scenes.Count)
			{
				Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
				return;
			}
			EngineLoop.RequestScene(scenes[sceneBuildIndex]);
		}
	}
}
