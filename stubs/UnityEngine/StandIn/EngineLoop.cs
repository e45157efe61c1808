// Stand-in for the Unity player loop: object lifetimes, Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy,
// coroutines, delayed destruction and scene loading, one simulated frame per call to Frame(). Driven by the host and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
	public sealed class EngineSettings
	{
		public string DataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "braveland-data");
		public List<string> ResourcesPaths = new List<string>();
		public List<string> Scenes = new List<string>();
		public int ScreenWidth = 1280;
		public int ScreenHeight = 800;
		public SystemLanguage Language = SystemLanguage.English;
		public string Version = "1.0.0";
		public string AppId = "com.braveland.game";
		/// <summary>Real milliseconds that a pending web request may hold simulated time still.</summary>
		public int NetworkGraceMilliseconds = 3000;
		/// <summary>The account the sign-in stand-ins (Facebook, VK) sign in, none when null, and its friends.</summary>
		public SocialAccount SocialUser;
		public List<SocialAccount> SocialFriends = new List<SocialAccount>();
	}

	/// <summary>An account of the social networks' stand-ins; HasApp: the friend plays the game.</summary>
	public sealed class SocialAccount
	{
		public string Id, Name, Photo;
		public bool Female, HasApp;
	}

	public static class EngineLoop
	{
		static readonly List<GameObject> s_Roots = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<string> s_Errors = new List<string>();
		static readonly List<Action> s_Posted = new List<Action>();
		static string s_PendingScene;
		static bool s_Started;

		public static EngineSettings Settings { get; private set; } = new EngineSettings();

		public static IReadOnlyList<string> Errors { get { return s_Errors; } }

		public static bool QuitRequested { get; internal set; }

		/// <summary>Raised at the end of a frame in which a scene load was asked for, before the old scene's objects go.</summary>
		public static event Action<string> SceneChanging;

		/// <summary>Clears every object, time and input, and starts a new session with these settings.</summary>
		public static void Start(EngineSettings settings)
		{
			Shutdown();
			Settings = settings;
			System.IO.Directory.CreateDirectory(settings.DataPath);
			Time.Reset();
			Application.targetFrameRate = -1;
			Input.Reset();
			Resources.ClearCache();
			PlayerPrefs.Load();
			s_Errors.Clear();
			QuitRequested = false;
			Application.isPlaying = true;
			s_Started = true;
		}

		/// <summary>Destroys everything that lives, as when the player quits.</summary>
		public static void Shutdown()
		{
			if (!s_Started) return;
			PlayerPrefs.Save();
			s_PendingScene = null;
			s_Posted.Clear();
			// Scene objects are destroyed here before RaiseQuitting is first called, whereas Unity
			// raises quitting before it destroys any object.
			DestroySceneObjects(); // the scene goes first, then the objects kept across scenes
			for (int pass = 0; pass < 5 && (pass == 0 || s_Roots.Count > 0); pass++)
			{
				Application.RaiseQuitting();
				foreach (var root in s_Roots.ToArray())
					if (root) DestroyNow(root);
			}
			Application.ClearLogHandlers();
			s_Roots.Clear();
			s_Behaviours.Clear();
			s_StartQueue.Clear();
			s_DestroyQueue.Clear();
			Coroutines.Clear();
			AndroidPlugins.Reset();
			SceneManager.Reset();
			Application.isPlaying = false;
			s_Started = false;
		}

		/// <summary>Loads a build scene by name, as the player does at start.</summary>
		public static void LoadFirstScene(string name)
		{
			SceneManager.LoadScene(name);
			LoadPendingScene();
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++) Frame();
		}

		/// <summary>
		/// Unlike Unity's player loop, a frame here sends no FixedUpdate or OnGUI and renders
		/// nothing. Behaviours get only Start, Update and LateUpdate, with coroutines, delayed
		/// destruction and scene loading between them.
		/// </summary>
		public static void Frame()
		{
			WebRequests.WaitPending(Settings.NetworkGraceMilliseconds);
			Time.Advance();
			Input.BeginFrame();
			var posted = s_Posted.ToArray();
			s_Posted.Clear();
			foreach (var action in posted) action();
			RunStarts();
			foreach (var b in s_Behaviours.ToArray())
				if (b.m_Started && !b.m_Destroyed && b.isActiveAndEnabled)
					Messages.Invoke(b, "Update");
			Coroutines.Tick(false);
			RunStarts();
			foreach (var b in s_Behaviours.ToArray())
				if (b.m_Started && !b.m_Destroyed && b.isActiveAndEnabled)
					Messages.Invoke(b, "LateUpdate");
			Coroutines.Tick(true);
			ProcessDestroyQueue();
			LoadPendingScene();
			Input.EndFrame();
		}

		static void RunStarts()
		{
			while (s_StartQueue.Count > 0)
			{
				var queue = s_StartQueue.ToArray();
				s_StartQueue.Clear();
				var waiting = new List<MonoBehaviour>();
				foreach (var b in queue)
				{
					if (b.m_Destroyed || b.m_Started) continue;
					if (!b.isActiveAndEnabled) { waiting.Add(b); continue; }
					b.m_Started = true;
					var r = Messages.Invoke(b, "Start") as System.Collections.IEnumerator;
					if (r != null && !b.m_Destroyed) b.StartCoroutine(r);
				}
				bool queuedMore = s_StartQueue.Count > 0;
				s_StartQueue.AddRange(waiting);
				if (!queuedMore) break;
			}
		}

		internal static void RegisterRoot(GameObject go)
		{
			if (!s_Roots.Contains(go)) s_Roots.Add(go);
		}

		internal static void UnregisterRoot(GameObject go) { s_Roots.Remove(go); }

		internal static IEnumerable<GameObject> AllRoots() { return s_Roots.ToArray().Where(r => r); }

		internal static IEnumerable<GameObject> AllSceneObjects()
		{
			foreach (var root in AllRoots())
				foreach (var go in root.transform.Walk(true))
					yield return go;
		}

		/// <summary>The live root objects, in creation order (the host's screen dump walks them).</summary>
		public static GameObject[] Roots { get { return AllRoots().ToArray(); } }

		internal static Component CreateComponent(GameObject go, Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && go.GetComponent(t) == null)
						go.AddComponentSilently(t);
			if (type == typeof(Transform))
				return go.transform;
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			TrackBehaviour(c);
			return c;
		}

		internal static void TrackBehaviour(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb != null && !c.gameObject.m_IsAsset)
				s_Behaviours.Add(mb);
		}

		internal static void AwakeComponent(Component c)
		{
			var b = c as MonoBehaviour;
			if (b == null || b.m_Destroyed) return;
			if (!b.m_Awoken)
			{
				b.m_Awoken = true;
				Messages.Invoke(b, "Awake");
			}
			if (!b.m_Destroyed && b.m_Enabled && !b.m_OnEnableCalled && b.gameObject.activeInHierarchy)
			{
				b.m_OnEnableCalled = true;
				Messages.Invoke(b, "OnEnable");
			}
			if (!b.m_Started && !s_StartQueue.Contains(b))
				s_StartQueue.Add(b);
		}

		/// <summary>Awakes every component of a new active hierarchy (after Instantiate or a scene load).</summary>
		internal static void AwakeHierarchy(GameObject root)
		{
			if (!root.activeInHierarchy) return;
			foreach (var go in root.transform.Walk(false).ToArray())
				foreach (var c in go.m_Components.ToArray())
					if (go.activeInHierarchy) AwakeComponent(c);
		}

		internal static void ActivationChanged(GameObject go, bool active)
		{
			if (active)
			{
				AwakeHierarchy(go);
				return;
			}
			foreach (var child in go.transform.Walk(true).ToArray())
				foreach (var c in child.m_Components.ToArray())
				{
					var b = c as MonoBehaviour;
					if (b == null) continue;
					Coroutines.StopAll(b);
					if (b.m_OnEnableCalled)
					{
						b.m_OnEnableCalled = false;
						Messages.Invoke(b, "OnDisable");
					}
				}
		}

		internal static void EnabledChanged(Behaviour behaviour)
		{
			var b = behaviour as MonoBehaviour;
			if (b == null || b.gameObject == null || !b.gameObject.activeInHierarchy || b.m_Destroyed) return;
			if (b.m_Enabled)
				AwakeComponent(b);
			else if (b.m_OnEnableCalled)
			{
				b.m_OnEnableCalled = false;
				Messages.Invoke(b, "OnDisable");
			}
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void ProcessDestroyQueue()
		{
			for (int i = 0; i < s_DestroyQueue.Count; i++)
			{
				var item = s_DestroyQueue[i];
				if (item.Value > Time.time) continue;
				s_DestroyQueue.RemoveAt(i--);
				if (item.Key) DestroyNow(item.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			var go = obj as GameObject;
			if (go != null)
			{
				var all = go.transform.Walk(true).ToArray();
				bool wasActive = go.activeInHierarchy;
				if (wasActive) ActivationChanged(go, false);
				foreach (var child in all)
					foreach (var c in child.m_Components.ToArray())
						DestroyComponentState(c);
				if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
				go.transform.m_Parent = null;
				foreach (var child in all)
				{
					s_Roots.Remove(child);
					child.OnDestroyInternal();
				}
				return;
			}
			var comp = obj as Component;
			if (comp != null)
			{
				if (comp is Transform)
				{
					Debug.LogError("Can't destroy Transform component of '" + comp.name + "'.");
					return;
				}
				var b = comp as MonoBehaviour;
				if (b != null)
				{
					Coroutines.StopAll(b);
					if (b.m_OnEnableCalled)
					{
						b.m_OnEnableCalled = false;
						Messages.Invoke(b, "OnDisable");
					}
				}
				DestroyComponentState(comp);
				comp.gameObject.m_Components.Remove(comp);
				return;
			}
			obj.OnDestroyInternal();
		}

		static void DestroyComponentState(Component c)
		{
			if (c.m_Destroyed) return;
			var b = c as MonoBehaviour;
			if (b != null)
			{
				Coroutines.StopAll(b);
				s_Behaviours.Remove(b);
				s_StartQueue.Remove(b);
				if (b.m_Awoken)
					Messages.Invoke(b, "OnDestroy");
			}
			c.OnDestroyInternal();
		}

		internal static void RequestScene(string name) { s_PendingScene = name; }

		static void DestroySceneObjects()
		{
			foreach (var root in s_Roots.ToArray())
				if (root && !root.m_DontDestroyOnLoad) DestroyNow(root);
		}

		static void LoadPendingScene()
		{
			if (s_PendingScene == null) return;
			var name = s_PendingScene;
			s_PendingScene = null;
			if (SceneChanging != null) SceneChanging(name);
			DestroySceneObjects();
			SceneManager.SetActive(name);
			var view = Resources.FindFile("Scenes/" + name, ".json");
			if (view == null)
			{
				Debug.LogError("Scene '" + name + "' has no view (Resources/Scenes/" + name + ".json).");
				return;
			}
			foreach (var root in ViewLoader.LoadScene(System.IO.File.ReadAllText(view)))
				AwakeHierarchy(root);
		}

		/// <summary>Runs an action at the start of the next frame, as a plug-in's UnitySendMessage arrives.</summary>
		public static void Post(Action action) { s_Posted.Add(action); }

		internal static void LogError(string message)
		{
			s_Errors.Add(message);
		}
	}
}
