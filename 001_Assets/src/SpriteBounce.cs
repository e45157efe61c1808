/*
 * Plays a bounce Animation on a sprite while an opacity controller reports it visible, relaying
 * the animated scale to the sprite each frame. When opacity drops to zero it stops the animation
 * and restores the starting scale.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(PPSprite), typeof(Animation))]
public class SpriteBounce : MonoBehaviour, IPPOpacityControllable
{
    PPSprite _sprite;
    IEnumerator _animation;

    [HideInInspector]
    public Vector2 animatedScale;
    /// <summary>
    /// The last scale synced between animatedScale and the sprite. It is used to tell which side
    /// changed.
    /// </summary>
    Vector2 _scale;
    Vector2 _originalScale;

    /// <summary>
    /// Null until the first opacity report, so the first call always acts.
    /// </summary>
    bool? _state;

    void Start()
    {
        _sprite = GetComponent<PPSprite>();
        _scale = _originalScale = _sprite.scale;
        if (_sprite.opacityController)
            _sprite.opacityController.Register(this);
    }

    public void StartAnimate()
    {
        StartCoroutine(_animation = AnimateCoroutine());
    }

    IEnumerator AnimateCoroutine()
    {
        var animation = GetComponent<Animation>();
        animation.Play();
        while (animation.isPlaying)
        {
            // A changed animatedScale wins. Otherwise a scale set on the sprite from elsewhere is
            // copied back, so the next comparison starts from it.
            if (animatedScale != _scale)
            {
                _sprite.scale = _scale = animatedScale;
            }
            else if (_sprite.scale != _scale)
            {
                animatedScale = _scale = _sprite.scale;
            }

            yield return null;
        }
        // Cleared on natural finish so the next visible report can start the animation again.
        _animation = null;
    }

    void OnDestroy()
    {
        if (_sprite && _sprite.opacityController)
            _sprite.opacityController.Unregister(this);
    }

    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        bool visible = value > 0;

        if (_state == visible)
            return;

        _state = visible;

        if (visible)
        {
            // StartCoroutine needs a live, active object, so the animation does not start while
            // the object is destroyed or inactive.
            if (_animation == null && this && gameObject.activeInHierarchy)
            {
                _sprite.scale = _originalScale;
                StartCoroutine(_animation = AnimateCoroutine());
            }
        }
        else if (_animation != null)
        {
            StopCoroutine(_animation);
            _animation = null;
            GetComponent<Animation>().Stop();
            _sprite.scale = _originalScale;
        }
    }
}
