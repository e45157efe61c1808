/*
 * Shows an effect by playing a named creature clip, then fades out and destroys itself when
 * stopped. Coroutines are started by name, which lets StopVisualization stop Appear before Hide
 * begins.
 */
using FTRuntime;
using System.Collections;
using UnityEngine;

public class ClipEffectVisualObject : EffectVisualObject
{
	public SwfClipController clip;

	public string creatureSwf;

	[CreatureAnimation]
	public string appearAnimation;

	public PPOpacityController opacityController;

	public float disappearTime;
	
    public override void StartVisualization(CreatureStack stack)
    {
		StartCoroutine("Appear");
    }

	public override void StopVisualization(CreatureStack stack)
	{
		StopAllCoroutines();
		StartCoroutine("Hide");
	}

	private IEnumerator Appear()
	{
		var cs = CreatureSwf.Find(creatureSwf);

		// If the CreatureSwf or the clip is missing, the object stays fully opaque and no clip
		// plays.
		var asset = cs ? cs.FindClipAsset(appearAnimation) : null;

		opacityController.opacity = 1f;
		if(asset != null)
		{
			clip.clip.clip = asset.asset;
			clip.loopMode = asset.loopMode;
			// Each run with a clip moves the object 1 unit down the z axis.
			transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - 1f);
			clip.Play();
			
			var cookie = ClipAnimation.Acquire(clip);
			while(!cookie.isFinished)
			{
				yield return null;
			}
			cookie.Release();
		}
	}

	private IEnumerator Hide()
	{
		// A time of zero or below hides and destroys at once, which avoids dividing by zero.
		if(disappearTime <= Mathf.Epsilon)
		{
			opacityController.opacity = 0f;
			Destroy(gameObject);
			yield break;
		}

		// Example: disappearTime 0.5 fades at 2 per second, so about half a second. The yield
		// comes first, so opacity holds for one frame.
		var opacityPerSec = 1f /disappearTime;
		while(opacityController.opacity > 0f)
		{
			yield return null;
			opacityController.opacity -= Time.deltaTime * opacityPerSec;
		}
		Destroy(gameObject);
	}
}
