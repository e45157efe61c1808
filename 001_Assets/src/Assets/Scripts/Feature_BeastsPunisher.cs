/*
 * Multiplies damage dealt to creatures listed in the animals creature group by a fixed factor of
 * 1.5.
 */
using BravelandOnline.Core;
using UnityEngine;

public class BeastsPunisherFeature : CreatureFeature
{
	public float factor
	{
		get { return 1.5f; }
		private set { }
	}

	public override CreatureStackEffect CreateEffect()
	{
        return new Effect(this);
	}

    class Effect : CreatureFeatureEffect<BeastsPunisherFeature>
	{
        public Effect(BeastsPunisherFeature data) : base(data) { }

		public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage)
		{
			if (!target)
            {
                return;
            }
			// The target's className is compared with each entry, and the break applies the factor
			// at most once.
			var animals = Tables.CreatureGroups["animals"];
			for (int i = 0; i < animals.Count; i++)
			{
				var animalClass = animals[i];
				if (target.creature.metadata.className == animalClass)
				{
                    damage.damageFactor *= data.factor;
					break;
				}
			}
		}
	}
}
