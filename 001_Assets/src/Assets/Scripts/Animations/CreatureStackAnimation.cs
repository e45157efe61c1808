/*
 * Wraps another animation and places and orients it relative to creatures. The wrapped prefab is
 * resolved lazily through AnimationBase.GetAnimation on first access, and every playback call is
 * forwarded to it. SetOwner can mirror it to face like the owner, while SetTarget moves it onto
 * the target's creature or tile, optionally at the creature's top, adjusts its depth and can
 * mirror it to face the target.
 */
using UnityEngine;

public class CreatureStackAnimation : AnimationBase
{
    public CreatureStackAnimationLocation location;

    public CreatureStackAnimationOrientation orientation;

    public bool preserveZ;

    public float zOffset;

    public bool scaleWithTarget;

    public AnimationBase animation;

    private AnimationBase _loadedAnimation;

    /// <summary>
    /// Scale captured on first use and treated as the unflipped base; Vector3.zero means not yet
    /// captured, so each flip starts from this base instead of compounding on earlier flips.
    /// </summary>
    private Vector3 _loadedAnimationScale;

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

    public override string currentEvent => loadedAnimation.currentEvent;

    public override bool isFinished => loadedAnimation.isFinished;

    public override void Play()
    {
        loadedAnimation.Play();
    }

    public override void Stop()
    {
        loadedAnimation.Stop();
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
        loadedAnimation.SetOwner(stack);
        // The x scale is negated when the owner looks left; otherwise the base scale is restored.
        if (orientation == CreatureStackAnimationOrientation.AsOwner && stack)
        {
            Transform transform = loadedAnimation.transform;
            if (_loadedAnimationScale == Vector3.zero)
            {
                _loadedAnimationScale = transform.localScale;
            }
            Vector3 loadedAnimationScale = _loadedAnimationScale;
            if (stack.creature.isLookingLeft)
            {
                loadedAnimationScale.x = 0f - loadedAnimationScale.x;
            }
            transform.localScale = loadedAnimationScale;
        }
    }

    public override void SetTarget(FieldTile tile)
    {
        loadedAnimation.SetTarget(tile);
        Transform transform = loadedAnimation.transform;
        // Occupied tiles use the creature's transform position; an empty tile gets a depth
        // recomputed from the field for its y.
        Vector3 position = (tile.creature != null) ? tile.creature.creature.transform.position : tile.transform.position;
        if (!tile.creature)
        {
            position.z = tile.field.GetZForY(position.y);
        }
        if (location == CreatureStackAnimationLocation.Top && tile.creature != null)
        {
            position.y += tile.creature.creature.visualHeight;
        }
        // preserveZ keeps the wrapped animation's current depth and ignores zOffset; otherwise
        // zOffset is added to the derived depth.
        if (preserveZ)
        {
            position.z = transform.position.z;
        }
        else
        {
            position.z += zOffset;
        }
        transform.position = position;
        if (orientation == CreatureStackAnimationOrientation.AsTarget && tile && tile.creature)
        {
            if (_loadedAnimationScale == Vector3.zero)
            {
                _loadedAnimationScale = transform.localScale;
            }
            Vector3 loadedAnimationScale = _loadedAnimationScale;
            // With scaleWithTarget, x is flipped only when the target's facing disagrees with the
            // sign of the world scale and the local scale still has the base sign; without it the
            // animation is mirrored whenever the target faces right.
            if (scaleWithTarget)
            {
                if (tile.creature.creature.isLookingLeft != transform.lossyScale.x < 0f)
                {
                    if (transform.localScale.x < 0f == loadedAnimationScale.x < 0f)
                    {
                        loadedAnimationScale.x = 0f - loadedAnimationScale.x;
                    }
                }
            }
            else if (!tile.creature.creature.isLookingLeft)
            {
                loadedAnimationScale.x = 0f - loadedAnimationScale.x;
            }
            transform.localScale = loadedAnimationScale;
        }
    }
}
