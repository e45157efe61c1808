/*
 * Shows an effect indicator on the target tile: the indicator is used directly when already active
 * in the hierarchy, otherwise an activated clone is made, then it is configured with direction,
 * type and speed and added at the creature's visual height. It counts as finished once it no
 * longer holds the indicator, which Stop and ReleaseAnimationSequence clear.
 */
using UnityEngine;

public class EffectFieldTileIndicatorAnimation : AnimationBase
{
	public EffectFieldTileIndicator effectIndicator;

	public bool down;

	public EffectFieldTileIndicatorType type;

	protected EffectFieldTileIndicator _effectiveIndicator;

	public float speed = 1f;

	public override string currentEvent => null;

	public override bool isFinished => _effectiveIndicator == null;

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Stop();
	}

	public override void Play()
	{
		if (effectIndicator.gameObject.activeInHierarchy)
		{
			_effectiveIndicator = effectIndicator;
		}
		else
		{
			_effectiveIndicator = UnityEngine.Object.Instantiate(effectIndicator);
			_effectiveIndicator.gameObject.SetActive(true);
		}
		// Configure receives the inverse of down as its first argument.
		_effectiveIndicator.Configure(!down, type, speed);
		target.AddIndicator(_effectiveIndicator, target.creature ? target.creature.creature.visualHeight : 0f);
	}

	public override void Stop()
	{
		_effectiveIndicator = null;
	}
}
