/*
 * Spawns a copy of flyOutPrototype, activating it when the prototype is inactive, and hands its
 * FlyOut component to the target tile; finished once that copy is destroyed.
 */
using UnityEngine;

public class FlyOutAnimation : AnimationBase
{
	public GameObject flyOutPrototype;

	private GameObject _flyOut;

	public override bool isFinished => _flyOut == null;

	public override void Play()
	{
		_flyOut = Object.Instantiate(flyOutPrototype);
		if (!flyOutPrototype.activeSelf)
		{
			_flyOut.SetActive(true);
		}
		target.AddFlyOut(_flyOut.GetComponent<FlyOut>());
	}
}
