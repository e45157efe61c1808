using UnityEngine;

namespace BravelandOnline
{
    /// <summary>An object under a node that the map's script finds by its name (WorldMap.FindScript) to work with.</summary>
    public class NodeScript : MonoBehaviour
    {
    }
}
