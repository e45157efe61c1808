/*
 * Gives a creature a feature whose effect adds one to the cantMove counter in its custom
 * attributes; EvasionFeature checks cantMove to block evasion.
 */
using UnityEngine;
using RalteNex;
using LitJson;

public class ImmovableFeature : CreatureFeature
{
    public override CreatureStackEffect CreateEffect()
    {
        return new Effect();
    }

    class Effect: CreatureFeatureEffect
    {
        public override void Affect(CreatureAttributes attributes)
        {
            attributes.custom["cantMove"] = (JValue)(((JValue)attributes.custom).Int("cantMove") + 1);
        }
    }
}
