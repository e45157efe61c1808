/*
 * Component that holds a reference to one spell.
 */
using UnityEngine;

public class SpellsSlotBase : MonoBehaviour
{
	public Spell spell;
}
