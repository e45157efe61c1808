/*
 * Extension helpers: 2D vector math on Vector3 that ignores z, string fallbacks, reference-count
 * pass-throughs, hex color text and points along a Ray2D.
 */
using UnityEngine;
using RalteNex;

namespace RalteNex {
public static class Extensions
{
	public static float DistanceV2(this Vector3 a, Vector3 b)
	{
		return Mathf.Sqrt(SqrDistanceV2(a, b));
	}
	
	public static float SqrDistanceV2(this Vector3 a, Vector3 b)
	{
		var x = a - b;
		return DotV2(x, x);
	}
	
	public static float DotV2(this Vector3 a, Vector3 b)
	{
		return a.x * b.x + a.y * b.y;
	}
	
	public static float CrossV2(this Vector3 a, Vector3 b)
	{
		return a.x * b.y - a.y * b.x;
	}
	
	public static float LengthV2(this Vector3 a)
	{
		return Mathf.Sqrt(a.x * a.x + a.y * a.y);
	}
	
	public static float SqrLengthV2(this Vector3 a)
	{
		return a.x * a.x + a.y * a.y;
	}
	
	public static Vector3 NormalizeV2(this Vector3 a)
	{
		// z is kept; a near-zero xy length returns (0, 0, z) instead of dividing.
		var len = Mathf.Sqrt(a.x * a.x + a.y * a.y);
		if (len <= Mathf.Epsilon)
		{
			return new Vector3(0f, 0f, a.z);
		}
		return new Vector3(a.x / len, a.y / len, a.z);
	}

	public static Quaternion RotationRightV2(this Vector3 a)
	{
		// Uses z as a temporary to form (-y, x, 0), the input turned 90 degrees counterclockwise,
		// which becomes the up vector while facing Vector3.forward; (1,0) gives up (0,1).
		a.z = a.x;
		a.x = -a.y;
		a.y = a.z;
		a.z = 0f;
		return Quaternion.LookRotation(Vector3.forward, a);
	}
	
	public static Quaternion RotationRight(this Vector2 a)
	{
		return Quaternion.LookRotation(Vector3.forward, new Vector3(-a.y, a.x));
	}
	
	public static string IfEmpty(this string a, string b)
	{
		return string.IsNullOrEmpty(a) ? b : a;
	}
	
	public static string IfWhiteSpace(this string a, string b)
	{
		return a.IsNullOrWhiteSpace() ? b : a;
	}

	public static T Retain<T>(this T obj) where T : class
	{
		// Objects that don't implement IRefCountObject come back unchanged; others return their
		// Retain result cast to T.
		if (obj == null)
		{
			return null;
		}
		IRefCountObject refObj = obj as IRefCountObject;
		if (refObj != null)
		{
			return (T)refObj.Retain();
		}
		return obj;
	}

	public static void Release(this object obj)
	{
		if (obj == null)
		{
			return;
		}
		IRefCountObject refObj = obj as IRefCountObject;
		if (refObj != null)
		{
			refObj.Release();
		}
	}

	public static string ToHex(this Color32 color)
	{
		// Writes two lowercase hex digits per channel in r, g, b, a order: (255, 0, 16, 255) gives
		// ff0010ff.
		return string.Format("{0:x2}{1:x2}{2:x2}{3:x2}", color.r, color.g, color.b, color.a);
	}

	public static string ToHex(this Color color)
	{
		return ((Color32)color).ToHex();
	}

	public static Vector2 Lerp(this Ray2D ray, float t)
	{
		return ray.origin + t * ray.direction;
	}

	public static Ray2D SubRay(this Ray2D ray, float begin, float end)
	{
		// The new ray starts at the begin point and points along the end point minus the begin
		// point.
		var originBegin = Lerp(ray, begin);
		var originEnd = Lerp(ray, end);
		return new Ray2D(originBegin, originEnd - originBegin);
	}
}
}
