/*
 * Overlay that CreatureStack drives for one stack: count label, health bar, order label,
 * current-turn mark and positive or negative effect marks. Each reference is optional and skipped
 * when unassigned.
 */
using UnityEngine;

public class CreatureStackIndication : MonoBehaviour
{
	public PPTextLabel countLabel;

	public PPTextLabel orderLabel;

	public GameObject bar;

	public Transform barFill;

	public GameObject positiveMark;

	public GameObject negativeMark;

	public GameObject currentMark;

	public CreatureStackDamageIndicator damageIndicator;

	public void Refresh(int count, float health)
	{
		if (countLabel)
			countLabel.text = count.ToString();
		if (barFill)
			barFill.localScale = new Vector3(Mathf.Clamp01(health), 1f, 1f);
	}

	public void SetBarVisible(bool visible)
	{
		if (bar)
			bar.SetActive(visible);
	}

	public void SetOrder(string order)
	{
		if (orderLabel)
			orderLabel.text = order;
	}

	public void SetCurrent(bool current)
	{
		if (currentMark)
			currentMark.SetActive(current);
	}

	public void SetEffects(CreatureStackEffectIndication value)
	{
		if (positiveMark)
			positiveMark.SetActive(value == CreatureStackEffectIndication.Positive || value == CreatureStackEffectIndication.Both);
		if (negativeMark)
			negativeMark.SetActive(value == CreatureStackEffectIndication.Negative || value == CreatureStackEffectIndication.Both);
	}
}
