/*
 * Shows a projectile by activating its clip and playing it looped; Hide only deactivates it.
 */
using FTRuntime;
using UnityEngine;

public class ClipProjectile : MonoBehaviour
{
	public SwfClipController clip;

	public void Show()
	{
		clip.gameObject.SetActive(true);
		clip.loopMode = SwfClipController.LoopModes.Loop;
		clip.Play();
	}

	public void Hide()
	{
		clip.gameObject.SetActive(false);
	}
}
