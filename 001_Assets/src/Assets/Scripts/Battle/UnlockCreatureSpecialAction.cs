using BravelandOnline.Core;
using UnityEngine;

/// <summary>
/// Keeps a special action of the creature locked until the player reaches a level.
/// </summary>
public class UnlockCreatureSpecialAction : MonoBehaviour
{
	public CreatureAction action;

	public int playerLevel = 1;

	public bool GetIsLocked()
	{
		return Player.current == null || Player.current.level < playerLevel;
	}
}
