/*
 * Activates only the child for the given league index, waits time in unscaled seconds, then
 * destroys itself.
 */
using System.Collections;
using UnityEngine;

public class LeagueAnimation : MonoBehaviour
{
	public int league;

	public GameObject[] leagues;

	public float time = 2f;

	private IEnumerator Start()
	{
		for (int i = 0; leagues != null && i < leagues.Length; i++)
		{
			if (leagues[i])
			{
				leagues[i].SetActive(i == league);
			}
		}
		for (float t = 0f; t < time; t += Time.unscaledDeltaTime)
		{
			yield return null;
		}
		Destroy(gameObject);
	}
}
