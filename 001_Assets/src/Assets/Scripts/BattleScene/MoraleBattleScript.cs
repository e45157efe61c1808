/*
 * Gives each of the player's own stacks that has positive morale an extra 5 critical percent on
 * the creature's default attack. InitializeCreatureStack reads the morale stored for the stack's
 * original index and attaches a MoraleFeature effect when that morale is above zero.
 */
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
    public class MoraleBattleScript : BattleSceneScript
    {
        public override void InitializeCreatureStack(CreatureStack stack)
        {
            // Skips stacks on other sides and stacks with no original index, because the morale
            // lookup needs that index.
            if (stack.player.side != PlayerSide.Player || !stack.originalIndex.HasValue)
            {
                return;
            }

            int moral;
            Player.current.GetPickedUnit(stack.originalIndex.Value, out moral);

            if (moral > 0)
            {
                stack.AddEffectToList(new MoraleFeature());
            }
        }

        private class MoraleFeature : CreatureFeatureEffect
        {
            public override void AffectDealtDamage(
                ActionBase action, CreatureStack target, ref DamageInput damage)
            {
                // Only the default action of the effect's target creature gets the bonus; special
                // actions are left unchanged.
                if (action != this.target.creature.defaultAction)
                {
                    return;
                }

                damage.criticalPercent += 5;
            }
        }
    }
}
