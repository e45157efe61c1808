using UnityEngine;

/// <summary>
/// A creature placed in a battle scene under an army's object: the stack it starts the battle as.
/// </summary>
public class CreatureStackBuilderBase : MonoBehaviour
{
    public int count = 1;

    public virtual CreatureStack Build(BattlePlayerBase player)
    {
        var stack = CreateStack(player, GetComponent<Creature>(), count, transform.position);
        Destroy(this);
        return stack;
    }

    /// <summary>A stack object named by the creature's class, holding the creature, in the player's army.</summary>
    public static CreatureStack CreateStack(BattlePlayerBase player, Creature creature, int count, Vector3 position)
    {
        var stackObject = new GameObject(creature.metadata.className);
        stackObject.transform.position = position;

        var stack = stackObject.AddComponent<CreatureStack>();
        creature.transform.SetParent(stackObject.transform, false);
        creature.transform.localPosition = Vector3.zero;

        stack.count = Mathf.Max(1, count);
        player.AddCreature(stack);
        return stack;
    }
}
