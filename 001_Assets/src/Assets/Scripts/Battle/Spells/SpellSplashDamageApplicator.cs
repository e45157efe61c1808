/*
 * Extends a composite spell hit to each creature enumerated from the target tile that is not an
 * enemy of the main victim, hitting it at percentToNeighbours. At the default 0.5, only damage
 * spreads and effects do not.
 */
using RalteNex;

public class SpellSplashDamageApplicator : SpellApplicator
{
	public float percentToNeighbours = 0.5f;

	public override void Apply(BravelandOnline.CompositeTargetedSpell spell, FieldTile target, AnimationSequence animationSequence)
	{
		var scene = SingletonBehaviour<BattleScene>.current;
		var victim = target.creature;
		foreach (FieldTile tile in target)
		{
			var creature = tile.creature;
			if (creature && !creature.isDead && victim && !scene.IsEnemy(victim, null, creature))
				spell.Hit(tile, percentToNeighbours);
		}
	}
}
