/*
 * Base for creature features used as effect builders: subclasses supply CreateEffect, every stack
 * passes CanAffect, and no cookie is created.
 */
using UnityEngine;
using RalteNex;

public abstract class CreatureFeature : CreatureScript, ICreatureStackEffectBuilder
{
    public abstract CreatureStackEffect CreateEffect();

    bool ICreatureStackEffectBuilder.CanAffect(CreatureStack stack)
    {
        return true;
    }

    CreatureStackEffectCookie ICreatureStackEffectBuilder.CreateEffectCookie()
    {
        return null;
    }
}
