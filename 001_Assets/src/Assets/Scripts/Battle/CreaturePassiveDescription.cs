/*
 * Swaps every occurrence of mark in a description for value, but only when the id matches
 * passiveId and both description and mark are non-empty.
 */
using UnityEngine;

public class CreaturePassiveDescription : MonoBehaviour
{
	public string passiveId;

	public string mark = "#VALUE#";

	public string value;

	public string ProcessDescription(string id, string description)
	{
		if (id != passiveId || string.IsNullOrEmpty(description) || string.IsNullOrEmpty(mark))
			return description;

		return description.Replace(mark, value);
	}
}
