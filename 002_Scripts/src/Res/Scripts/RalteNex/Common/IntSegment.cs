/*
 * Serializable integer range stored as start plus length and treated as half-open, covering start
 * up to but not including end. Equality, hashing and the operators compare both fields, and
 * ToString prints the inclusive last index.
 */
using System;
using UnityEngine;

namespace RalteNex  
{
  [Serializable]
  public struct IntSegment : IEquatable<IntSegment>
  {
    public int start;
    public int length;
    
    public IntSegment(int start, int length)
    {
      this.start = start;
      this.length = length;
    }
    
    /// <summary>
    /// Setting end keeps start and recomputes length, e.g. start 4 with end set to 10 gives length
    /// 6.
    /// </summary>
    public int end
    {
      get { return start + length;}
      set { length = value - start;}
    }
    
    public static IntSegment BeginEnd(int start, int end)
    {
      return new IntSegment(start, end - start);
    }

    /// <summary>
    /// The overlap runs from the larger start to the smaller end: a=(2,5) and b=(5,10) give
    /// c=(5,2). Segments that only touch, like [0,3) and [3,6), give y&lt;=x and return false with
    /// a default c.
    /// </summary>
    public static bool Intersect(IntSegment a, IntSegment b, out IntSegment c)
    {
      var x = Mathf.Max(a.start, b.start);
      var y = Mathf.Min(a.end, b.end);
      if(y <= x)
      {
        c = new IntSegment();
        return false;
      }
      c = new IntSegment(x, y - x);
      return true;
    }
    
    public bool Contains(int x)
    {
      return x >= start && x < end;
    }
    
    public int Clamp(int value)
    {
      return Mathf.Clamp(value, start, end - 1);
    }
    
    public override int GetHashCode()
    {
      return start ^ length;
    }
    
    public override bool Equals(object obj)
    {
      if(obj != null && obj is IntSegment)
        return Equals((IntSegment)obj);
      return base.Equals(obj);
    }
    
    public bool Equals(IntSegment obj)
    {
      return start == obj.start && length == obj.length;
    }

    public static bool operator ==(IntSegment c1, IntSegment c2)
    {
      return c1.Equals(c2);
    }

    public static bool operator !=(IntSegment c1, IntSegment c2)
    {
      return !c1.Equals(c2);
    }
    
    public override string ToString()
    {
      return string.Format("[{0}, {1}]", start, end - 1);
    }
  }
}
