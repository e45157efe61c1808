/*
 * Lets other code destroy or message the GameObject held in target, or raise AnimationEvent with
 * this component and a string, through public methods callable by name.
 */
using System;
using UnityEngine;

public class PPAnimationUtilities : MonoBehaviour
{
	#region Methods
	public void DestroyTarget()
	{
		if (target != null)
		{
			Destroy(target);
		}
	}

	public void SendMessageToTarget(string message)
	{
		target.SendMessage(message);
	}

	public void FireEvent(string message)
	{
		if (AnimationEvent != null)
		{
			AnimationEvent(this, message);
		}
	}
	#endregion

	#region Fields
	public GameObject target;
	#endregion

	#region Events
	public event Action<PPAnimationUtilities, string> AnimationEvent;
	#endregion
}
