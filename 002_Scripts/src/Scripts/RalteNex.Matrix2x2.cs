/*
 * A serializable 2x2 matrix stored by rows as a b over c d. It has exact field-by-field equality
 * and an inverse, and it multiplies vectors in double, rounding the result to float.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalteNex {
[Serializable]
public struct Matrix2x2 : IEquatable<Matrix2x2>
{
	public static readonly Matrix2x2 zero = new Matrix2x2();
	public static readonly Matrix2x2 identity = new Matrix2x2(1, 0, 0, 1);
	
	public float a;
	public float b;
	public float c;
	public float d;
	
	public Matrix2x2(float a, float b, float c, float d)
	{
		this.a = a;
		this.b = b;
		this.c = c;
		this.d = d;
	}
	
	/// <summary>
	/// i and j become columns, so M * (1,0) = i: i (1,2) and j (3,4) give a 1, b 3, c 2, d 4.
	/// </summary>
	public static Matrix2x2 Basis(Vector2 i, Vector2 j)
	{
		return new Matrix2x2(i.x, j.x, i.y, j.y);
	}
	
	#region Object
	public override string ToString()
	{
		return string.Format("(({0}, {1}), ({2}, {3}))", a.ToString(), b.ToString(), c.ToString(), d.ToString());
	}
	
	public override int GetHashCode()
	{
		// XORs the field hashes, so equal matrices hash alike, and matrices with the same fields
		// in another order collide.
		return a.GetHashCode() ^ b.GetHashCode() ^ c.GetHashCode() ^ d.GetHashCode();
	}
	
	public override bool Equals(object obj)
	{
		if (obj == null) return false;
		if (!(obj is Matrix2x2)) return false;
		return this == (Matrix2x2)obj;
	}
	#endregion
	
	#region IEquatable<Matrix2x2>
	public bool Equals(Matrix2x2 other)
	{
		return this == other;
	}
	#endregion
	
	#region Comparision
	public static bool operator ==(Matrix2x2 a, Matrix2x2 b)
	{
		return a.a == b.a && a.b == b.b && a.c == b.c && a.d == b.d;
	}
	
	public static bool operator !=(Matrix2x2 a, Matrix2x2 b)
	{
		return !(a == b);
	}
	
	class EqualityComparer : IEqualityComparer<Matrix2x2>
	{
		public EqualityComparer()
		{
		}
		
		public bool Equals(Matrix2x2 x, Matrix2x2 y)
		{
			return x.Equals(y);
		}
		
		public int GetHashCode(Matrix2x2 obj)
		{
			return obj.GetHashCode();
		}
	}
	
	public static readonly IEqualityComparer<Matrix2x2> equalityComparer = new EqualityComparer();
	#endregion
	
	#region Math
	public Matrix2x2 Inverse()
	{
		// The determinant is computed in double; only a magnitude at most double.Epsilon, the
		// smallest positive double, counts as singular and returns zero. Example: (2,0,0,4) has
		// det 8 and inverts to (0.5,0,0,0.25).
		var det = (double)a * d - (double)b * c;
		if (Math.Abs(det) <= double.Epsilon)
		{
			return zero;
		}
		return new Matrix2x2((float)(d / det), (float)(-b / det), (float)(-c / det), (float)(a / det));
	}
		
	public static Vector2 operator *(Matrix2x2 m, Vector2 v)
	{
		return new Vector2((float)((double)m.a * v.x + (double)m.b * v.y), (float)((double)m.c * v.x + (double)m.d * v.y));
	}
		
	public static Vector3 operator *(Matrix2x2 m, Vector3 v)
	{
		// z passes through untouched.
		return new Vector3((float)((double)m.a * v.x + (double)m.b * v.y), (float)((double)m.c * v.x + (double)m.d * v.y), v.z);
	}
	#endregion
}
}
