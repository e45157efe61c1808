using System.Collections.Generic;
using RalteNex;

/// <summary>
/// Animations played together: the sequence is finished when every one of them is.
/// </summary>
public sealed class AnimationSequence : PooledObject<AnimationSequence, object>
{
	private readonly List<IAnimation> _animations = new List<IAnimation>();

	public static AnimationSequence Acquire()
	{
		return AcquireInternal(null);
	}

	public bool CheckFinished()
	{
		for (int i = 0; i < _animations.Count; i++)
		{
			if (!_animations[i].isFinished)
				return false;
		}
		return true;
	}

	protected override void Cleanup()
	{
		for (int i = 0; i < _animations.Count; i++)
			_animations[i].ReleaseAnimationSequence(this);
		_animations.Clear();
	}
}
