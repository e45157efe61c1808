/*
 * Marks an object as a world map overlay, with a flag telling whether it is a background one.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class WorldMapOverlay: MonoBehaviour
    {
        public bool background;
    }
}
