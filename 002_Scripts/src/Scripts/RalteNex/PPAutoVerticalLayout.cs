/*
 * Stacks the children downward every frame, one spacing apart; for example, spacing 2 puts the
 * third child at y -4.
 */
using UnityEngine;

public class PPAutoVerticalLayout : MonoBehaviour
{
	public float spacing;

	private void LateUpdate()
	{
		for (var i = 0; i < transform.childCount; ++i)
			transform.GetChild(i).localPosition = new Vector3(0f, -i * spacing, 0f);
	}
}
