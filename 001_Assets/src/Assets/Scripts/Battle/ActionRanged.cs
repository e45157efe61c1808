/*
 * A ranged attack whose targeting, reach and damage depend on whether an enemy stands next to the
 * shooter. UpdateState sets _inProximity, and forces it on when this action is the scene's current
 * retaliation. The other members read that flag through proximity, which either forbids shooting
 * when adjacent, allows it, or switches it to melee targeting of neighbours. Damage is scaled by
 * proximityDamageFactor when adjacent, or halved beyond rangeAccurate. GetDistanceToAct counts the
 * steps to a tile the attack can be made from, using breadth-first searches on a pooled UtilityMap
 * that each search releases before returning.
 */
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

public class ActionRanged : LegacyCreatureAction
{
	public float proximityDamageFactor = 1f;

	public bool canRetailate = true;

	public bool canProvokeRetaliation = true;

	/// <summary>
	/// Damage is halved for targets farther than this distance; a value of 0 or less turns the
	/// check off.
	/// </summary>
	public int rangeAccurate;

	public ActionRangedProximity proximity;

	public ActionDamage damage;

	public ActionEffect[] effects;

	public AnimationBase proximityAnimation;

	[SerializeField]
	private bool _isTouchAttack;

	/// <summary>
	/// Set only by UpdateState, so it keeps its value until the next call.
	/// </summary>
	private bool _inProximity;

	public bool inProximity => _inProximity;

	public override bool isTouchAttack => _isTouchAttack;

	/// <summary>
	/// The proximity factor replaces the range halving instead of stacking with it. For example,
	/// distance 6 with rangeAccurate 4 gives 0.5, but if the shooter is adjacent to an enemy the
	/// factor is proximityDamageFactor. The factor stays 1 unless there is damage and a creature on
	/// the target.
	/// </summary>
	public override DamageInput GetDamageInput(FieldTile target)
	{
		float num = 1f;
		if (damage.maxValue > 0 && target && target.creature)
		{
			if (owner != null && rangeAccurate > 0)
			{
				int distance = SingletonBehaviour<BattleScene>.current.GetDistance(owner.tile.tileX, owner.tile.tileY, target.tileX, target.tileY);
				if (distance > rangeAccurate)
				{
					num = 0.5f;
				}
			}
			if (_inProximity)
			{
				num = proximityDamageFactor;
			}
		}
		return damage.CreateDamageInput(num);
	}

	public override ActionDamage GetDamageDisplayInfo()
	{
		if (damage.maxValue <= 0)
		{
			return base.GetDamageDisplayInfo();
		}
		return damage;
	}

	public override void UpdateState()
	{
		_inProximity = false;
		if (SingletonBehaviour<BattleScene>.current.retaliation == this)
		{
			_inProximity = true;
		}
		else
		{
			if (!(owner != null))
			{
				return;
			}
			// Enumerating the owner's tile walks its neighbours. Hostility is checked in both
			// directions, so a neighbour counts if either side treats the other as an enemy.
			foreach (FieldTile neighbour in owner.tile)
			{
				if (neighbour.creature != null && (SingletonBehaviour<BattleScene>.current.IsEnemy(neighbour.creature, null, owner) || SingletonBehaviour<BattleScene>.current.IsEnemy(owner, null, neighbour.creature)))
				{
					_inProximity = true;
					break;
				}
			}
		}
	}

	public override bool IsAvailable()
	{
		if (!base.IsAvailable())
		{
			return false;
		}
		if (_inProximity && proximity == ActionRangedProximity.Disallowed)
		{
			return false;
		}
		return true;
	}

	public override bool HasAvailabilityDescription()
	{
		if (_inProximity && proximity == ActionRangedProximity.Disallowed)
		{
			return true;
		}
		return base.HasAvailabilityDescription();
	}

	public override string GetAvailabilityDescription()
	{
		// Falls back to a generic unavailable message when the base class gives none.
		return base.GetAvailabilityDescription() ?? RalteNex.Localization.GetMessage("Actions.RangedNotAvailable");
	}

