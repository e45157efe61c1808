/*
 * Empties the optional label and deactivates the indicator's object.
 */
using UnityEngine;

public class CreatureStackDamageIndicator : MonoBehaviour
{
	public PPTextLabel label;

	public void Clear()
	{
		if (label)
			label.text = string.Empty;
		gameObject.SetActive(false);
	}
}
