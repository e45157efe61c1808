/*
 * Destroys its own game object when played and reports itself finished at once.
 */
using UnityEngine;

public class DestroyObjectAnimation : AnimationBase
{
    public override bool isFinished => true;

    public override void Play()
    {
        Object.Destroy(base.gameObject);
    }
}
