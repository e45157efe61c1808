/// <summary>
/// Adds a flat amount to the physical defense, magical defense, or both, of stacks of one creature
/// class on a chosen side.
/// </summary>
public class CreatureDefenseItemEffect : ItemEffect
{
    /// <summary>
    /// Physical or Magical picks one defense; Unknown raises both.
    /// </summary>
    public CreatureDefenseItemEffectType type;
    public int value;
    [CreatureType]
    public string creatureType;
    public PlayerSide side;

    /*****************************************************************************/
    public CreatureDefenseItemEffect()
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
        // The two checks are independent rather than else-if, which lets Unknown fall into both
        // branches. Value 5 with Unknown adds 5 to each defense.
        if (type == CreatureDefenseItemEffectType.Unknown ||
            type == CreatureDefenseItemEffectType.Physical)
        {
            attributes.physicalDefense += value;
        }

        if (type == CreatureDefenseItemEffectType.Unknown ||
            type == CreatureDefenseItemEffectType.Magical)
        {
            attributes.magicalDefense += value;
        }
    }
}
