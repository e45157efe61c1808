using UnityEngine;

/// <summary>
/// The visual creature of a stack.
/// </summary>
public class Creature : MonoBehaviour
{
	public CreatureStack stack;
}
