/*
 * Checks how PPHorizontalLayout and its auto version line up sprite children: the 32-unit walk
 * quad at x 0 and the 16-unit hit quad at x 40.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	public class LayoutTests
	{
		[Fact]
		public void HorizontalLayoutLinesChildrenUpWithTheSnapshotSpaces()
		{
			TestEngine.Start();
			var row = new GameObject("Row").AddComponent<PPHorizontalLayout>();
			var walk = TestScene.Sprite("Test", "walk", row.transform);
			var hit = TestScene.Sprite("Test", "hit", row.transform);
			hit.transform.localPosition = new Vector3(40, 0, 0);
			var spaces = row.Snapshot();
			// The one gap runs from walk's right edge at 16 to hit's left edge at 40 − 8 = 32,
			// which is 16.
			Assert.Equal(new[] { 16f }, spaces);

			// The left layout puts walk's left edge at 0 (centre 16) and hit's left edge 16 later
			// at 48 (centre 56). Centred, the 64-unit row starts at −32.
			row.LayoutLeft(spaces);
			Assert.Equal(16, walk.transform.position.x);
			Assert.Equal(56, hit.transform.position.x);
			row.LayoutCenter(spaces);
			Assert.Equal(-16, walk.transform.position.x);
			Assert.Equal(24, hit.transform.position.x);
		}

		[Fact]
		public void AutoHorizontalLayoutAlignsRightOnItsFirstLateUpdate()
		{
			TestEngine.Start();
			var go = new GameObject("Row");
			go.SetActive(false);
			var layout = go.AddComponent<PPAutoHorizontalLayout>();
			layout.alignment = TextAlignment.Right;
			var walk = TestScene.Sprite("Test", "walk", go.transform);
			TestScene.Sprite("Test", "hit", go.transform).transform.localPosition = new Vector3(40, 0, 0);
			go.SetActive(true);
			EngineLoop.Frame();

			// Right alignment ends the row at 0, so it starts at −64 and walk's centre is −48.
			// After laying out once, the layout disables itself.
			Assert.Equal(-48, walk.transform.position.x);
			Assert.False(layout.enabled);
		}
	}
}
