/*
 * Chest kinds, stored as ints in ChestOperation JSON so their order matters, and result popup
 * kinds.
 */
namespace BravelandOnline.Core
{
    public enum ChestType
    {
        Free,
        Normal,
        Premium,
        PremiumSmall,
        PremiumWithLegend,
        Duel,
    }

    public enum ChestResultType
    {
        Chest,
        Parcel,
        Reward,
    }
}
