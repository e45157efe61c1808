/*
 * Spawns a prototype visual under a creature when an effect starts and returns the instance as the
 * cookie; StopVisualization casts that cookie back and stops it.
 */
using UnityEngine;
using RalteNex;

public class EffectVisualFactory : CreatureStackEffectVisual
{
    public EffectVisualObject prototype;
    public bool onTop;
    
    public override object StartVisualization(CreatureStack stack)
    {
        var parent = stack.creature.transform;
        var position = Vector3.zero;
        if (onTop)
        {
            position.y += stack.creature.visualHeight;
        }
        // The transform is reset after parenting so the prototype's own offsets don't carry over.
        var obj = Instantiate(prototype,  parent);
        obj.transform.localRotation = Quaternion.identity;
        obj.transform.localPosition = position;
        obj.transform.localScale = Vector3.one;
        obj.StartVisualization(stack);
        return obj;
    }

    public override void StopVisualization(object cookie, CreatureStack stack)
    {
        var obj = cookie as EffectVisualObject;
        if (obj != null)
        {
            obj.StopVisualization(stack);
        }
    }

    public override bool OnTop()
    {
        return onTop;
    }
}
