using UnityEngine;

namespace BravelandOnline
{
    /// <summary>An object under a node that the map's script finds by its name.</summary>
    public class NodeScript : MonoBehaviour
    {
    }
}
