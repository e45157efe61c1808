/// <summary>
/// Plays a wrapped animation only when the subclass's ResolveCondition returns true at Play time;
/// otherwise it counts as finished and reports no events. The wrapped instance is fetched lazily
/// through GetAnimation on first use and then kept. Owner, target and sequence attachment are
/// always forwarded to it, even when the condition fails.
/// </summary>
public abstract class ConditionalAnimation : AnimationBase
{
	public AnimationBase animation;

	private AnimationBase _loadedAnimation;

	private bool _playing;

	public AnimationBase loadedAnimation
	{
		get
		{
			if (_loadedAnimation == null)
			{
				_loadedAnimation = AnimationBase.GetAnimation(animation);
			}
			return _loadedAnimation;
		}
	}

	public override string currentEvent => _playing ? loadedAnimation.currentEvent : null;

	public override bool isFinished => !_playing || loadedAnimation.isFinished;

	protected abstract bool ResolveCondition();

	public override void Play()
	{
		_playing = ResolveCondition();
		if (_playing)
		{
			loadedAnimation.Play();
		}
	}

	public override void Stop()
	{
		if (_playing)
		{
			loadedAnimation.Stop();
		}
		_playing = false;
	}

	public override void SetAnimationSequence(AnimationSequence animationSequence)
	{
		loadedAnimation.SetAnimationSequence(animationSequence);
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		loadedAnimation.ReleaseAnimationSequence(animationSequence);
	}

	public override void SetOwner(CreatureStack stack)
	{
		base.SetOwner(stack);
		loadedAnimation.SetOwner(stack);
	}

	public override void SetTarget(FieldTile tile)
	{
		base.SetTarget(tile);
		loadedAnimation.SetTarget(tile);
	}
}
