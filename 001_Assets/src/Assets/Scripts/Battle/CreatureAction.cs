/*
 * Base for actions limited by cooldowns and charges. Initialize resets both counters, NewTurn
 * counts the cooldown down, and Consume restarts the cooldown and spends a charge. Availability
 * combines these with the silence flag. Logic first walks the owner next to a distant target
 * through MoveAndAct, which runs the base logic unless the stack died on the way.
 */
using System.Collections;
using RalteNex;
using UnityEngine;

public abstract class CreatureAction : ActionBase
{
	public int initialCooldown;

	public int cooldown;

	public int charges = -1;

	private int _cooldownTurnsLeft;

	/// <summary>
	/// Negative means unlimited: Consume only decrements positive counts and only 0 blocks the
	/// action.
	/// </summary>
	private int _chargesLeft = -1;

	public int cooldownTurnsLeft => _cooldownTurnsLeft;

	public int GetChargesLeft()
	{
		return _chargesLeft;
	}

	public override void Initialize()
	{
		_cooldownTurnsLeft = initialCooldown;
		_chargesLeft = charges;
	}

	public override void NewTurn()
	{
		if (_cooldownTurnsLeft > 0)
			_cooldownTurnsLeft--;
	}

	public override bool Consume()
	{
		_cooldownTurnsLeft = cooldown;
		// With charges 1, one use brings the count to 0 and the action stays unavailable after
		// that.
		if (_chargesLeft > 0)
			_chargesLeft--;
		return true;
	}

	public override bool IsAvailable()
	{
		return base.IsAvailable() && _cooldownTurnsLeft <= 0 && _chargesLeft != 0 && !IsSilenced();
	}

	public override bool WillBeAvailableOnCreatureTurn()
	{
		if (isLocked || _chargesLeft == 0 || IsSilenced())
			return false;
		var stack = owner;
		// A stack that has finished its turn gets one turn of slack, because NewTurn will still
		// decrement. Example: 1 turn left and turn finished gives 1 <= 1, so available.
		return _cooldownTurnsLeft <= (stack && stack.hasFinishedTurn ? 1 : 0);
	}

	public override bool HasAvailabilityDescription()
	{
		return base.HasAvailabilityDescription() || IsSilenced() || _chargesLeft == 0 || _cooldownTurnsLeft > 0;
	}

	public override string GetAvailabilityDescription()
	{
		// Reasons are checked in a fixed order: base reason, silence, no charges, then cooldown.
		var description = base.GetAvailabilityDescription();
		if (description != null)
			return description;
		if (IsSilenced())
			return Localization.GetMessage("Actions.Silenced");
		if (_chargesLeft == 0)
			return Localization.GetMessage("Actions.NoCharges");
		if (_cooldownTurnsLeft > 0)
			return Localization.GetMessageFormat("Actions.Cooldown", _cooldownTurnsLeft);
		return null;
	}

	public virtual string GetDescription(CreatureMetadata creature, CreatureStack stack)
	{
		var damage = GetDamageDisplayInfo();
		// Formats the localized description with the min and max of the display damage.
		return Localization.GetMessageFormat("Actions." + className + ".Description", damage.minValue, damage.maxValue);
	}

	public override IEnumerator Logic(FieldTile target)
	{
		var stack = owner;
		FieldTile from;
		// Moves only when the target is not adjacent, the distance is positive, and a distinct
		// tile to act from exists; otherwise acts in place.
		if (stack && target && !IsNeighbour(stack.tile, target) && GetDistanceToAct(target, out from) > 0 && from && from != stack.tile)
			return MoveAndAct(from, true, target);
		return base.Logic(target);
	}

	protected IEnumerator MoveAndAct(FieldTile to, bool useActionPoints, FieldTile target)
	{
		var stack = owner;
		var move = MoveToTileState.Move(SingletonBehaviour<BattleScene>.current, stack, to, useActionPoints);
		while (move.MoveNext())
			yield return move.Current;
		// Dying during the move cancels the action.
		if (stack.isDead)
			yield break;
		var logic = base.Logic(target);
		while (logic.MoveNext())
			yield return logic.Current;
	}

	protected bool IsSilenced()
	{
		var stack = owner;
		// The default action is never silenced. The object cast compares plain references,
		// bypassing Unity's overloaded equality.
		return stack && stack.creature && (object)stack.creature.defaultAction != this && stack.GetEffectiveAttributes().custom.Bool("silence");
	}

	protected static bool IsNeighbour(FieldTile a, FieldTile b)
	{
		for (var i = 0; i < Utilities.DirectionCount; i++)
		{
			if (a.index + Utilities.Directions[i] == b.index)
				return true;
		}
		return false;
	}
}
