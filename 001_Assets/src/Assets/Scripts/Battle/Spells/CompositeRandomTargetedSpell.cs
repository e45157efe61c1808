/*
 * Spell that ignores the chosen tile and hits up to maxTargets randomly chosen living enemies of
 * the caster. MarkTarget only checks that any enemy exists. Apply refills the list, drops random
 * entries until at most maxTargets remain, and hits each one still alive at full strength through
 * the inherited Hit.
 */
using System.Collections.Generic;
using RalteNex;

namespace BravelandOnline
{
	public class CompositeRandomTargetedSpell : CompositeTargetedSpell
	{
		public int maxTargets = 3;

		private readonly List<CreatureStack> _targets = new List<CreatureStack>();

		public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
		{
			if (retaliation)
				return ActionTargetCheckInfo.None;
			FillEnemies();
			var result = _targets.Count > 0 ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.None;
			// The shared list is cleared after each use, so no stacks are held between calls.
			_targets.Clear();
			return result;
		}

		protected override void Apply(FieldTile target)
		{
			var random = SingletonBehaviour<BattleScene>.current.random;
			FillEnemies();
			while (_targets.Count > maxTargets)
				_targets.RemoveAt(random.Range(0, _targets.Count));
			for (var i = 0; i < _targets.Count; i++)
			{
				if (!_targets[i].isDead)
					Hit(_targets[i].tile, 1f);
			}
			_targets.Clear();
		}

		private void FillEnemies()
		{
			_targets.Clear();
			var scene = SingletonBehaviour<BattleScene>.current;
			for (var i = 0; i < scene.aliveCreatures.Count; i++)
			{
				var stack = scene.aliveCreatures[i];
				if (!stack.isDead && scene.IsEnemy(null, player, stack))
					_targets.Add(stack);
			}
		}
	}
}
