/*
 * Multiplies the target PPSprite's 2D scale by tapScale while the button is Pressed and restores
 * it on Normal.
 */
using UnityEngine;

public class PPSpriteButtonTapSpriteScale : MonoBehaviour
{
	public PPSprite target;
    public float tapScale = 1f;
    private bool _initialized;
    private Vector2 _normalScale;

    private void Start()
    {
        // Also used for lazy setup by the handlers; for example, tapScale 1.1 on (1,2) gives
        // (1.1,2.2).
        if (_initialized) return;
        _initialized = true;
        _normalScale = target.scale;
    }

    private void OnButtonStateNormal()
    {
        if (!_initialized) Start();
        target.scale = _normalScale;
    }

    private void OnButtonStatePressed()
    {
        if (!_initialized) Start();
        target.scale = tapScale * _normalScale;
    }
}
