/*
 * Stores four edge insets in the order top, right, bottom, left, and applies them to Unity Rects.
 * The shorter constructors fill in the missing sides from the ones given. The totals add up
 * opposite sides, and equality compares all four floats exactly. The + and - operators grow or
 * shrink a Rect, treating bottom as the side at the lower y value, which fits Unity's y-up
 * coordinates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RalteNex
{
    [Serializable]
    public struct Padding : IEquatable<Padding> {
        public float top;
        public float right;
        public float bottom;
        public float left;

        #region Constructors

        public Padding(float value) : this(value, value, value, value) {}

        /// <summary>
        /// The first value goes to top and bottom, the second to right and left: Padding(2, 5)
        /// gives top 2, right 5, bottom 2, left 5.
        /// </summary>
        public Padding(float topBottom, float rightLeft) : this(topBottom, rightLeft, topBottom, rightLeft) {}

        /// <summary>
        /// The middle value serves both horizontal sides: Padding(1, 4, 3) gives top 1, right 4,
        /// bottom 3, left 4.
        /// </summary>
        public Padding(float top, float rightLeft, float bottom) : this(top, rightLeft, bottom, rightLeft) {}

        public Padding(float top, float right, float bottom, float left) {
            this.top = top;
            this.right = right;
            this.bottom = bottom;
            this.left = left;
        }

        #endregion

        #region Properties

        public float verticalTotal { get { return top + bottom; } }
        public float horizontalTotal { get { return right + left; } }
        public Vector2 total { get { return new Vector2(horizontalTotal, verticalTotal); } }
        /// <summary>
        /// Uses exact float comparison, so a tiny inset such as 1e-7 counts as not empty.
        /// </summary>
        public bool isEmpty { get { return top == 0 && right == 0 && bottom == 0 && left == 0; } }
        public static IEqualityComparer<Padding> equalityComparer { get { return _equalityComparer; } }

        #endregion

        #region Overrides

        public override string ToString() {
            return string.Format("(top: {0}, right: {1}, bottom: {2}, left: {3})", 
                top, right, bottom, left);
        }

        /// <summary>
        /// XOR of the four hashes, so paddings holding the same values on different sides, such as
        /// (1,2,3,4) and (2,1,3,4), get the same hash and are then told apart by Equals.
        /// </summary>
        public override int GetHashCode() {
            return top.GetHashCode() ^ right.GetHashCode() ^
                bottom.GetHashCode() ^ left.GetHashCode();
        }

        public override bool Equals(object obj) {
            if(obj == null || !(obj is Padding)) {
                return false;
            } else {
                Padding other = (Padding)obj;
                return top == other.top && right == other.right &&
                    bottom == other.bottom && left == other.left;
            }
        }

        #endregion

        #region IEquatable

        public bool Equals(Padding other) {
            return top == other.top && right == other.right &&
                bottom == other.bottom && left == other.left;
        }

        public static bool operator ==(Padding a, Padding b) {
            return a.top == b.top && a.right == b.right &&
                   a.bottom == b.bottom && a.left == b.left;
        }

        public static bool operator !=(Padding a, Padding b) {
            return a.top != b.top || a.right != b.right ||
                a.bottom != b.bottom || a.left != b.left;
        }

        /// <summary>
        /// Lets dictionaries and sets keyed by Padding use the struct's own Equals and GetHashCode
        /// through the static equalityComparer.
        /// </summary>
        private class EqualityComparer : IEqualityComparer<Padding> {
            public bool Equals(Padding x, Padding y) {
                return x.Equals(y);
            }

            public int GetHashCode(Padding obj) {
                return obj.GetHashCode();
            }
        }

        #endregion

        #region Constants

        /// <summary>
        /// All four sides are zero, so isEmpty is true for it.
        /// </summary>
        public static readonly Padding zero = default(Padding);
        private static IEqualityComparer<Padding> _equalityComparer = new EqualityComparer();

        #endregion

        #region Operators

        /// <summary>
        /// Grows the rect outward: x moves back by left, y by bottom, and the size gains both
        /// totals. Rect(10,10,100,50) + Padding(2,3,4,5) gives Rect(5,6,108,56).
        /// </summary>
        public static Rect operator+(Rect a, Padding b) {
            return new Rect(a.x - b.left, a.y - b.bottom, a.width + b.horizontalTotal, a.height + b.verticalTotal);
        }

        /// <summary>
        /// The inverse of +, shrinking the rect inward. Width or height comes out negative when the
        /// padding totals exceed them.
        /// </summary>
        public static Rect operator-(Rect a, Padding b)
        {
            return new Rect(a.x + b.left, a.y + b.bottom, a.width - b.horizontalTotal, a.height - b.verticalTotal);
        }

        /// <summary>
        /// Builds a rect around a point, sized only by the padding: Vector2(10,10) +
        /// Padding(2,3,4,5) gives Rect(5,6,8,6).
        /// </summary>
        public static Rect operator +(Vector2 a, Padding b) {
            return new Rect(a.x - b.left, a.y - b.bottom, b.horizontalTotal, b.verticalTotal);
        }

        #endregion
    }
}
