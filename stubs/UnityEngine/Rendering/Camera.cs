// Stand-in for UnityEngine.Camera: orthographic projection between screen and world computed for real; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4,
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.SolidColor;

		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (var c in allCameras)
				{
					if (c.CompareTag("MainCamera")) return c;
					if (first == null) first = c;
				}
				// With no camera tagged MainCamera, this stub returns the enabled camera with the
				// lowest depth, whereas Unity returns null.
				return first;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				var list = new List<Camera>();
				foreach (Camera c in Object.FindObjectsOfType(typeof(Camera)))
					if (c.enabled) list.Add(c);
				list.Sort((a, b) => a.depth.CompareTo(b.depth));
				return list.ToArray();
			}
		}

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

		/// <summary>
		/// This conversion is always orthographic and ignores the camera's rotation, unlike Unity.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			var p = transform.position;
			var u = UnitsPerPixel;
			return new Vector3(p.x + (position.x - Screen.width * 0.5f) * u, p.y + (position.y - Screen.height * 0.5f) * u, p.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var p = transform.position;
			var u = UnitsPerPixel;
			return new Vector3((position.x - p.x) / u + Screen.width * 0.5f, (position.y - p.y) / u + Screen.height * 0.5f, position.z - p.z);
		}
	}
}
