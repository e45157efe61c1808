/*
 * Computes a per-frame scaled delta time for one node in a tree of controllers. It combines the
 * local pause flag and scale, any attached effect multipliers and the parent's result. The
 * processed flag ensures that a parent reached from several children is computed only once.
 * WaitFor and Animate return pooled enumerators that advance by this controller's dt. Effects and
 * enumerators all come from shared static stacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimeController
{
	internal bool processed;

	public bool localIsPaused;
	public float localTimeScale = 1;

	public float dt, total;
	public TimeController parent;

	private List<TimeControllerEffect> effects = new List<TimeControllerEffect>();

	public bool IsPaused { get; private set; }
	public float TimeScale { get; private set; }

	public TimeControllerEffect AddEffect()
	{
		// Recycled effects are reset to scale 1 so they start neutral.
		TimeControllerEffect ret = effectsCache.Count > 0 ? effectsCache.Pop() : new TimeControllerEffect();
		ret.TimeScale = 1;
		effects.Add(ret);
		return ret;
	}
	public void RemoveEffect(TimeControllerEffect effect)
	{
		if (effect == null) return;
		// Only an effect actually in this list goes back to the pool, so removing the same effect
		// twice does not push it twice.
		if (effects.Remove(effect))
		{
			effectsCache.Push(effect);
		}
	}

	public IEnumerator WaitFor(float time)
	{
		var ret = waitCache.Count > 0 ? waitCache.Pop() : new WaitForEnumerator();
		ret.WaitTime = time;
		ret.Controller = this;
		// Reset sets first, so the first MoveNext yields once without consuming dt.
		ret.Reset();
		return ret;
	}
	public IEnumerator Animate(float from, float to, float time, Action<float> animation)
	{
		// The caller sees the start value immediately, before the first yield.
		if (animation != null) animation(from);
		var ret = animateCache.Count > 0 ? animateCache.Pop() : new AnimateEnumerator();
		ret.From = from;
		ret.To = to;
		ret.AnimationTime = time;
		ret.Animation = animation;
		ret.Controller = this;
		ret.Reset();
		return ret;
	}

	internal void Process()
	{
		processed = true;

		IsPaused = localIsPaused;
		TimeScale = localTimeScale;

		List<TimeControllerEffect> effects = this.effects;
		int count = effects.Count;
		for (int i = 0; i < count; ++i)
		{
			TimeControllerEffect effect = effects[i];
			// A zero scale pauses this controller outright. Otherwise scales multiply, so effects
			// of 0.5 and 2 leave a local scale of 1 unchanged.
			if (effect.TimeScale == 0)
			{
				TimeScale = 0;
				IsPaused = true;
				break;
			}
			if (effect.TimeScale != 1)
				TimeScale *= effect.TimeScale;
		}

		if (parent != null)
		{
			// The parent is processed on demand so the child inherits this frame's values; a
			// parent at 0.5 times a child at 2 gives 1.
			if (!parent.processed) parent.Process();
			IsPaused |= parent.IsPaused;
			TimeScale *= parent.TimeScale;
		}

		if (IsPaused)
		{
			TimeScale = 0;
			dt = 0;
		}
		else
		{
			dt = TimeScale * Time.deltaTime;
			total += dt;
		}
	}

	private static Stack<TimeControllerEffect> effectsCache = new Stack<TimeControllerEffect>();
	private static Stack<WaitForEnumerator> waitCache = new Stack<WaitForEnumerator>();
	private static Stack<AnimateEnumerator> animateCache = new Stack<AnimateEnumerator>();

	private sealed class WaitForEnumerator : IEnumerator
	{
		public float WaitTime;
		public TimeController Controller;

		private bool first;
		private float time;

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			if (first)
			{
				first = false;
				return true;
			}

			// Paused frames do not advance the elapsed time.
			if (Controller.IsPaused) return true;

			time += Controller.dt;
			if (time >= WaitTime)
			{
				// Once finished, the instance returns to the pool, so callers must not keep it.
				waitCache.Push(this);
				return false;
			}
			return true;
		}

		public void Reset()
		{
			first = true;
			time = 0;
		}
	}
	private sealed class AnimateEnumerator : IEnumerator
	{
		public float From, To;
		public float AnimationTime;
		public Action<float> Animation;
		public TimeController Controller;

		private bool first;
		private float time;
		private float factor;

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			if (first)
			{
				first = false;
				// From 0 to 10 over 2 seconds gives a factor of 5, so the value is 5 after 1
				// second.
				if (AnimationTime > 0)
					factor = (To - From) / AnimationTime;

				return true;
			}

			if (Controller.IsPaused) return true;

			time += Controller.dt;
			if (time >= AnimationTime)
			{
				if (Animation != null) Animation(To);
				// The callback is dropped so the pooled instance holds no reference to it.
				Animation = null;
				animateCache.Push(this);
				return false;
			}
			else
			{
				if (Animation != null) Animation(From + time * factor);
				return true;
			}
		}

		public void Reset()
		{
			first = true;
			time = 0;
		}
	}
}
