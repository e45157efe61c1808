/*
 * Base for timed indicator tweens on a stack. Play shows the start state, each Update advances
 * elapsed time and passes 0–1 progress to Show, and playing stops once progress reaches 1.
 */
using UnityEngine;

public abstract class CreatureIndicationAnimation : AnimationBase
{
	public float time = 0.5f;

	private float _elapsed;

	private bool _playing;

	public override bool isFinished => !_playing;

	protected void Configure(CreatureStack stack, bool instant)
	{
		owner = stack;
		_elapsed = instant ? time : 0f;
	}

	public override void Play()
	{
		_playing = true;
		Show(0f);
	}

	public override void Stop()
	{
		_playing = false;
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		// Detaching from a sequence destroys the object instead of pooling it.
		Destroy(gameObject);
	}

	private void Update()
	{
		if (!_playing)
		{
			return;
		}
		_elapsed += Time.deltaTime;
		float t = Mathf.Clamp01(_elapsed / Mathf.Max(time, 0.01f));
		Show(t);
		if (t >= 1f)
		{
			_playing = false;
		}
	}

	protected abstract void Show(float t);
}
