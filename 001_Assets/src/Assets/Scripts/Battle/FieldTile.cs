using UnityEngine;

/// <summary>
/// A tile of the battle field, and the creature stack standing on it.
/// </summary>
public class FieldTile : MonoBehaviour
{
	public CreatureStack creature;
}
