/*
 * Unit checks for the shared helpers: JSON extensions, 2D ray and rectangle intersection, a 2x2
 * matrix, array helpers, an integer segment, pooled objects with auto-release, and text wrapping
 * on a text mesh. The pool and text tests start the test engine first because they need frames or
 * game objects.
 */
using System;
using LitJson;
using RalteNex;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	public class UtilityTests
	{
		[Fact]
		public void JsonExtensionsEnsureFindAndConvert()
		{
			var data = JValue.FromJson("{\"tags\":[\"gold\",3],\"hp\":7}");
			Assert.True(data.EnsureArray("tags").ContainsValue("gold"));
			Assert.True(data.EnsureArray("tags").ContainsValue(3));
			// ContainsValue matches type as well as value: the number 3 is found but the string
			// "3" is not.
			Assert.False(data.EnsureArray("tags").ContainsValue("3"));
			var extra = data.EnsureObject("extra");
			// EnsureObject adds a missing key once and returns that same object on later calls.
			Assert.Same(extra, data.EnsureObject("extra"));
			Assert.Equal(7, data.IntOrNull("hp"));
			Assert.Null(data.FloatOrNull("mp"));

			((JObject)data).AppendExtra(new JObject { { "mp", 2.5f } });
			// AppendExtra copies keys from the other object, making "mp" readable as 2.5.
			Assert.Equal(2.5f, data.FloatOrNull("mp"));
			Assert.Equal(new[] { "a", "b" }, ((JArray)JValue.FromJson("[\"a\",\"b\"]")).ToStringArray());
		}

		[Fact]
		public void GeometryIntersectsRaysAndRectSides()
		{
			float t1, t2, t;
			PPRectSide side;
			// The ray from the origin along +x meets the ray from (2, -1) along +y at (2, 0), so
			// t1 = 2 and t2 = 1.
			Assert.True(PPGeometry.IntersectRays2D(Vector2.zero, Vector2.right, new Vector2(2, -1), Vector2.up, out t1, out t2));
			Assert.Equal(2, t1);
			Assert.Equal(1, t2);
			Assert.False(PPGeometry.IntersectRays2D(Vector2.zero, Vector2.right, Vector2.up, Vector2.right, out t1, out t2));

			var rect = new Rect(1, -1, 2, 2);
			// The rect spans x 1 to 3. The plain call reports the far Right side at t = 3, and the
			// Nearest call reports the entry on the Left side at t = 1.
			Assert.True(PPGeometry.IntersectRayRect2D(Vector2.zero, Vector2.right, rect, out t, out side));
			Assert.Equal((3f, PPRectSide.Right), (t, side));
			Assert.True(PPGeometry.IntersectRayRectNearest2D(Vector2.zero, Vector2.right, rect, out t, out side));
			Assert.Equal((1f, PPRectSide.Left), (t, side));
		}

		[Fact]
		public void Matrix2x2TransformsAndInverts()
		{
			var m = Matrix2x2.Basis(new Vector2(2, 0), new Vector2(1, 1));
			// With basis columns (2, 0) and (1, 1), the vector (1, 1) maps to (2, 0) + (1, 1) =
			// (3, 1).
			Assert.Equal(new Vector2(3, 1), m * new Vector2(1, 1));
			Assert.Equal(new Vector2(1, 1), m.Inverse() * new Vector2(3, 1));
			// The determinant is 1·4 − 2·2 = 0, so the inverse comes back as the zero matrix.
			Assert.Equal(Matrix2x2.zero, new Matrix2x2(1, 2, 2, 4).Inverse());
		}

		[Fact]
		public void PPArrayFillsAppendsAndRemoves()
		{
			var array = new int[7];
			PPArray.Fill(array, 5, 1, 5);
			Assert.Equal(new[] { 0, 5, 5, 5, 5, 5, 0 }, array);
			PPArray.Append(ref array, 9);
			// Append grows the array to 8 with 9 at the end, then RemoveAt shifts everything down
			// one place, back to 7.
			PPArray.RemoveAt(ref array, 0);
			Assert.Equal(new[] { 5, 5, 5, 5, 5, 0, 9 }, array);
		}

		[Fact]
		public void IntSegmentIntersectsContainsAndClamps()
		{
			IntSegment common;
			// The constructor takes start and length, while BeginEnd takes start and end. [0, 10)
			// and [5, 20) overlap in start 5, length 5.
			Assert.True(IntSegment.Intersect(new IntSegment(0, 10), IntSegment.BeginEnd(5, 20), out common));
			Assert.Equal(new IntSegment(5, 5), common);
			// [0, 5) and [5, 10) only touch, so they have no intersection.
			Assert.False(IntSegment.Intersect(new IntSegment(0, 5), new IntSegment(5, 5), out common));
			var segment = new IntSegment(5, 5);
			Assert.True(segment.Contains(9));
			Assert.False(segment.Contains(10));
			// The end is exclusive, so 9 is the last contained value, and Clamp pulls 12 down to
			// it.
			Assert.Equal(9, segment.Clamp(12));
		}

		[Fact]
		public void PooledObjectIsReleasedAtTheEndOfTheFrameWhenAutoReleased()
		{
			TestEngine.Start();
			var cookie = PPSpriteAnimationCookie.Acquire().AutoRelease();
			cookie.Retain();
			EngineLoop.Frame();
			// The frame drops the auto-release reference, leaving only the extra Retain. One
			// Release succeeds and a second throws.
			cookie.Release();
			Assert.Throws<InvalidOperationException>(() => cookie.Release());
		}

		[Fact]
		public void DivideTextWidthBreaksTheTextIntoLinesAndLowersATextOfManyLines()
		{
			TestEngine.Start();
			var go = new GameObject("Description");
			var text = go.AddComponent<PPTextMesh>();
			var mesh = go.GetComponent<TextMesh>();
			mesh.fontSize = 20;
			mesh.characterSize = 1f;
			text.text = "abcdefghijklmnopqrst";

			Utilities.DivideTextWidth(text, 5);

			// The twenty characters wrap into four lines, and the object moves down 10 units on y.
			Assert.Equal("abcdef\nghijkl\nmnopqr\nst", mesh.text);
			Assert.Equal(new Vector3(0, -10, 0), go.transform.localPosition);
		}
	}
}
