/// <summary>
/// Makes stacks of one creature class take a percentage more damage per hit. By default these are
/// stacks on the enemy side.
/// </summary>
public class CreatureDamageWeaknessItemEffect : ItemEffect
{
    public int value;
    [CreatureType]
    public string creatureType;
    /// <summary>
    /// Defaults to Enemy, so the weakness lands on opposing stacks unless set otherwise.
    /// </summary>
    public PlayerSide side = PlayerSide.Enemy;

    /*****************************************************************************/
    public CreatureDamageWeaknessItemEffect()
    {
    }

    /*****************************************************************************/
    public override bool CanAffect(CreatureStack stack)
    {
        return (stack.player.side == side) &&
            (stack.creature.metadata.className == creatureType);
    }

    /*****************************************************************************/
    public override void AffectTakenDamageValue(CreatureStack source, ActionBase action, bool critical, ref int value)
    {
        // Zero and negative values pass through unchanged.
        if (value > 0)
        {
            // Integer arithmetic truncates: 150 taken with value 25 gives 18750 / 100 = 187.
            value = value * (100 + this.value) / 100;
        }
    }
}
