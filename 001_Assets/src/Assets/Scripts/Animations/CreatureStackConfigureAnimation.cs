/*
 * Wraps another animation like CreatureStackAnimation, but ownerSource and targetSource choose
 * where its owner and target come from: the given owner or target, the other of the two, the
 * battle's current stack, an extra parameter of the animation sequence, or nothing. SetOwner,
 * SetTarget and SetAnimationSequence each handle only the sources that fit what they receive, and
 * pass the result through SetOwnerInternal and SetTargetInternal, which forward to the wrapped
 * animation and then place and mirror it.
 */
using FTRuntime;
using UnityEngine;

public class CreatureStackConfigureAnimation : AnimationBase
{
	public CreatureStackAnimationLocation location;

	public CreatureStackAnimationOrientation orientation;

	public bool preserveZ;

	public float zOffset;

	public AnimationBase animation;

	private AnimationBase _loadedAnimation;

	private Vector3 _loadedAnimationScale;

	/// <summary>
	/// Defaults keep the ordinary mapping: owner from SetOwner, target from SetTarget.
	/// </summary>
	public CreatureStackAnimationConfigureSource ownerSource = CreatureStackAnimationConfigureSource.Owner;

	public CreatureStackAnimationConfigureSource targetSource = CreatureStackAnimationConfigureSource.Target;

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
		// Extra sources are resolved here, before the sequence is forwarded, so the wrapped
		// animation already has its owner and target when it receives the sequence.
		if (ownerSource == CreatureStackAnimationConfigureSource.Extra1)
		{
			SetOwnerInternal(Utilities.AsCreatureStack(animationSequence.GetExtra(ActionExtraParameter.Extra1)));
		}
		else if (ownerSource == CreatureStackAnimationConfigureSource.Extra2)
		{
			SetOwnerInternal(Utilities.AsCreatureStack(animationSequence.GetExtra(ActionExtraParameter.Extra2)));
		}
		if (targetSource == CreatureStackAnimationConfigureSource.Extra1)
		{
			SetTargetInternal(Utilities.AsFieldTile(animationSequence.GetExtra(ActionExtraParameter.Extra1)));
		}
		else if (targetSource == CreatureStackAnimationConfigureSource.Extra2)
		{
			SetTargetInternal(Utilities.AsFieldTile(animationSequence.GetExtra(ActionExtraParameter.Extra2)));
		}
		loadedAnimation.SetAnimationSequence(animationSequence);
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		loadedAnimation.ReleaseAnimationSequence(animationSequence);
	}

	public override void SetOwner(CreatureStack stack)
	{
		// Only the Owner, No and CurrentStack owner sources act here; Extra sources wait for
		// SetAnimationSequence and Target waits for SetTarget.
		if (ownerSource == CreatureStackAnimationConfigureSource.Owner)
		{
			SetOwnerInternal(stack);
		}
		else if (ownerSource == CreatureStackAnimationConfigureSource.No)
		{
			SetOwnerInternal(null);
		}
		else if (ownerSource == CreatureStackAnimationConfigureSource.CurrentStack)
		{
			SetOwnerInternal(SingletonBehaviour<BattleScene>.current.currentStack);
		}
		if (targetSource == CreatureStackAnimationConfigureSource.Owner)
		{
			// An Owner target source makes the owner's own tile the target, or null when there is
			// no owner.
			SetTargetInternal(stack ? stack.tile : null);
		}
	}

	public override void SetTarget(FieldTile tile)
	{
		if (targetSource == CreatureStackAnimationConfigureSource.Target)
		{
			SetTargetInternal(tile);
		}
		else if (targetSource == CreatureStackAnimationConfigureSource.No)
		{
			SetTargetInternal(null);
		}
		else if (targetSource == CreatureStackAnimationConfigureSource.CurrentStack)
		{
			SetTargetInternal(SingletonBehaviour<BattleScene>.current.currentStack ? SingletonBehaviour<BattleScene>.current.currentStack.tile : null);
		}
		if (ownerSource == CreatureStackAnimationConfigureSource.Target)
		{
			// A Target owner source takes the creature standing on the tile, or null when the tile
			// is null.
			SetOwnerInternal(tile ? tile.creature : null);
		}
	}

	/// <summary>
	/// Forwards the owner, then for AsOwner orientation mirrors the base scale when the owner looks
	/// left; a null stack is still forwarded but leaves the scale alone.
	/// </summary>
	private void SetOwnerInternal(CreatureStack stack)
	{
		loadedAnimation.SetOwner(stack);
		if (stack && orientation == CreatureStackAnimationOrientation.AsOwner)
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

	private void SetTargetInternal(FieldTile tile)
	{
		loadedAnimation.SetTarget(tile);
		// A null tile is still forwarded so the wrapped animation loses its target, but no
		// placement is done.
		if (!tile)
		{
			return;
		}
		Transform transform = loadedAnimation.transform;
		// Creature position when the tile is occupied, otherwise the tile position with a depth
		// derived from its y; then the optional top offset and preserveZ or zOffset.
		Vector3 position = (tile.creature != null) ? tile.creature.creature.transform.position : tile.transform.position;
		if (!tile.creature)
		{
			position.z = tile.field.GetZForY(position.y);
		}
		if (location == CreatureStackAnimationLocation.Top && tile.creature != null)
		{
			position.y += tile.creature.creature.visualHeight;
		}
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
			// Base scale is captured once and shared with SetOwnerInternal, with Vector3.zero
			// meaning not yet captured.
			if (_loadedAnimationScale == Vector3.zero)
			{
				_loadedAnimationScale = transform.localScale;
			}
			Vector3 loadedAnimationScale = _loadedAnimationScale;
			// Unlike the owner rule, the base scale is mirrored when the target faces right.
			if (!tile.creature.creature.isLookingLeft)
			{
				loadedAnimationScale.x = 0f - loadedAnimationScale.x;
			}
			transform.localScale = loadedAnimationScale;
		}
	}
}
