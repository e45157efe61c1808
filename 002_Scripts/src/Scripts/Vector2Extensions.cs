using UnityEngine;

public static class Vector2Extensions
{
	/// <summary>The vector's length; direction is the vector scaled to length 1 (zero when it has no length).</summary>
	public static float Normalize(this Vector2 v, out Vector2 direction)
	{
		float length = v.magnitude;
		direction = length > Mathf.Epsilon ? v / length : Vector2.zero;
		return length;
	}
}
