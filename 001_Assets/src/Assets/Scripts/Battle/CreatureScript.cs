using UnityEngine;

/// <summary>
/// A script on a creature's view that its stack calls as the battle goes (each new round).
/// </summary>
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
