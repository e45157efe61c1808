/*
 * A component that holds a field tile reference, which is set from outside.
 */
using UnityEngine;

namespace BravelandOnline.Field
{
	public class FieldObject : MonoBehaviour
	{
		public FieldTile tile;
	}
}
