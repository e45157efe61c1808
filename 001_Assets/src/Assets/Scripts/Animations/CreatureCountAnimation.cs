using UnityEngine;

/// <summary>
/// A stack's count label running from one number to another over its time; it removes itself when its sequence lets
/// it go.
/// </summary>
public class CreatureCountAnimation : AnimationBase
{
	public float time = 0.5f;

	private int _from;

	private int _to;

	private float _elapsed;

	private bool _playing;

	public int value { get; private set; }

	public override bool isFinished => !_playing;

	public void Configure(CreatureStack stack, int from, int to)
	{
		owner = stack;
		_from = from;
		_to = to;
		_elapsed = 0f;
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
		Show(Mathf.RoundToInt(Mathf.Lerp(_from, _to, t)));
		if (t >= 1f)
			_playing = false;
	}

	private void Show(int count)
	{
		value = count;
		var indication = owner ? owner.indication : null;
		if (indication && indication.countLabel)
			indication.countLabel.text = count.ToString();
	}
}
