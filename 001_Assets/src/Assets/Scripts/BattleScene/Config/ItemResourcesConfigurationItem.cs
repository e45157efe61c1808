namespace BravelandOnline
{
    /// <summary>An item resource of a loot table (its index in Tables.ItemResources) and its weight.</summary>
    public struct ItemResourcesConfigurationItem
    {
        public int itemResourceIndex;
        public int weight;
    }
}
