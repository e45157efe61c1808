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

    /// <summary>Where the results a result popup shows come from.</summary>
    public enum ChestResultType
    {
        Chest,
        Parcel,
        Reward,
    }
}