	public override float GetAverageDamage(CreatureStack enemy)
	{
		// Expected damage is the mean of min and max, scaled by 1 + crit% / 200. For example, min
		// 10, max 20 and a 20% crit chance give 15 × 1.1 = 16.5.
		DamageData damageData = CreatureStack.CalculateDamageData(enemy, owner, this, damage);
		float num = 0.5f * (damageData.minValue + damageData.maxValue);
		return (1f + (float)damage.criticalPercent * 0.01f * 0.5f) * num;
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		if (owner == null)
		{
			from = null;
			return -1;
		}
		// The range is unlimited only when range is negative and there is no minimum range.
		bool flag = range >= 0 || rangeMin > 0;
		// With unlimited range and proximity allowed, the creature can act from where it stands,
		// at a distance of 0.
		if (!flag && proximity == ActionRangedProximity.Allowed)
		{
			from = owner.tile;
			return 0;
		}
		int num = GetRangedDistance(tile, flag, out from);
		// A creature with zero speed cannot move, so any position that needs one or more steps
		// counts as unreachable (-1).
		if (num > 0 && owner != null && owner.GetEffectiveAttributes().effectiveSpeed == 0)
		{
			num = -1;
		}
		// With the Melee proximity mode, when no shooting position is found, the method falls back
		// to walking next to the target.
		if (num == -1 && proximity == ActionRangedProximity.Melee)
		{
			num = GetMeleeDistance(tile, out from);
		}
		return num;
	}

