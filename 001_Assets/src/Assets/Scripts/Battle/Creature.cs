using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The visual creature of a stack: its base attributes and actions, where it looks and which animation it plays.
/// </summary>
public abstract class Creature : MonoBehaviour
{
	public const string IdleAnimation = "e_unit_idle";
	public const string MoveAnimation = "e_unit_move";
	public const string DeadAnimation = "e_unit_dead";

	public CreatureMetadata metadata;

	public CreatureAttributes attributes = new CreatureAttributes();

	public CreatureAction defaultAction;

	public CreatureAction[] specialActions = new CreatureAction[0];

	/// <summary>Waits and defends without showing an animation.</summary>
	public bool hideWaitAndDefend;

	/// <summary>The height of the creature's figure: marks and numbers go over it.</summary>
	public float visualHeight = 60f;

	/// <summary>How fast it walks, in units a second.</summary>
	public float moveSpeed = 200f;

	public PPOpacityController opacityController;

	/// <summary>The part that turns when the creature looks the other way (its own transform when none is given).</summary>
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
		if (defaultAction && defaultAction.IsAvailable())
			yield return defaultAction;

		for (var i = 0; specialActions != null && i < specialActions.Length; ++i)
		{
			if (specialActions[i] && specialActions[i].IsAvailable())
				yield return specialActions[i];
		}
	}

	/// <summary>Whether the creature may walk over a tile: no other stack stands on it and nothing placed there bars it.</summary>
	public bool CanPassThroughTile(FieldTile tile)
	{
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
		scale.x = left ? -Mathf.Abs(scale.x) : Mathf.Abs(scale.x);
		t.localScale = scale;
	}

	/// <summary>Looks at the other side of the field: stacks of the right and of the middle look left.</summary>
	public void LookDefault()
	{
		var player = stack ? stack.player : null;
		if (player)
			Look(player.location == PlayerLocation.Right || player.location == PlayerLocation.Center);
	}

	/// <summary>The idle animation and the one it plays now and then instead.</summary>
	public void SetIdleAnimation(string idle, string rare)
	{
		idleAnimation = string.IsNullOrEmpty(idle) ? IdleAnimation : idle;
		rareIdleAnimation = rare;
		if (!stack || !stack.isDead)
			SetIdle();
	}

	public abstract void SetIdle();

	public abstract void SetMoving();

	public abstract void SetAlive();

	/// <summary>Plays the death, or shows the creature dead at once.</summary>
	public abstract IAnimation SetDead(bool immediate);

	/// <summary>Plays an animation by name once; the creature goes back to idle after it.</summary>
	public abstract IAnimation SetAction(string name);

	/// <summary>The opacity controller the creature's figure follows.</summary>
	public abstract void SetOpacityController(PPOpacityController controller);
}
