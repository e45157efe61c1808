/*
 * Empty MonoBehaviour that Node collects from its children and indexes by object name.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class NodeScript : MonoBehaviour
    {
    }
}
