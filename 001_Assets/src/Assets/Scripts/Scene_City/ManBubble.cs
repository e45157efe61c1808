/*
 * Speech bubble that fades its opacity linearly from the current value to a target over fadeTime
 * seconds.
 */
using System.Collections;
using UnityEngine;

public class ManBubble : MonoBehaviour
{
    public PPTextMesh text;
    public PPOpacityController opacityController;
    public float fadeTime = 0.3f;

    public IEnumerator Fade(float opacity)
    {
        float start = opacityController.opacity;
        // Stops early if the bubble is destroyed. For example, fadeTime 0.3 with 0.1 s frames
        // takes about three frames.
        for (float t = 0.0f; t < fadeTime && this; t += Time.deltaTime)
        {
            opacityController.opacity = Mathf.Lerp(start, opacity, t / fadeTime);
            yield return null;
        }
        // The final set snaps to the exact target that the loop's last step may fall short of.
        if (this)
            opacityController.opacity = opacity;
    }
}
