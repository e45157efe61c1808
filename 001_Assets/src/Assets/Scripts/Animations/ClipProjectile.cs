using FTRuntime;
using UnityEngine;

/// <summary>
/// A projectile drawn by a looping swf clip, shown while it flies.
/// </summary>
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
