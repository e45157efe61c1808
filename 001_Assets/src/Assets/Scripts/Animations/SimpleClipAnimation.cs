/*
 * Plays its clip and tracks it through a pooled ClipAnimation wrapper, releasing any previous
 * wrapper first; with no wrapper it counts as finished.
 */
using FTRuntime;

public class SimpleClipAnimation : AnimationBase
{
	public SwfClipController clip;

	[CreatureSwfSelect]
	public string creatureSwf;

	private ClipAnimation _cookie;

	public override string currentEvent => _cookie != null ? _cookie.currentEvent : null;

	public override bool isFinished => _cookie == null || _cookie.isFinished;

	public override void Play()
	{
		Stop();
		clip.Play();
		_cookie = ClipAnimation.Acquire(clip);
	}

	public override void Stop()
	{
		if (_cookie != null)
		{
			_cookie.Release();
			_cookie = null;
		}
	}
}
