// Stand-in for UnityEngine.Gizmos (editor scene-view drawing): keeps color and matrix; the Draw calls draw nothing.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color = Color.white;

		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to) { }

		public static void DrawRay(Vector3 from, Vector3 direction) { }

		public static void DrawCube(Vector3 center, Vector3 size) { }
	}
}
