using UnityEngine;

/// <summary>
/// A place for one spell of the hero in the spells popup.
/// </summary>
public class SpellsSlotBase : MonoBehaviour
{
	public Spell spell;
}
