using UnityEngine;

/// <summary>
/// A stack of creatures of one kind fighting on the battle field.
/// </summary>
public class CreatureStack : MonoBehaviour
{
}
