using UnityEngine;

namespace BravelandOnline
{
    /// <summary>The marks shown over a dungeon's node on the world map.</summary>
    public class DungeonIcons : MonoBehaviour
    {
    }
}
