/*
 * Moves the target's local position by tapShift while the button is Pressed and puts it back on
 * Normal.
 */
using UnityEngine;

public class PPSpriteButtonTapShift : MonoBehaviour
{
	public Transform target;
    public Vector3 tapShift;
    /// <summary>
    /// Captured once, and every offset is taken from this base, so repeated Pressed messages do not
    /// add up.
    /// </summary>
    private Vector3? _normalPosition;

    private void Awake()
    {
        if (_normalPosition == null)
        {
            _normalPosition = target.localPosition;
        }
    }

    private void OnButtonStateNormal()
    {
        if (_normalPosition == null) return;
        target.localPosition = _normalPosition.Value;
    }

    private void OnButtonStatePressed()
    {
        if (_normalPosition == null)
        {
            _normalPosition = target.localPosition;
        }
        target.localPosition = _normalPosition.Value + tapShift;
    }
}
