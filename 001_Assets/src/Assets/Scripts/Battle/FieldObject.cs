using UnityEngine;

namespace BravelandOnline.Field
{
	/// <summary>
	/// An object placed on a tile of the battle field.
	/// </summary>
	public class FieldObject : MonoBehaviour
	{
		public FieldTile tile;
	}
}
