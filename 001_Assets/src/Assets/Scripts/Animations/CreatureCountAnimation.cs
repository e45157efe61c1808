/*
 * Counts a stack's displayed number from one value to another, rounding the interpolated value;
 * e.g. 10 to 4 shows 7 at halfway.
 */
using UnityEngine;

public class CreatureCountAnimation : CreatureIndicationAnimation
{
	private int _from;

	private int _to;

	public void Configure(CreatureStack stack, int from, int to)
	{
		Configure(stack, false);
		_from = from;
		_to = to;
	}

	protected override void Show(float t)
	{
		CreatureStackIndication indication = owner ? owner.indication : null;
		if (indication && indication.countLabel)
		{
			indication.countLabel.text = Mathf.RoundToInt(Mathf.Lerp(_from, _to, t)).ToString();
		}
	}
}
