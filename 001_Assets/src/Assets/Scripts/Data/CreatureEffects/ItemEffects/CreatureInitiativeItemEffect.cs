/// <summary>
/// Adds a flat initiative bonus to stacks of one creature class on a chosen side.
/// </summary>
public class CreatureInitiativeItemEffect : ItemEffect
{
    public int value;
    [CreatureType]
    public string creatureType;
    public PlayerSide side;

    /*****************************************************************************/
    public CreatureInitiativeItemEffect()
    {
    }

    /*****************************************************************************/
    public override bool CanAffect(CreatureStack stack)
    {
        // Replaces the base player-only check, so side alone chooses whose stacks qualify, and
        // className must match exactly.
        return (stack.player.side == side) &&
            (stack.creature.metadata.className == creatureType);
    }

    /*****************************************************************************/
    public override void Affect(CreatureStack target, CreatureAttributes attributes)
    {
        // Flat and signed; negative values lower initiative.
        attributes.initiative += value;
    }
}
