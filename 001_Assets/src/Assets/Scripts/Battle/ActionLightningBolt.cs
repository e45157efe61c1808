/*
 * Chain lightning. StartAction fills _chain with up to three stacks. The first is the creature on
 * the target tile. Each later link is a random living enemy within radius of the previous link.
 * The tiles of the second and third links go to the animation sequence. Apply then hits each
 * living link with the damage entry of the same index. _chain and _candidates are kept between
 * calls and reused on each cast.
 */
using System.Collections.Generic;
using RalteNex;

public class ActionLightningBolt : LegacyCreatureAction
{
	public ActionDamage[] damage = new ActionDamage[3];

	public int radius = 2;

	private readonly CreatureStack[] _chain = new CreatureStack[3];

	private readonly List<CreatureStack> _candidates = new List<CreatureStack>();

	public override ActionDamage GetDamageDisplayInfo()
	{
		// An empty damage array falls back to the base display info.
		return damage.Length > 0 ? damage[0] : base.GetDamageDisplayInfo();
	}

	protected override void StartAction(FieldTile target)
	{
		base.StartAction(target);
		// NextLink skips any stack already in _chain, so entries left from the previous cast must
		// be cleared first.
		System.Array.Clear(_chain, 0, _chain.Length);
		_chain[0] = targetTile ? targetTile.creature : null;
		for (var i = 1; i < _chain.Length; i++)
		{
			// Once a link is null, every later link is null too.
			_chain[i] = _chain[i - 1] ? NextLink(_chain[i - 1]) : null;
			var tile = _chain[i] ? _chain[i].tile : null;
			// Extra1 gets the second link's tile and Extra2 the third's; a missing link passes a
			// null tile.
			animationSequence.SetExtra(i == 1 ? ActionExtraParameter.Extra1 : ActionExtraParameter.Extra2, tile);
		}
	}

	protected override void Apply(FieldTile target)
	{
		for (var i = 0; i < _chain.Length && i < damage.Length; i++)
		{
			if (_chain[i] && !_chain[i].isDead)
				_chain[i].TakeActionDamage(owner, this, damage[i], 1f, animationSequence);
		}
	}

	private CreatureStack NextLink(CreatureStack from)
	{
		var scene = SingletonBehaviour<BattleScene>.current;
		_candidates.Clear();
		for (var i = 0; i < scene.aliveCreatures.Count; i++)
		{
			var stack = scene.aliveCreatures[i];
			if (stack.isDead || System.Array.IndexOf(_chain, stack) >= 0 || !scene.IsEnemy(owner, player, stack))
				continue;
			// Distance is measured from the previous link, not from the caster.
			if (scene.GetDistance(from.tile.index, stack.tile.index) <= radius)
				_candidates.Add(stack);
		}
		// Picks uniformly among the candidates with the scene's random source; no candidates ends
		// the chain.
		var result = _candidates.Count > 0 ? _candidates[scene.random.Range(0, _candidates.Count)] : null;
		_candidates.Clear();
		return result;
	}
}
