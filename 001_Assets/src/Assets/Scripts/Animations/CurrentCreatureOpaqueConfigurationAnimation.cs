/*
 * On Play, points each listed OpacityAnimation at the opacity component of the battle's current
 * stack creature, so those animations fade whoever is acting now; it finishes immediately and
 * raises no event.
 */
using UnityEngine;

public class CurrentCreatureOpaqueConfigurationAnimation : AnimationBase
{
    public OpacityAnimation[] animations;

    public override string currentEvent => null;

    public override bool isFinished => true;

    public override void Play()
    {
        if (animations != null)
        {
            IPPOpaque opaque = SingletonBehaviour<BattleScene>.current.currentStack.creature.opaque;
            foreach (OpacityAnimation opacityAnimation in animations)
            {
                opacityAnimation.opaque = (Component)opaque;
            }
        }
    }
}
