/*
 * Area attack. The victims are the living creature on the target tile, if it is not the owner,
 * plus each living creature among the tiles the target enumerates. Those must be enemies unless
 * hitAllies is set. MarkTarget accepts a tile only when that list would be non-empty and the tile
 * is reachable. Apply deals the main damage on the target tile and GetSplashDamage elsewhere.
 * _victims is a reused buffer, cleared before and after each use.
 */
using System.Collections.Generic;
using RalteNex;

public class ActionWave : LegacyCreatureAction
{
	public ActionDamage damage;

	public ActionEffect[] effects;

	public bool hitAllies;

	private readonly List<CreatureStack> _victims = new List<CreatureStack>();

	public override ActionDamage GetDamageDisplayInfo()
	{
		return damage;
	}

	public override DamageInput GetDamageInput(FieldTile target)
	{
		return damage.CreateDamageInput(1f);
	}

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		var stack = owner;
		if (retaliation || !stack || !target)
			return ActionTargetCheckInfo.None;
		// An empty tile or the owner's own tile may be aimed at; an occupied tile must hold a
		// living stack of the action's target type.
		if (target.creature && target.creature != stack && (target.creature.isDead || !IsTargetType(target.creature)))
			return ActionTargetCheckInfo.None;
		FieldTile from;
		var distance = GetDistanceToAct(target, out from);
		// Distance 0 passes; a positive distance must be below the owner's action points.
		if (distance < 0 || (distance > 0 && distance >= stack.GetActionPoints()))
			return ActionTargetCheckInfo.None;
		_victims.Clear();
		FillVictims(target, _victims);
		var result = _victims.Count > 0 ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.None;
		_victims.Clear();
		return result;
	}

	protected override void Apply(FieldTile target)
	{
		var stack = owner;
		_victims.Clear();
		FillVictims(target, _victims);
		for (var i = 0; i < _victims.Count; i++)
		{
			var victim = _victims[i];
			var chain = CreatureActionExtensions.PreAnimate(effects, victim, animationSequence);
			// The stack on the aimed tile takes damage; the rest take the splash damage, which
			// equals damage unless a subclass overrides it.
			var blow = victim.tile == target ? damage : GetSplashDamage();
			// A zero maxValue skips the hit, but the rolled effects are still applied.
			if (blow.maxValue > 0)
				victim.TakeActionDamage(stack, this, blow, 1f, animationSequence);
			CreatureActionExtensions.Apply(chain, player, victim, stack ? stack.count : 1, animationSequence);
		}
		_victims.Clear();
	}

	protected virtual ActionDamage GetSplashDamage()
	{
		return damage;
	}

	private void FillVictims(FieldTile target, List<CreatureStack> victims)
	{
		var scene = SingletonBehaviour<BattleScene>.current;
		var stack = owner;
		// The aimed tile's creature is added whether enemy or ally; only the surrounding tiles are
		// filtered by side.
		if (target.creature && target.creature != stack && !target.creature.isDead)
			victims.Add(target.creature);
		foreach (FieldTile tile in target)
		{
			var creature = tile.creature;
			if (creature && creature != stack && !creature.isDead && (hitAllies || scene.IsEnemy(stack, player, creature)))
				victims.Add(creature);
		}
	}
}
