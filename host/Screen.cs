/*
 * Turns the loaded objects into readable text and finds objects for scripted taps. Dump lists each
 * root that shows anything, then walks the active objects depth first with two spaces per level,
 * adding button state, texts, input content and clip state. Find matches a name or slash path
 * against active objects and falls back to a TextMesh with exactly that text. TapPoint turns an
 * object into the screen point a tap should use.
 */
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Braveland.Host
{
	/// <summary>The screen as text: the active objects, indented by their place, with the texts they show.</summary>
	public static class ScreenDump
	{
		public static string Dump()
		{
			var sb = new StringBuilder();
			// Writes a heading line such as "== Menu (frame 120, 3.5 s)".
			sb.AppendFormat("== {0} (frame {1}, {2:0.0} s)\n", SceneManager.GetActiveScene().name, Time.frameCount, Time.time);
			foreach (var root in EngineLoop.Roots)
				if (Shows(root.transform))
					Write(sb, root.transform, 0);
			return sb.ToString();
		}

		/// <summary>Whether anything under the object can be seen or tapped (singletons' helper objects can't).</summary>
		static bool Shows(Transform t)
		{
			// GetComponentsInChildren without an argument skips inactive objects, so only active
			// renderers, buttons and cameras count.
			return t.GetComponentsInChildren<Renderer>().Length > 0 || t.GetComponentsInChildren<PPButtonBase>().Length > 0
				|| t.GetComponentsInChildren<Camera>().Length > 0;
		}

		static void Write(StringBuilder sb, Transform t, int depth)
		{
			var go = t.gameObject;
			// An inactive object hides its whole subtree, so its children are not visited.
			if (!go.activeInHierarchy)
				return;
			sb.Append(' ', depth * 2).Append(go.name);
			var button = go.GetComponent<PPButtonBase>();
			if (button != null)
				sb.Append(button.IsEnabled ? " [button]" : " [button, disabled]");
			var text = go.GetComponent<TextMesh>();
			if (text != null && !string.IsNullOrEmpty(text.text))
				sb.Append(": \"").Append(text.text.Replace("\n", "\\n")).Append('"');
			var input = go.GetComponent<UnityEngine.UI.InputField>();
			if (input != null)
				sb.Append(": [").Append(input.text).Append(']');
			var label = go.GetComponent<PPTextLabel>();
			if (label != null && !string.IsNullOrEmpty(label.text))
				sb.Append(": \"").Append(label.text).Append('"');
			var swf = go.GetComponent<FTRuntime.SwfClip>();
			if (swf != null)
				sb.Append(" clip=").Append(swf.clip != null ? swf.clip.name : "-");
			var player = go.GetComponent<FTRuntime.SwfClipController>();
			if (player != null && player.isPlaying)
				sb.Append(" (playing)");
			sb.Append('\n');
			foreach (Transform child in t)
				Write(sb, child, depth + 1);
		}

		/// <summary>The first active object of that name (or path "A/B"); else the first that shows that text.</summary>
		public static GameObject Find(string name)
		{
			// "A/B" becomes ["A","B"], and a plain name becomes a one-part path.
			var parts = name.Split('/');
			foreach (var root in EngineLoop.Roots)
			{
				var found = Find(root.transform, parts);
				if (found != null)
					return found;
			}
			// The text fallback compares the whole argument, slashes included, and looks only at
			// TextMesh, not at PPTextLabel.
			foreach (var root in EngineLoop.Roots)
				foreach (var text in root.GetComponentsInChildren<TextMesh>())
					if (text.gameObject.activeInHierarchy && text.text == name)
						return text.gameObject;
			return null;
		}

		static GameObject Find(Transform t, string[] parts)
		{
			if (!t.gameObject.activeInHierarchy)
				return null;
			// Matching starts from the last part and climbs the parents. For "Menu/Play", an
			// object named Play matches only if its parent is named Menu, and the first part may
			// sit at any depth.
			if (t.gameObject.name == parts[parts.Length - 1])
			{
				var p = t;
				int i = parts.Length - 1;
				while (i > 0 && p.parent != null && p.parent.gameObject.name == parts[i - 1]) { p = p.parent; i--; }
				if (i == 0)
					return t.gameObject;
			}
			// The search is depth first in child order, so the first hit in that order wins.
			foreach (Transform child in t)
			{
				var found = Find(child, parts);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>Where on the screen a tap hits the object: the middle of a button's touch area, or its position.</summary>
		public static Vector2 TapPoint(GameObject go)
		{
			var world = go.transform.position;
			var button = go.GetComponent<PPButtonBase>();
			if (button != null)
			{
				var sc = go.transform.lossyScale;
				// The touch area is in local units, so its centre is scaled and offset with
				// rotation ignored. For example, position (3,1), scale 2 and centre (0.5,0) give
				// world (4,1).
				var c = button.TouchArea.center;
				world = new Vector3(world.x + c.x * sc.x, world.y + c.y * sc.y, world.z);
			}
			// Uses the camera PPGraphicsCore finds for the object, else Camera.main.
			var camera = PPGraphicsCore.FindCameraFor(go) ?? Camera.main;
			// WorldToScreenPoint gives a Vector3, and its z is dropped in the conversion to
			// Vector2.
			return camera.WorldToScreenPoint(world);
		}
	}
}
