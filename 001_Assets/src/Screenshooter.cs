/*
 * Reports isRetina as always false and ignores any value assigned to it.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class Screenshooter : MonoBehaviour
    {
        public static bool isRetina
        {
            get { return false; }
            set { }
        }
    }
}
