using UnityEngine;

/// <summary>
/// The damage an attack being aimed would deal a stack, shown over its health bar until the battle clears it.
/// </summary>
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
