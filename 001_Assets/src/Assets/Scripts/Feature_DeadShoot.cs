/*
 * Raises damage dealt to targets at a distance from 1 to 3 by a factor of 1.25.
 */
using RalteNex;
using UnityEngine;

public class DeadShootFeature : CreatureFeature
{
	public int range
	{
		get { return 3; }
		private set { }
	}

	public float factor
	{
		get { return 1.25f; }
		private set { }
	}

	public override CreatureStackEffect CreateEffect()
	{
        return new Effect(this);
	}

    class Effect : CreatureFeatureEffect<DeadShootFeature>
	{
        public Effect(DeadShootFeature data) : base(data) { }

        public override void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ActionDamageType type, ref int value)
		{
			if (!target) { return; }
			// Here target is the stack being damaged and this.target is the dealer.
			var distance = SingletonBehaviour<BattleScene>.current.GetDistance(target.tile.index, this.target.tile.index);
			// Distance 0 is excluded. E.g. 10 damage at distance 2 becomes RoundToInt(12.5), which
			// is 12 because Unity rounds halves to even.
			if (distance > 0 && distance <= data.range)
			{
                value = Mathf.RoundToInt(value * data.factor);
			}
		}
	}
}
