/*
 * Hands out growing, staggered delays to DelayAnimation instances that share it as their clock;
 * Play resets the running total.
 */
using UnityEngine;

public class DelayAccumulatorAnimation : AnimationBase
{
	public string signalEvent;

	public float minDelay;

	public float maxDelay;

	public bool noInitialDelay;

	private float _accumulatedDelay;

	public override string currentEvent => signalEvent;

	public override bool isFinished => true;

	public override void Play()
	{
		_accumulatedDelay = 0f;
	}

	/// <summary>
	/// Each call adds a random step in [minDelay, maxDelay] to the total; e.g. steps 0.2 then 0.3
	/// return 0.2 then 0.5, or 0 then 0.2 with noInitialDelay, which returns the total before the
	/// step.
	/// </summary>
	public float GetDelay()
	{
		float num = (minDelay != maxDelay) ? UnityEngine.Random.Range(minDelay, maxDelay) : maxDelay;
		float result = noInitialDelay ? _accumulatedDelay : (_accumulatedDelay + num);
		_accumulatedDelay += num;
		return result;
	}
}
