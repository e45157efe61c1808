// Stand-in for UnityEngine.Resources: reads the Resources folders that the settings name.
// Views (prefabs) and configurations are JSON (see StandIn/ViewLoader), text assets are text files,
// and art that the repository does not hold (textures, sprites, audio, fonts) loads as a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".fnt", ".html", ".yaml" };

		internal static void ClearCache() { s_Cache.Clear(); }

		/// <summary>The file for a resource path (any extension, or the one preferred), searching every Resources folder.</summary>
		internal static string FindFile(string path, string preferredExtension = null)
		{
			path = path.Replace('\\', '/');
			foreach (var root in EngineLoop.Settings.ResourcesPaths)
			{
				var full = Path.Combine(root, path);
				var dir = Path.GetDirectoryName(full);
				if (!Directory.Exists(dir)) continue;
				var name = Path.GetFileName(full);
				if (preferredExtension != null && File.Exists(full + preferredExtension)) return full + preferredExtension;
				foreach (var f in Directory.GetFiles(dir, name + ".*"))
					if (Path.GetFileNameWithoutExtension(f) == name) return f;
			}
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			var key = path + "|" + systemTypeInstance.FullName;
			Object cached;
			if (s_Cache.TryGetValue(key, out cached) && cached) return cached;
			var asset = LoadUncached(path, systemTypeInstance);
			if (asset != null) s_Cache[key] = asset;
			return asset;
		}

		static Object LoadUncached(string path, Type type)
		{
			var file = FindFile(path, typeof(TextAsset).IsAssignableFrom(type) ? null : ".json");
			if (typeof(Component).IsAssignableFrom(type))
			{
				var go = Load(path, typeof(GameObject)) as GameObject;
				return go == null ? null : go.GetComponent(type);
			}
			// Art types get a placeholder even when no file matches the path, while Unity returns
			// null for a path with no asset.
			if (IsArt(type))
				return Placeholder(type, path, file);
			// The path is used as a shader name for Shader.Find, while Unity would load the shader
			// asset stored at that path.
			if (type == typeof(Shader))
				return Shader.Find(path);
			// Any Material path, with or without a file, gives a new material on one fixed shader;
			// Unity loads the stored material or returns null.
			if (type == typeof(Material))
				return new Material(Shader.Find("RalteNex/Sprite")) { name = Path.GetFileName(path) };
			if (file == null)
				return null;
			var ext = Path.GetExtension(file).ToLowerInvariant();
			if (type == typeof(TextAsset) || (type == typeof(Object) && ext != ".json" && TextExtensions.Contains(ext)))
				return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			if (type == typeof(Object) && ext != ".json")
			{
				foreach (var art in new[] { typeof(Texture2D), typeof(AudioClip), typeof(Font) })
					if (ArtExtensions(art).Contains(ext)) return Placeholder(art, path, file);
				return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			}
			if (ext != ".json")
				return null;
			var json = File.ReadAllText(file);
			if (type == typeof(GameObject) || (type == typeof(Object) && ViewLoader.IsGameObjectView(json)))
				return ViewLoader.LoadPrefab(json, Path.GetFileName(path), file);
			var typeName = ViewLoader.TypeNameOf(json);
			var actual = typeName != null ? TypeResolver.Find(typeName) : type;
			if (actual == null || !typeof(ScriptableObject).IsAssignableFrom(actual) || !type.IsAssignableFrom(actual))
			{
				if (type == typeof(Object)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
				return null;
			}
			var so = (ScriptableObject)Activator.CreateInstance(actual, true);
			so.name = Path.GetFileName(path);
			ViewLoader.LoadInto(so, json, file);
			Messages.Invoke(so, "Awake");
			Messages.Invoke(so, "OnEnable");
			return so;
		}

		static bool IsArt(Type t)
		{
			return typeof(Texture).IsAssignableFrom(t) || t == typeof(Sprite) || t == typeof(AudioClip) || t == typeof(Font);
		}

		static string[] ArtExtensions(Type t)
		{
			if (t == typeof(AudioClip)) return new[] { ".wav", ".ogg", ".mp3", ".aif" };
			if (t == typeof(Font)) return new[] { ".ttf", ".otf" };
			return new[] { ".png", ".jpg", ".jpeg", ".tga", ".psd" };
		}

		static Object Placeholder(Type type, string path, string file)
		{
			var name = Path.GetFileName(path);
			if (type == typeof(AudioClip))
				return AudioClip.Create(name, 44100, 1, 44100, false);
			if (type == typeof(Font))
				return new Font(name);
			// Only a PNG keeps its real size: its width and height are read as the big-endian
			// fields at bytes 16 to 23 of its IHDR chunk. Other images, files shorter than 24
			// bytes and missing files get 64 by 64, and no pixels are loaded.
			var size = file != null && Path.GetExtension(file).ToLowerInvariant() == ".png" ? PngSize(file) : new PixelSize(64, 64);
			var tex = new Texture2D(size.w, size.h) { name = name };
			if (type == typeof(Sprite))
				return Sprite.Create(tex, new Rect(0, 0, size.w, size.h), new Vector2(0.5f, 0.5f));
			return tex;
		}

		struct PixelSize
		{
			public int w, h;
			public PixelSize(int w, int h) { this.w = w; this.h = h; }
		}

		static PixelSize PngSize(string file)
		{
			var b = File.ReadAllBytes(file);
			if (b.Length < 24) return new PixelSize(64, 64);
			return new PixelSize((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
		}

		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

		/// <summary>Every asset of the type in a Resources folder and the folders under it, by name.</summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var names = new SortedSet<string>(StringComparer.Ordinal);
			foreach (var root in EngineLoop.Settings.ResourcesPaths)
			{
				var dir = Path.Combine(root, path);
				if (!Directory.Exists(dir)) continue;
				foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
					names.Add(Path.Combine(path, Path.GetRelativePath(dir, Path.ChangeExtension(f, null))).Replace('\\', '/'));
			}
			var result = new List<Object>();
			foreach (var name in names)
			{
				var asset = Load(name, systemTypeInstance);
				if (asset != null) result.Add(asset);
			}
			return result.ToArray();
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			// Unlike Unity, which loads in the background, the request only holds a Load call to
			// run later, with the next frame as its finish frame.
			return new ResourceRequest { m_DoneFrame = Time.frameCount + 1, m_Loader = () => Load(path, type) };
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			if (ReferenceEquals(assetToUnload, null)) return;
			foreach (var key in s_Cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
				s_Cache.Remove(key);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is unloaded and the cache is kept, while Unity frees assets that nothing
			// references.
			return new AsyncOperation { m_DoneFrame = Time.frameCount + 1 };
		}
	}
}
