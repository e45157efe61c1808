/*
 * Gives a creature a feature whose effect adds one to the alwaysRetaliate counter in the custom
 * attributes each time Affect runs.
 */
using UnityEngine;
using RalteNex;
using LitJson;

public class AlwaysRetaliateFeature : CreatureFeature
{
    public override CreatureStackEffect CreateEffect()
    {
        return new Effect();
    }

    class Effect: CreatureFeatureEffect
    {
        public override void Affect(CreatureAttributes attributes)
        {
            attributes.custom["alwaysRetaliate"] = (JValue)(((JValue)attributes.custom).Int("alwaysRetaliate") + 1);
        }
    }
}
