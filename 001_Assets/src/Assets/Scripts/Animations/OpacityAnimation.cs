/*
 * Fades an IPPOpaque component from its current opacity to targetOpacity over time seconds in the
 * Animate coroutine, then raises finishEvent and marks itself finished. Play resets the finished
 * state and restarts a running fade; Stop cancels the fade where it is without marking it
 * finished.
 */
using System.Collections;
using RalteNex;
using UnityEngine;

public class OpacityAnimation : AnimationBase
{
	[InstanceOf(typeof(IPPOpaque))]
	public Component opaque;

	public float targetOpacity = 1f;

	public float time;

	public string finishEvent = "apply";

	private bool _isFinished;

	private string _currentEvent;

	private bool _isPlaying;

	public override string currentEvent => _currentEvent;

	public override bool isFinished => _isFinished;

	public override void Play()
	{
		_isFinished = false;
		_currentEvent = null;
		if (_isPlaying)
		{
			Stop();
		}
		StartCoroutine("Animate");
	}

	public override void Stop()
	{
		if (_isPlaying)
		{
			StopCoroutine("Animate");
			_isPlaying = false;
		}
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Stop();
	}

	private IEnumerator Animate()
	{
		// A component that is not an IPPOpaque skips the fade and finishes at once with the event.
		IPPOpaque opaque = this.opaque as IPPOpaque;
		if (opaque == null)
		{
			_currentEvent = (string.IsNullOrEmpty(finishEvent) ? null : finishEvent);
			_isFinished = true;
			yield break;
		}
		_isPlaying = true;
		float originalOpacity = opaque.opacity;
		// t counts down, so t / time goes from 1 toward 0 and the lerp moves from the original
		// opacity to the target; with time 0 the loop is skipped and the target is set directly.
		for (float t = time; t > 0f; t -= Time.deltaTime)
		{
			opaque.opacity = Mathf.Lerp(targetOpacity, originalOpacity, t / time);
			yield return null;
		}
		opaque.opacity = targetOpacity;
		_currentEvent = (string.IsNullOrEmpty(finishEvent) ? null : finishEvent);
		_isFinished = true;
		_isPlaying = false;
	}
}
