/*
 * An empty component that only implements IPlayerItemData, adding no members.
 */
using BravelandOnline.Core;
using UnityEngine;

namespace RalteNex
{
    public class DraggingObject : MonoBehaviour, IPlayerItemData
    {
    }
}
