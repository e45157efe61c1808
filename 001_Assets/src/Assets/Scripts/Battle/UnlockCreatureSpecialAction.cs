/*
 * Locks a creature action until the current player reaches playerLevel. Having no current player
 * counts as locked.
 */
using BravelandOnline.Core;
using UnityEngine;

public class UnlockCreatureSpecialAction : MonoBehaviour
{
	public CreatureAction action;

	public int playerLevel = 1;

	public bool GetIsLocked()
	{
		return Player.current == null || Player.current.level < playerLevel;
	}
}