	public override IEnumerable<ActionTarget> EnumerateCreatureTargets()
	{
		if (inProximity && proximity == ActionRangedProximity.Disallowed)
		{
			return new ActionTarget[0];
		}
		if (inProximity && proximity == ActionRangedProximity.Melee)
		{
			return EnumerateProximityCreatureTargets();
		}
		return base.EnumerateCreatureTargets();
	}

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		if (retaliation || (_inProximity && proximity == ActionRangedProximity.Melee))
		{
			// The target must be exactly one direction step from the owner; anything else returns
			// None.
			IntVector2 intVector = new IntVector2(target.tileX - owner.tile.tileX, target.tileY - owner.tile.tileY);
			bool flag = false;
			for (int i = 0; i < Utilities.DirectionCount; i++)
			{
				if (intVector == Utilities.Directions[i])
				{
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				return ActionTargetCheckInfo.None;
			}
			if (retaliation)
			{
				// Retaliation returns here without asking the base class. It gives the half marker
				// when the proximity factor is below 1.
				return proximityDamageFactor < 1f ? ActionTargetCheckInfo.ActionHalf : ActionTargetCheckInfo.Action;
			}
		}
		ActionTargetCheckInfo actionTargetCheckInfo = base.MarkTarget(target, retaliation);
		// A valid mark becomes half when a melee-mode proximity attack is weakened, or when the
		// target lies beyond accurate range.
		if (actionTargetCheckInfo == ActionTargetCheckInfo.Action && _inProximity && proximity == ActionRangedProximity.Melee && proximityDamageFactor < 1f)
		{
			return ActionTargetCheckInfo.ActionHalf;
		}
		if (actionTargetCheckInfo == ActionTargetCheckInfo.Action && rangeAccurate > 0)
		{
			int distance = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY);
			if (distance > rangeAccurate)
			{
				actionTargetCheckInfo = ActionTargetCheckInfo.ActionHalf;
			}
		}
		return actionTargetCheckInfo;
	}

	public override bool CanRetaliate()
	{
		return canRetailate;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return canProvokeRetaliation;
	}

	public override void StartWaitingState(WaitingForPlayerActionState state)
	{
		Field field = SingletonBehaviour<BattleScene>.current.field;
		// A perimeter is built only for a bounded range that is smaller than one of the field's
		// dimensions and has no minimum distance.
		if (range > 0 && (range < field.rows || range < field.columns) && rangeMin <= 0)
		{
			state.BuildPerimeter(owner.tile.index, range);
		}
	}

	protected override IAnimation ResolveAnimation()
	{
		if (_inProximity && proximityAnimation != null)
		{
			AnimationBase animation = AnimationBase.GetAnimation(proximityAnimation);
			if (animation != null)
			{
				return animation;
			}
		}
		return base.ResolveAnimation();
	}

	protected override void Apply(FieldTile target)
	{
		CreatureStack creature = target.creature;
		if (!creature)
		{
			return;
		}
		// Effects are pre-animated before the damage is dealt, and the returned chain is applied
		// afterwards.
		ActionEffectApplyData[] chain = CreatureActionExtensions.PreAnimate(effects, creature, animationSequence);
		if (damage.maxValue > 0)
		{
			float num = 1f;
			if (owner != null && rangeAccurate > 0)
			{
				int distance = SingletonBehaviour<BattleScene>.current.GetDistance(owner.tile.tileX, owner.tile.tileY, targetTile.tileX, targetTile.tileY);
				if (distance > rangeAccurate)
				{
					num = 0.5f;
				}
			}
			if (_inProximity)
			{
				num = proximityDamageFactor;
			}
			creature.TakeActionDamage(owner, this, damage, num, animationSequence);
		}
		CreatureActionExtensions.Apply(chain, player, creature, (!(owner != null)) ? 1 : owner.count, animationSequence);
	}

	/// <summary>
	/// A breadth-first search from the owner's tile in which each map value is a step count. When a
	/// neighbour is the target and the current tile is free for the owner, it returns that count
	/// along with the current tile. For example, a target two tiles away is reached from the
	/// adjacent tile at value 1, so the result is 1. If the queue empties, the result is -1 with a
	/// null from.
	/// </summary>
	private int GetMeleeDistance(FieldTile tile, out FieldTile from)
	{
		FieldTile tile2 = owner.tile;
		BattleScene current = SingletonBehaviour<BattleScene>.current;
		UtilityMap utilityMap = current.AcquireUtilityMap();
		utilityMap.map[tile2.tileX, tile2.tileY].marked = true;
		utilityMap.map[tile2.tileX, tile2.tileY].value = 0;
		utilityMap.queue.Enqueue(new IntVector2(tile2.tileX, tile2.tileY));
		while (utilityMap.queue.Count > 0)
		{
			IntVector2 intVector = utilityMap.queue.Dequeue();
			for (int i = 0; i < Utilities.DirectionCount; i++)
			{
				IntVector2 intVector2 = intVector + Utilities.Directions[i];
				FieldTile tileAtIndex = current.field.GetTileAtIndex(intVector2);
				if (tileAtIndex == tile && current.field.GetTileAtIndex(intVector).IsFreeFor(owner))
				{
					int value = utilityMap.map[intVector.x, intVector.y].value;
					current.ReleaseUtilityMap(utilityMap);
					from = current.field.GetTileAtIndex(intVector);
					return value;
				}
				// The search only expands into existing, unmarked tiles the creature can pass
				// through.
				if (!(tileAtIndex == null) && !utilityMap.map[intVector2.x, intVector2.y].marked && owner.creature.CanPassThroughTile(tileAtIndex))
				{
					utilityMap.map[intVector2.x, intVector2.y].marked = true;
					utilityMap.map[intVector2.x, intVector2.y].value = utilityMap.map[intVector.x, intVector.y].value + 1;
					utilityMap.queue.Enqueue(intVector2);
				}
			}
		}
		current.ReleaseUtilityMap(utilityMap);
		from = null;
		return -1;
	}

	/// <summary>
	/// Works in three phases. First, a search out from the target labels each tile at grid distance
	/// d with -(d + 2), without looking at obstacles. Next, tiles next to living creatures of other
	/// players are overwritten with -1 unless proximity is Allowed. Last, a search from the owner
	/// finds the nearest free tile whose label is within rangeMin..range, or is unlabeled when
	/// range is unlimited.
	/// </summary>
	private int GetRangedDistance(FieldTile tile, bool checkRange, out FieldTile from)
	{
		BattleScene current = SingletonBehaviour<BattleScene>.current;
		UtilityMap utilityMap = current.AcquireUtilityMap();
		if (checkRange)
		{
			// The target itself is distance 0, stored as -2.
			utilityMap.map[tile.tileX, tile.tileY].value = -2;
			if (rangeMin > 1 || range >= 1)
			{
				utilityMap.queue.Enqueue(new IntVector2(tile.tileX, tile.tileY));
			}
			while (utilityMap.queue.Count > 0)
			{
				IntVector2 intVector = utilityMap.queue.Dequeue();
				// Decodes the dequeued tile's distance and adds 1: a value of -5 (distance 3)
				// gives 4 for its neighbours.
				int num = (0 - utilityMap.map[intVector.x, intVector.y].value - 2) + 1;
				for (int i = 0; i < Utilities.DirectionCount; i++)
				{
					IntVector2 item = intVector + Utilities.Directions[i];
					FieldTile tileAtIndex = current.field.GetTileAtIndex(item);
					// Only tiles without a negative label are written, so each tile keeps the
					// first, shortest distance.
					if (tileAtIndex != null && !(utilityMap.map[item.x, item.y].value < 0))
					{
						utilityMap.map[item.x, item.y].value = 0 - num - 2;
						// Labeling continues outward while either limit still needs the next ring.
						// With range 3, tiles out to distance 3 are labeled. With only rangeMin 3,
						// labeling stops at distance 2, and any unlabeled tile counts as far
						// enough.
						if (rangeMin > num + 1 || range >= num + 1)
						{
							utilityMap.queue.Enqueue(item);
						}
					}
				}
			}
		}
		if (proximity != ActionRangedProximity.Allowed)
		{
			foreach (CreatureStack totalCreature in current.totalCreatures)
			{
				if (totalCreature.isDead || totalCreature.player == owner.player)
				{
					continue;
				}
				IntVector2 creaturePosition = new IntVector2(totalCreature.tile.tileX, totalCreature.tile.tileY);
				for (int j = 0; j < Utilities.DirectionCount; j++)
				{
					IntVector2 item2 = creaturePosition + Utilities.Directions[j];
					FieldTile tileAtIndex2 = current.field.GetTileAtIndex(item2);
					if (!(tileAtIndex2 == null))
					{
						// A value of -1 fails both checks below, so tiles next to enemies, the
						// target included, can't be used to shoot from.
						utilityMap.map[item2.x, item2.y].value = -1;
					}
				}
			}
		}
		FieldTile tile2 = owner.tile;
		int num2 = utilityMap.map[tile2.tileX, tile2.tileY].value;
		int result = -1;
		// The owner's own tile already qualifies, so no movement is needed.
		if (range < 0 && num2 >= 0)
		{
			from = tile2;
			result = 0;
		}
		else if (num2 < -1 && -num2 - 2 >= rangeMin)
		{
			from = tile2;
			result = 0;
		}
		else
		{
			from = null;
			utilityMap.map[tile2.tileX, tile2.tileY].marked = true;
			utilityMap.map[tile2.tileX, tile2.tileY].value = 0;
			utilityMap.queue.Enqueue(new IntVector2(tile2.tileX, tile2.tileY));
			// Example: with range 3 and a tile three steps from the target labeled -5, the check
			// -(-5) - 2 = 3 >= rangeMin passes. If that tile lies two steps from the owner and is
			// free, the result is 2.
			while (result == -1 && utilityMap.queue.Count > 0)
			{
				IntVector2 intVector2 = utilityMap.queue.Dequeue();
				for (int k = 0; k < Utilities.DirectionCount; k++)
				{
					IntVector2 item3 = intVector2 + Utilities.Directions[k];
					FieldTile tileAtIndex3 = current.field.GetTileAtIndex(item3);
					if (!(tileAtIndex3 == null) && !utilityMap.map[item3.x, item3.y].marked && owner.creature.CanPassThroughTile(tileAtIndex3))
					{
						num2 = utilityMap.map[item3.x, item3.y].value;
						if (range < 0 && num2 >= 0 && tileAtIndex3.IsFreeFor(owner))
						{
							result = utilityMap.map[intVector2.x, intVector2.y].value + 1;
							from = tileAtIndex3;
							break;
						}
						if (num2 < -1 && -num2 - 2 >= rangeMin && tileAtIndex3.IsFreeFor(owner))
						{
							result = utilityMap.map[intVector2.x, intVector2.y].value + 1;
							from = tileAtIndex3;
							break;
						}
						// A tile that fails the checks is overwritten with its step count, which
						// is safe because marked tiles are never checked again.
						utilityMap.map[item3.x, item3.y].marked = true;
						utilityMap.map[item3.x, item3.y].value = utilityMap.map[intVector2.x, intVector2.y].value + 1;
						utilityMap.queue.Enqueue(item3);
					}
				}
			}
		}
		current.ReleaseUtilityMap(utilityMap);
		return result;
	}

	/// <summary>
	/// Yields neighbours holding a creature that matches the target type, each one to be hit from
	/// the owner's current tile at distance 0.
	/// </summary>
	private IEnumerable<ActionTarget> EnumerateProximityCreatureTargets()
	{
		foreach (FieldTile tile in owner.tile)
		{
			if (tile.creature == null)
			{
				continue;
			}
			if (targetType == ActionTargetType.AnyCreature || (targetType == ActionTargetType.Ally && SingletonBehaviour<BattleScene>.current.IsAlly(owner, player, tile.creature)) || (targetType == ActionTargetType.Enemy && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, player, tile.creature)))
			{
				yield return new ActionTarget
				{
					stack = tile.creature,
					distanceToAct = 0,
					positionToAct = owner.tile
				};
			}
		}
	}
}
