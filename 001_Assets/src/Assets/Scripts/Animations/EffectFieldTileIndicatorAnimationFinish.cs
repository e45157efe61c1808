/*
 * Adds an effect indicator to the target tile in the same way as
 * EffectFieldTileIndicatorAnimation, but also reports finished once the held indicator says it is
 * released, not only after Stop drops it.
 */
using UnityEngine;

public class EffectFieldTileIndicatorAnimationFinish : AnimationBase
{
    public EffectFieldTileIndicator effectIndicator;

    public bool down;

    public EffectFieldTileIndicatorType type;

    protected EffectFieldTileIndicator _effectiveIndicator;

    public float speed = 1f;

    public override string currentEvent => null;

    public override bool isFinished
    {
        get
        {
            // Also true when the held indicator has been destroyed, since Unity compares destroyed
            // objects equal to null.
            if (_effectiveIndicator == null)
            {
                return true;
            }
            if (!_effectiveIndicator.isReleased)
            {
                return _effectiveIndicator == null;
            }
            return true;
        }
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        Stop();
    }

    /// <summary>
    /// An indicator already active in the hierarchy is reused in place; an inactive one is cloned
    /// and the clone activated.
    /// </summary>
    public override void Play()
    {
        if (effectIndicator.gameObject.activeInHierarchy)
        {
            _effectiveIndicator = effectIndicator;
        }
        else
        {
            _effectiveIndicator = Object.Instantiate(effectIndicator);
            _effectiveIndicator.gameObject.SetActive(true);
        }
        _effectiveIndicator.Configure(!down, type, speed);
        // Height is the occupying creature's visual height, or 0 on an empty tile.
        target.AddIndicator(_effectiveIndicator, target.creature ? target.creature.creature.visualHeight : 0f);
    }

    public override void Stop()
    {
        _effectiveIndicator = null;
    }
}
