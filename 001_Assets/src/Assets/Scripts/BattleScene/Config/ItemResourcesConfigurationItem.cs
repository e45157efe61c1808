/*
 * Pairs an item resource index with a weight.
 */
namespace BravelandOnline
{
    public struct ItemResourcesConfigurationItem
    {
        public int itemResourceIndex;
        public int weight;
    }
}
