/*
 * An integer grid coordinate with value equality on both fields. equalityComparer is the default
 * comparer, which uses Equals(IntVector2).
 */
using System;
using System.Collections.Generic;

public struct IntVector2 : IEquatable<IntVector2>
{
	public static readonly IEqualityComparer<IntVector2> equalityComparer = EqualityComparer<IntVector2>.Default;

	public int x;
	public int y;

	public IntVector2(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public static IntVector2 operator +(IntVector2 a, IntVector2 b)
	{
		return new IntVector2(a.x + b.x, a.y + b.y);
	}

	/// <summary>
	/// Scaling is defined only with the scalar on the left: 2 * v compiles, but v * 2 does not.
	/// </summary>
	public static IntVector2 operator *(int k, IntVector2 a)
	{
		return new IntVector2(k * a.x, k * a.y);
	}

	public static bool operator ==(IntVector2 a, IntVector2 b)
	{
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(IntVector2 a, IntVector2 b)
	{
		return a.x != b.x || a.y != b.y;
	}

	public bool Equals(IntVector2 other)
	{
		return x == other.x && y == other.y;
	}

	public override bool Equals(object obj)
	{
		return obj is IntVector2 && Equals((IntVector2)obj);
	}

	public override int GetHashCode()
	{
		// (1,2) hashes to 397^2 = 399 and (2,1) hashes to 794^1 = 795, so swapped coordinates give
		// different hashes.
		return (x * 397) ^ y;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
