/*
 * Empty MonoBehaviour with no fields or logic of its own.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class DungeonIcons : MonoBehaviour
    {
    }
}
