/*
 * Plays animation on the target while the button is Disabled and replays the target's start sprite
 * on Normal.
 */
using UnityEngine;

public class PPSpriteButtonDisabledSprite : MonoBehaviour
{
    public PPSprite target;

    [PPSpriteProperty("@target")]
    public string animation;

    private void OnButtonStateNormal()
    {
        target.Play(target.startSprite);
    }

    private void OnButtonStateDisabled()
    {        
        target.Play(animation);
    }
}
