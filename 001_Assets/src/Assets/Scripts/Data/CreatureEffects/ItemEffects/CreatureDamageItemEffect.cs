/// <summary>
/// Adds a flat percentage to the damage factor of stacks of one creature class on a chosen side.
/// The side field replaces the base class's player-only check.
/// </summary>
public class CreatureDamageItemEffect : ItemEffect
{
    public int value;
    [CreatureType]
    public string creatureType;
    public PlayerSide side;

    /*****************************************************************************/
    public CreatureDamageItemEffect()
    {
    }

    /*****************************************************************************/
    public override bool CanAffect(CreatureStack stack)
    {
        return (stack.player.side == side) &&
            (stack.creature.metadata.className == creatureType);
    }

    /*****************************************************************************/
    public override void Affect(CreatureStack target, CreatureAttributes attributes)
    {
        // Converts percent to a fraction: value 20 adds 0.2 to damageFactor, and several such
        // effects add up.
        attributes.damageFactor += 0.01f * value;
    }
}
