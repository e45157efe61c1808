/*
 * Holds a reference to the world map and a sprite bundle for attribute rewards.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class WorldMapScript: MonoBehaviour
    {
        public WorldMap map { get; set; }
        public PPSpriteBundle attributeRewardsBundle;
    }
}
