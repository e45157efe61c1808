/*
 * Turns a scene object carrying a Creature into a CreatureStack. A new GameObject at the given
 * position gets the stack, the creature is reparented under it at local origin, and the player
 * registers the stack.
 */
using UnityEngine;

public class CreatureStackBuilderBase : MonoBehaviour
{
    public int count = 1;

    public virtual CreatureStack Build(BattlePlayerBase player)
    {
        var stack = CreateStack(player, GetComponent<Creature>(), count, transform.position);
        // Only this builder component is removed, so the creature's own object lives on under the
        // new stack.
        Destroy(this);
        return stack;
    }

    public static CreatureStack CreateStack(BattlePlayerBase player, Creature creature, int count, Vector3 position)
    {
        var stackObject = new GameObject(creature.metadata.className);
        stackObject.transform.position = position;

        var stack = stackObject.AddComponent<CreatureStack>();
        creature.transform.SetParent(stackObject.transform, false);
        creature.transform.localPosition = Vector3.zero;

        // A count of zero or less still yields a stack of one.
        stack.count = Mathf.Max(1, count);
        player.AddCreature(stack);
        return stack;
    }
}
