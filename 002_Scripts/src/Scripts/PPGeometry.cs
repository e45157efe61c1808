/*
 * Ray-rectangle tests built on one ray-ray solver. Each side is passed as a start point plus an
 * edge vector, visited bottom, right, top, left. A hit counts when it lies ahead of the ray origin
 * and on the edge. One variant keeps the largest ray parameter and the other the smallest, and
 * both report the side that gave it.
 */
using UnityEngine;

public static class PPGeometry
{
	public static bool IntersectRays2D(Vector2 p1, Vector2 d1, Vector2 p2, Vector2 d2, out float t1, out float t2)
	{
		var d1x = d1.x;
		var d1y = d1.y;
		var d2x = d2.x;
		var d2y = d2.y;
		// Solves p1 + t1*d1 = p2 + t2*d2, where det is the 2D cross of d1 and d2, so parallel rays
		// return false. Example: p1 (0,0), d1 (1,0), p2 (2,-1), d2 (0,2) give det 2, t1 2, t2 0.5,
		// meeting at (2,0).
		var det = -d2x * d1y + d1x * d2y;
		if (Mathf.Abs(det) <= Mathf.Epsilon)
		{
			t1 = 0f;
			t2 = 0f;
			return false;
		}
		t1 = (d2x * (p1.y - p2.y) - d2y * (p1.x - p2.x)) / det;
		t2 = (-d1y * (p1.x - p2.x) + d1x * (p1.y - p2.y)) / det;
		return true;
	}
	
	public static bool IntersectRayRect2D(Vector2 p1, Vector2 d1, Rect rect, out float t)
	{
		PPRectSide side;
		return IntersectRayRect2D(p1, d1, rect, out t, out side);
	}

	public static bool IntersectRayRectNearest2D(Vector2 p1, Vector2 d1, Rect rect, out float t)
	{
		PPRectSide side;
		return IntersectRayRectNearest2D(p1, d1, rect, out t, out side);
	}

	/// <summary>
	/// Keeps the largest t1, the farthest side hit along the ray. At a corner tie the earlier side
	/// stays, because replacing needs a strictly larger t1. With no hit, t is 0, side is Right and
	/// the result is false.
	/// </summary>
	public static bool IntersectRayRect2D(Vector2 p1, Vector2 d1, Rect rect, out float t, out PPRectSide side)
	{
		bool intersect = false;
		t = 0f;
		side = PPRectSide.Right;
		float t1;
		float t2;
		if (IntersectRays2D(p1, d1, new Vector2(rect.xMin, rect.yMin), new Vector2(rect.width, 0f), out t1, out t2))
		{
			// t2 in [0,1] keeps the crossing on the edge, and t1 >= 0 keeps it ahead of p1.
			if (t1 >= 0f && t2 >= 0f && t2 <= 1f)
			{
				if (!intersect || t1 > t)
				{
					t = t1;
					side = PPRectSide.Bottom;
					intersect = true;
				}
			}
		}
		if (IntersectRays2D(p1, d1, new Vector2(rect.xMax, rect.yMin), new Vector2(0f, rect.height), out t1, out t2))
		{
			if (t1 >= 0f && t2 >= 0f && t2 <= 1f)
			{
				if (!intersect || t1 > t)
				{
					t = t1;
					side = PPRectSide.Right;
					intersect = true;
				}
			}
		}
		if (IntersectRays2D(p1, d1, new Vector2(rect.xMax, rect.yMax), new Vector2(-rect.width, 0f), out t1, out t2))
		{
			if (t1 >= 0f && t2 >= 0f && t2 <= 1f)
			{
				if (!intersect || t1 > t)
				{
					t = t1;
					side = PPRectSide.Top;
					intersect = true;
				}
			}
		}
		if (IntersectRays2D(p1, d1, new Vector2(rect.xMin, rect.yMax), new Vector2(0f, -rect.height), out t1, out t2))
		{
			if (t1 >= 0f && t2 >= 0f && t2 <= 1f)
			{
				if (!intersect || t1 > t)
				{
					t = t1;
					side = PPRectSide.Left;
					intersect = true;
				}
			}
		}
		return intersect;
	}

	/// <summary>
	/// Runs the same scan but keeps the smallest t1, the first side the ray reaches.
	/// </summary>
	public static bool IntersectRayRectNearest2D(Vector2 p1, Vector2 d1, Rect rect, out float t, out PPRectSide side)
	{
		bool intersect = false;
		t = 0f;
		side = PPRectSide.Right;
		float t1;
		float t2;
		if (IntersectRays2D(p1, d1, new Vector2(rect.xMin, rect.yMin), new Vector2(rect.width, 0f), out t1, out t2))
		{
			if (t1 >= 0f && t2 >= 0f && t2 <= 1f)
			{
				if (!intersect || t1 < t)
				{
					t = t1;
					side = PPRectSide.Bottom;
					intersect = true;
				}
			}
		}
		if (IntersectRays2D(p1, d1, new Vector2(rect.xMax, rect.yMin), new Vector2(0f, rect.height), out t1, out t2))
		{
			if (t1 >= 0f && t2 >= 0f && t2 <= 1f)
			{
				if (!intersect || t1 < t)
				{
					t = t1;
					side = PPRectSide.Right;
					intersect = true;
				}
			}
		}
		if (IntersectRays2D(p1, d1, new Vector2(rect.xMax, rect.yMax), new Vector2(-rect.width, 0f), out t1, out t2))
		{
			if (t1 >= 0f && t2 >= 0f && t2 <= 1f)
			{
				if (!intersect || t1 < t)
				{
					t = t1;
					side = PPRectSide.Top;
					intersect = true;
				}
			}
		}
		if (IntersectRays2D(p1, d1, new Vector2(rect.xMin, rect.yMax), new Vector2(0f, -rect.height), out t1, out t2))
		{
			if (t1 >= 0f && t2 >= 0f && t2 <= 1f)
			{
				if (!intersect || t1 < t)
				{
					t = t1;
					side = PPRectSide.Left;
					intersect = true;
				}
			}
		}
		return intersect;
	}
}
