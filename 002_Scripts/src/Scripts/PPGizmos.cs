/*
 * Draws outlines with Gizmos lines and rays; the box, rect, circle and cross lie in the XY plane
 * at center.z, while polygons and arrows take full 3D points.
 */
using UnityEngine;

public static class PPGizmos
{
	public static void DrawBox(Vector3 center, float width, float height)
	{
		Vector3 p1 = new Vector3(center.x - width * 0.5f, center.y - height * 0.5f, center.z);
		Vector3 p2 = new Vector3(center.x + width * 0.5f, center.y - height * 0.5f, center.z);
		Vector3 p3 = new Vector3(center.x + width * 0.5f, center.y + height * 0.5f, center.z);
		Vector3 p4 = new Vector3(center.x - width * 0.5f, center.y + height * 0.5f, center.z);
		Gizmos.DrawLine(p1, p2);
		Gizmos.DrawLine(p2, p3);
		Gizmos.DrawLine(p3, p4);
		Gizmos.DrawLine(p4, p1);
	}

	public static void DrawRect(Rect rect, Vector3 center, Vector2 scale)
	{
		// Rect corners are scaled per axis, then offset by center: rect (-1,-1,2,2) with scale
		// (2,1) spans x -2..2 and y -1..1.
		var p1 = new Vector3(center.x + rect.xMin * scale.x, center.y + rect.yMin * scale.y, center.z);
		var p2 = new Vector3(center.x + rect.xMax * scale.x, center.y + rect.yMin * scale.y, center.z);
		var p3 = new Vector3(center.x + rect.xMax * scale.x, center.y + rect.yMax * scale.y, center.z);
		var p4 = new Vector3(center.x + rect.xMin * scale.x, center.y + rect.yMax * scale.y, center.z);
		Gizmos.DrawLine(p1, p2);
		Gizmos.DrawLine(p2, p3);
		Gizmos.DrawLine(p3, p4);
		Gizmos.DrawLine(p4, p1);
	}

	public static void DrawCircle(float radius, Vector3 center, Vector2 scale, int segments = 32)
	{
		// Starts at angle 0 and steps to 2π(i+1)/segments, so the last segment closes at the
		// start. Unequal scale gives an ellipse, and zero or fewer segments draw nothing.
		var v1 = new Vector3(center.x + radius * scale.x, center.y, center.z);
		for (int i = 0; i < segments; ++i)
		{
			var r = 2 * Mathf.PI * (i + 1) / segments;
			var c = Mathf.Cos(r);
			var s = Mathf.Sin(r);
			var v2 = new Vector3(center.x + radius * scale.x * c, center.y + radius * scale.y * s, center.z);
			Gizmos.DrawLine(v1, v2);
			v1 = v2;
		}
	}

	public static void DrawCross(Vector3 center, float width, float height)
	{
		Vector3 p1 = new Vector3(center.x + width * 0.5f, center.y, center.z);
		Vector3 p2 = new Vector3(center.x - width * 0.5f, center.y, center.z);
		Vector3 p3 = new Vector3(center.x, center.y + height * 0.5f, center.z);
		Vector3 p4 = new Vector3(center.x, center.y - height * 0.5f, center.z);
		Gizmos.DrawLine(p1, p2);
		Gizmos.DrawLine(p3, p4);
	}

	public static void DrawPolygon(params Vector3[] points)
	{
		for (int i = 0; i < points.Length; ++i)
		{
			// The modulo joins the last point to the first; a single point draws a zero-length
			// line.
			Gizmos.DrawLine(points[i], points[(i + 1) % points.Length]);
		}
	}

	public static void DrawArrow(Vector3 from, Vector3 to, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20f)
	{
		var direction = to - from;
		Gizmos.DrawRay(from, direction);
		// The shaft is already drawn; a zero direction returns before LookRotation, which needs a
		// non-zero vector.
		if (Mathf.Approximately(direction.sqrMagnitude, 0f))
		{
			return;
		}
		// Turns forward by 180 plus or minus the head angle about the rotated local y, so both
		// head rays point back from the tip, one on each side.
		Vector3 right = Quaternion.LookRotation(direction, Vector3.forward) * Quaternion.Euler(0f, 180f + arrowHeadAngle, 0f) * Vector3.forward;
		Vector3 left = Quaternion.LookRotation(direction, Vector3.forward) * Quaternion.Euler(0f, 180f - arrowHeadAngle, 0f) * Vector3.forward;
		Gizmos.DrawRay(to, right * arrowHeadLength);
		Gizmos.DrawRay(to, left * arrowHeadLength);
	}
}
