using BravelandOnline.Core;
using UnityEngine;

namespace RalteNex
{
    /// <summary>An item picked up and dragged over the screen: it stands for the player's item it carries.</summary>
    public class DraggingObject : MonoBehaviour, IPlayerItemData
    {
    }
}
