using UnityEngine;

/// <summary>
/// A stack's health bar running from one share of its top creature's hit points to another over its time; it removes
/// itself when its sequence lets it go.
/// </summary>
public class CreatureHitAnimation : AnimationBase
{
	public float time = 0.5f;

	private float _from;

	private float _to;

	private float _elapsed;

	private bool _playing;

	public float value { get; private set; }

	public override bool isFinished => !_playing;

	public void Configure(CreatureStack stack, float from, float to, bool instant)
	{
		owner = stack;
		_from = from;
		_to = to;
		_elapsed = instant ? time : 0f;
		value = from;
	}

	public override void Play()
	{
		_playing = true;
		Show(_from);
	}

	public override void Stop()
	{
		_playing = false;
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Destroy(gameObject);
	}

	private void Update()
	{
		if (!_playing)
			return;
		_elapsed += Time.deltaTime;
		var t = Mathf.Clamp01(_elapsed / Mathf.Max(time, 0.01f));
		Show(Mathf.Lerp(_from, _to, t));
		if (t >= 1f)
			_playing = false;
	}

	private void Show(float share)
	{
		value = share;
		var indication = owner ? owner.indication : null;
		if (indication && indication.barFill)
			indication.barFill.localScale = new Vector3(Mathf.Clamp01(share), 1f, 1f);
	}
}
