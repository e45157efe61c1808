/*
 * Tests that waits and animations follow a controller's scaled clock, which stops when its parent
 * pauses or an effect sets scale zero; each test restarts the engine, steps frames and checks
 * values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	public class TimeTests
	{
		static IEnumerator Wait(TimeController time, float seconds, List<string> log)
		{
			yield return time.WaitFor(seconds);
			log.Add("waited");
		}

		[Fact]
		public void TimeControllerWaitsAndAnimatesOnItsOwnScaledClock()
		{
			TestEngine.Start();
			var game = TimeManager.current.GetController(TimeGroup.Game);
			game.parent = TimeManager.current.GetController(TimeGroup.Master);
			game.localTimeScale = 0.5f;
			var host = new GameObject("Host").AddComponent<TimeControlledBehaviour>();
			var log = new List<string>();
			float value = -1;
			host.StartCoroutine(Wait(game, 1, log));
			host.StartCoroutine(game.Animate(0, 10, 1, v => value = v));
			// Starting the animation reports its start value at once.
			Assert.Equal(0, value);

			// 45 frames at about 1/30 s each is 1.5 s real, which is 0.75 s at scale 0.5, so the
			// animation is near 7.5 and the one-second wait is still pending.
			EngineLoop.Frames(45);
			Assert.Empty(log);
			Assert.InRange(value, 7, 7.6f);
			EngineLoop.Frames(20);
			Assert.Equal(new[] { "waited" }, log);
			Assert.Equal(10, value);

			host.StartCoroutine(game.Animate(0, 10, 0.5f, v =>
			{
				value = v;
				// The exact stop value reaches the callback, so the second half starts from it;
				// the two halves take 1 game second together, which is 60 frames.
				if (v == 10)
					host.StartCoroutine(game.Animate(10, 20, 0.5f, w => value = w));
			}));
			EngineLoop.Frames(70);
			Assert.Equal(20, value);
		}

		[Fact]
		public void ValueAnimationRunsToItsStopValueOnItsGroupsClockAndGoesAway()
		{
			TestEngine.Start();
			var fader = new GameObject("Fader").AddComponent<TimeControlledBehaviour>();
			fader.timeGroup = TimeGroupEnum.Gui;
			TimeManager.current.GetController(TimeGroup.Gui).localTimeScale = 2;
			float value = -1;
			var finished = 0;
			var animation = fader.Animate(0, 1, 1, a => value = a.CurrentValue, a => finished++);

			// At scale 2, 8 frames give about 0.53 Gui seconds.
			EngineLoop.Frames(8);
			Assert.InRange(value, 0.5f, 0.55f);
			Assert.Equal(0, finished);
			EngineLoop.Frames(10);
			Assert.Equal(1, value);
			Assert.Equal(1, finished);
			// The returned handle tests false once the animation has ended.
			Assert.False(animation);
		}

		// Rules

		[Fact]
		public void PausedParentOrZeroEffectStopsTheClock()
		{
			TestEngine.Start();
			var master = TimeManager.current.GetController(TimeGroup.Master);
			var game = TimeManager.current.GetController(TimeGroup.Game);
			game.parent = master;
			master.localIsPaused = true;
			EngineLoop.Frames(3);
			Assert.True(game.IsPaused);
			Assert.Equal(0, game.total);

			master.localIsPaused = false;
			var freeze = game.AddEffect();
			freeze.TimeScale = 0;
			EngineLoop.Frames(3);
			Assert.Equal(0, game.total);
			game.RemoveEffect(freeze);
			EngineLoop.Frames(3);
			// Three frames at about 1/30 s each add 0.1, compared to four decimals.
			Assert.Equal(0.1f, game.total, 4);
		}
	}
}
