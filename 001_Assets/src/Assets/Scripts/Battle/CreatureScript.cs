/*
 * Base for creature behaviours that find their Creature among parents and can react when
 * CreatureStack starts a new turn.
 */
using UnityEngine;

public abstract class CreatureScript : MonoBehaviour
{
	public Creature creature
	{
		get { return gameObject.GetComponentInParent<Creature>(); }
	}

	public virtual void OnNewTurn()
	{
	}
}
