/*
 * Line charge. Logic finds which grid direction leads from the owner to the target, stores it in
 * _direction and moves the owner onto the target tile. Apply then sweeps up to count tiles beyond
 * the landing tile in that direction. Apply reads _direction, so it depends on Logic having found
 * the line first.
 */
using System.Collections;
using RalteNex;

public class ActionTargetedBarbarian : TargetedCreatureAction
{
	public int count = 2;

	public ActionDamage damage;

	private int _direction;

	public override ActionDamage GetDamageDisplayInfo()
	{
		return damage;
	}

	public override DamageInput GetDamageInput(FieldTile target)
	{
		return damage.CreateDamageInput(1f);
	}

	public override IEnumerator Logic(FieldTile target)
	{
		var stack = owner;
		int steps;
		// With no straight line to the target, the action ends without moving.
		if (!stack || !ActionTargetingBarbarian.FindLine(stack.tile, target, out _direction, out steps))
			yield break;
		// The target tile is both the move destination and the action target, and useActionPoints
		// is false.
		var logic = MoveAndAct(target, false, target);
		while (logic.MoveNext())
			yield return logic.Current;
	}

	protected override void Apply(FieldTile target)
	{
		var scene = SingletonBehaviour<BattleScene>.current;
		var position = target.index;
		for (var i = 0; i < count; i++)
		{
			position += Utilities.Directions[_direction];
			var tile = scene.field.GetTileAtIndex(position);
			// The sweep stops at the field edge.
			if (tile == null)
				break;
			var creature = tile.creature;
			// Damage falls off with distance: factor 1 on the first tile, 1/2 on the second, 1/3
			// on the third. Allies in the path are skipped but do not stop the sweep.
			if (creature && !creature.isDead && creature != owner && scene.IsEnemy(owner, player, creature))
				creature.TakeActionDamage(owner, this, damage, 1f / (i + 1), animationSequence);
		}
	}
}
