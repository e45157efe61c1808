/*
 * Scales the target transform by tapScale while the button is Pressed and restores the scale on
 * Normal.
 */
using UnityEngine;

public class PPSpriteButtonTapScale : MonoBehaviour
{
	public Transform target;
    public float tapScale = 1f;
    private bool _initialized;
    private Vector3 _normalScale;

    private void Start()
    {
        // The handlers also call Start, so the base scale is captured even when a message arrives
        // first. For example, tapScale 0.9 on (2,2,1) gives (1.8,1.8,0.9).
        if (_initialized) return;
        _initialized = true;
        _normalScale = target.localScale;
    }

    private void OnButtonStateNormal()
    {
        if (!_initialized) Start();
        target.localScale = _normalScale;
    }

    private void OnButtonStatePressed()
    {
        if (!_initialized) Start();
        target.localScale = tapScale * _normalScale;
    }
}
