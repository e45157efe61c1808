/*
 * Moves the target's local position by shift while the button is Disabled and puts it back on
 * Normal.
 */
using UnityEngine;

public class PPSpriteButtonDisabledShift : MonoBehaviour
{
	public Transform target;
    public Vector3 shift;
    /// <summary>
    /// Captured once, and every offset is taken from this base, so repeated Disabled messages do
    /// not add up.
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

    private void OnButtonStateDisabled()
    {
        if (_normalPosition == null)
        {
            _normalPosition = target.localPosition;
        }
        target.localPosition = _normalPosition.Value + shift;
    }
}
