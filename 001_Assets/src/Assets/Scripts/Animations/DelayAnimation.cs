/*
 * Waits, then raises finishEvent. The wait comes from the shared clock when one is set, otherwise
 * from time with an optional random spread; the DoWork coroutine is started and stopped by name,
 * and _isPlaying drives isFinished.
 */
using System.Collections;
using UnityEngine;

public class DelayAnimation : AnimationBase
{
	public DelayAccumulatorAnimation clock;

	public float time;

	public float randomDelta;

	public string finishEvent;

	private bool _isPlaying;

	private string _currentEvent;

	public override string currentEvent => _currentEvent;

	public override bool isFinished => !_isPlaying;

	public override void Play()
	{
		if (_isPlaying)
		{
			StopCoroutine("DoWork");
			_isPlaying = false;
		}
		StartCoroutine("DoWork");
	}

	public override void Stop()
	{
		if (_isPlaying)
		{
			StopCoroutine("DoWork");
			_currentEvent = null;
			_isPlaying = false;
		}
	}

	private IEnumerator DoWork()
	{
		_isPlaying = true;
		_currentEvent = null;
		float time;
		if (clock != null)
		{
			time = clock.GetDelay();
		}
		else
		{
			time = this.time;
			if (randomDelta > 0f)
			{
				// The spread is centred on time: randomDelta 1 shifts it by between -0.5 and +0.5
				// seconds.
				time += (0.5f - UnityEngine.Random.value) * randomDelta;
			}
		}
		while (time > 0f)
		{
			yield return null;
			time -= Time.deltaTime;
		}
		_currentEvent = ((!string.IsNullOrEmpty(finishEvent)) ? finishEvent : null);
		_isPlaying = false;
	}
}
