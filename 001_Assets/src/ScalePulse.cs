/*
 * Animates a target's local scale back and forth between a starting scale and targetScale, using a
 * timer advanced each frame and an optional easing curve. The starting scale comes from the origin
 * setter if it was used before Start, otherwise from the target's scale at Start.
 */
using UnityEngine;

public class ScalePulse : MonoBehaviour
{
    public Transform target;
    public float period;
    public EasingType easing;

    public Vector3 targetScale = Vector3.one;

    private float _elapsed;
    private bool _originSet;
    private Vector3 _origin;

    private EasingFunc _easing;

    /// <summary>
    /// Before anything is stored, reading origin gives the target's current scale.
    /// </summary>
    public Vector3 origin
    {
        get
        {
            if (!_originSet)
                return target.localScale;
            else
                return _origin;
        }
        set
        {
            _origin = value;
            _originSet = true;
        }
    }

    public void Refresh()
    {
        // PingPong folds the elapsed time into 0..period and back, so tt runs 0→1→0. For period 2
        // and 3 seconds elapsed, PingPong gives 1 and tt is 0.5.
        float tt = Mathf.PingPong(_elapsed, period) / period;
        if (_easing != null)
            tt = _easing(0, 1, tt);
        // Reads the stored _origin field, which the setter or Start fills.
        target.localScale = Vector3.Lerp(_origin, targetScale, tt);
    }

    void Start()
    {
        _easing = Easings.easings[easing];
        if (!_originSet)
        {
            _origin = target.localScale;
            _originSet = true;
        }
    }

    void Update()
    {
        _elapsed += Time.deltaTime;
        Refresh();
    }
}
