/*
 * Gives a creature a feature whose effect adds one to the cantHeal counter in the custom
 * attributes each time Affect runs.
 */
using UnityEngine;
using RalteNex;
using LitJson;

public class CantHealFeature : CreatureFeature
{
    public override CreatureStackEffect CreateEffect()
    {
        return new Effect();
    }

    class Effect: CreatureFeatureEffect
    {
        public override void Affect(CreatureAttributes attributes)
        {
            attributes.custom["cantHeal"] = (JValue)(((JValue)attributes.custom).Int("cantHeal") + 1);
        }
    }
}
