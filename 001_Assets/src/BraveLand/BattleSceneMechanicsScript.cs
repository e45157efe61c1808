/*
 * Gives each creature stack a profession balance effect when the battle scene initializes it. The
 * effect changes the damage factor of hits made with the stack's default action, using a table
 * indexed by the two stacks' professions.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class BattleSceneMechanicsScript : BattleSceneScript
    {
        public override void InitializeCreatureStack(CreatureStack stack)
        {
            stack.AddEffectToList(new BalanceStarFeature());
        }

        private class BalanceStarFeature : CreatureFeatureEffect
        {
            public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage)
            {
                // this.target is the inherited field, not the target parameter. Only the default
                // action of this.target's creature gets the adjustment.
                if (target &&
                    this.target.creature.defaultAction == action)
                {
                    // The row is this.target's profession and the column is the damaged stack's.
                    // The value is a relative change: 0.25 turns a factor of 1.0 into 1.25, -0.5
                    // turns it into 0.5, and Max keeps any result at or above 0. A value of 0
                    // leaves both the factor and the flags untouched.
                    var difference = CreatureMetadata.ProfessionAttackBalance[
                        (int) this.target.creature.metadata.profession,
                        (int) target.creature.metadata.profession
                    ];
                    if (difference != 0)
                    {
                        damage.flags |= ActionDamageFlags.ProfessionBonusFlag;
                        damage.damageFactor = Mathf.Max(0, damage.damageFactor * (1 + difference));
                    }
                }
            }
        }
    }
}
