/*
 * Forms a tree of opacities. Each controller combines its own opacity with the value its parent
 * controller sends and passes the result to every registered controllable, which may itself be a
 * controller. Nothing is passed on before Start. Start registers with the parent in
 * opacityController and computes the first value, and from then on children follow every change of
 * the own or the parent opacity.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("PP Graphics/Opacity Controller")]
public class PPOpacityController : MonoBehaviour, IPPOpacityControllable, IPPOpaque
{
    public PPOpacityController opacityController;

    [SerializeField]
    private float _opacity = 1f;

    [System.NonSerialized]
    private float _parentOpacity = 1f;
    [System.NonSerialized]
    private float _effectiveOpacity = 1f;
    [System.NonSerialized]
    private readonly List<IPPOpacityControllable> _controllables = new List<IPPOpacityControllable>();

    protected bool _started;

    public virtual float opacity
    {
        get { return _opacity; }
        set
        {
            // Values are clamped to 0..1, and an unchanged value sends nothing.
            value = Mathf.Clamp01(value);
            if (value == _opacity)
                return;
            _opacity = value;
            if (_started)
                RecalculateOpacity();
        }
    }

    public virtual void Start()
    {
        if (_started)
            return;
        _started = true;
        if (opacityController != null)
            opacityController.Register(this);
        RecalculateOpacity();
    }

    protected virtual void OnDestroy()
    {
        if (opacityController != null)
            opacityController.Unregister(this);
        _controllables.Clear();
    }

    public void Register(IPPOpacityControllable controllable)
    {
        if (controllable == null || _controllables.Contains(controllable))
            return;
        _controllables.Add(controllable);
        // A controllable added after Start gets the current value at once; one added before Start
        // gets it from the RecalculateOpacity call in Start.
        if (_started)
            controllable.ControllerOpacityChanged(_effectiveOpacity);
    }

    public void Unregister(IPPOpacityControllable controllable)
    {
        _controllables.Remove(controllable);
    }

    private void RecalculateOpacity()
    {
        _effectiveOpacity = PPUtilities.Mul01(_parentOpacity, _opacity);
        // Walking backwards with a bounds check lets a controllable unregister itself or others
        // during the callback without indexing past the end.
        for (int i = _controllables.Count - 1; i >= 0; i--)
        {
            if (i < _controllables.Count)
                _controllables[i].ControllerOpacityChanged(_effectiveOpacity);
        }
    }

    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        _parentOpacity = value;
        if (_started)
            RecalculateOpacity();
    }
}
