/*
 * Field creature view. It holds a creature's metadata, base attributes and actions, links back to
 * its stack, and decides facing, passability and which actions are usable now; subclasses supply
 * the animation changes. Facing flips the x scale of visual, or of the object itself when visual
 * is unset. SetIdleAnimation stores the idle names that subclasses read when idling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class Creature : MonoBehaviour
{
	public const string IdleAnimation = "e_unit_idle";
	public const string MoveAnimation = "e_unit_move";
	public const string DeadAnimation = "e_unit_dead";

	public CreatureMetadata metadata;

	public CreatureAttributes attributes = new CreatureAttributes();

	public CreatureAction defaultAction;

	/// <summary>
	/// Starts empty; EnumerateAvailableActions also tolerates a null array and null entries.
	/// </summary>
	public CreatureAction[] specialActions = new CreatureAction[0];

	public bool hideWaitAndDefend;

	public float visualHeight = 60f;

	public float moveSpeed = 200f;

	public PPOpacityController opacityController;

	public Transform visual;

	[NonSerialized]
	public CreatureStack stack;

	protected string idleAnimation = IdleAnimation;

	protected string rareIdleAnimation;

	public bool isLookingLeft { get; private set; }

	public bool isShooter
	{
		get { return defaultAction is ActionRanged; }
	}

	public IPPOpaque opaque
	{
		get { return opacityController; }
	}

	public CreatureAction GetDefaultAction()
	{
		return defaultAction;
	}

	public IEnumerable<CreatureAction> EnumerateAvailableActions()
	{
		// The default action comes first, then the special actions in array order; unavailable
		// ones are skipped.
		if (defaultAction && defaultAction.IsAvailable())
			yield return defaultAction;

		for (var i = 0; specialActions != null && i < specialActions.Length; ++i)
		{
			if (specialActions[i] && specialActions[i].IsAvailable())
				yield return specialActions[i];
		}
	}

	public bool CanPassThroughTile(FieldTile tile)
	{
		// A null tile or one holding another stack blocks; this creature's own stack does not
		// block itself. Any non-passable placeable also blocks.
		if (tile == null || (tile.creature && tile.creature != stack))
			return false;

		for (var i = 0; i < tile.placeables.Count; ++i)
		{
			if (tile.placeables[i] && !tile.placeables[i].isPassable)
				return false;
		}

		return true;
	}

	public void Look(bool left)
	{
		isLookingLeft = left;
		var t = visual ? visual : transform;
		var scale = t.localScale;
		// Only the sign of x changes, so repeated calls keep the same facing instead of toggling.
		scale.x = left ? -Mathf.Abs(scale.x) : Mathf.Abs(scale.x);
		t.localScale = scale;
	}

	public void LookDefault()
	{
		var player = stack ? stack.player : null;
		// Players placed right or center face left; with no stack or player the facing is left as
		// is.
		if (player)
			Look(player.location == PlayerLocation.Right || player.location == PlayerLocation.Center);
	}

	public void SetIdleAnimation(string idle, string rare)
	{
		// A null or empty idle restores the default idle animation.
		idleAnimation = string.IsNullOrEmpty(idle) ? IdleAnimation : idle;
		rareIdleAnimation = rare;
		// A dead stack keeps its death pose; a creature with no stack is switched to idle at once.
		if (!stack || !stack.isDead)
			SetIdle();
	}

	public abstract void SetIdle();

	public abstract void SetMoving();

	public abstract void SetAlive();

	public abstract IAnimation SetDead(bool immediate);

	public abstract IAnimation SetAction(string name);

	public abstract void SetOpacityController(PPOpacityController controller);
}
