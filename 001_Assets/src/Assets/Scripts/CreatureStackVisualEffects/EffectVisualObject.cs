/*
 * Base for spawned effect visuals that EffectVisualFactory starts and stops per stack.
 */
using UnityEngine;
using RalteNex;

public abstract class EffectVisualObject : MonoBehaviour
{
    public abstract void StartVisualization(CreatureStack stack);
    public abstract void StopVisualization(CreatureStack stack);
}
