using UnityEngine;

/// <summary>
/// The description of a creature kind, with the creature it makes.
/// </summary>
public class CreatureMetadata : MonoBehaviour
{
	public Creature creature;
}
