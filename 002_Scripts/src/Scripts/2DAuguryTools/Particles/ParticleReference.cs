/*
 * Drives the particle systems found in a referenced GameObject or component, and ties whether they
 * play to an opacity controller. The particle list is loaded lazily by Load, called either from
 * Start or on first use of the particles property. A root object that is inactive is first
 * instantiated under this transform. Three flags hold the state. _playing is what callers asked
 * for. _visible is whether the controller's opacity is full. _effectivePlaying is both together,
 * and it decides what the systems actually do. Play, Stop and Clear set these flags and call the
 * protected Internal methods, which subclasses may override.
 */
using RalteNex;
using UnityEngine;

public class ParticleReference : MonoBehaviour, IPPOpacityControllable
{
    public UnityEngine.Object reference;
    public Vector3 offset;
    public bool playOnAwake;

    public PPOpacityController opacityController;

    protected bool _objectsLoaded;
    protected bool _playing;
    protected bool _visible = true;
    protected bool _effectivePlaying;
    protected bool _shouldClear;
    private ParticleSystem[] _particles;

    /// <summary>
    /// Loads on first access, so the public methods work even before Start. If Load finds no usable
    /// reference, _objectsLoaded stays false and the next access tries again.
    /// </summary>
    private ParticleSystem[] particles {
        get {
            if (!_objectsLoaded) {
                Load();
            }
            return _particles;
        }
    }

    #region Methods

    public void Play() {
        _playing = true;
        // Particles show only while fully visible. A request made while hidden is kept in _playing
        // and started later by ControllerOpacityChanged.
        _effectivePlaying = _visible;
        PlayInternal();
    }

    public void Stop() {
        _playing = false;
        _effectivePlaying = false;
        StopInternal();
    }

    public void Clear() {
        for (int i = particles.Length - 1; i >= 0; i--) {
            // Skips entries whose ParticleSystem has been destroyed, since a destroyed Unity
            // object tests as false.
            if (!particles[i])
                continue;
            particles[i].Stop();
            particles[i].Clear();
        }
        _playing = false;
        _effectivePlaying = false;
    }

    public bool IsAlive() {
        for (int i = particles.Length - 1; i >= 0; i--) {
            if (particles[i] && particles[i].IsAlive())
                return true;
        }
        return false;
    }

    #endregion

    #region Overrides

    protected void Load() {
        if (reference == null)
            return;
        Transform transform = this.transform;
        GameObject go = reference as GameObject;
        // Recorded before go may be replaced by a component's GameObject. It decides how the
        // instantiated copy and the particle list are read.
        bool isGo = go != null;
        if (go == null) {
            Component comp = reference as Component;
            if (comp != null) {
                go = comp.gameObject;
            }
        }
        if (go == null)
            return;
        // Registers before _objectsLoaded is set, so any callback during registration only records
        // _visible, which then feeds _effectivePlaying below.
        if (opacityController != null) {
            opacityController.Register(this);
        }
        _objectsLoaded = true;
        _playing = playOnAwake;
        _effectivePlaying = _playing && _visible;

        // An inactive root object is treated as a template. A copy is made at this position plus
        // offset, with this rotation, then parented here and given this layer. Any other reference
        // is driven in place.
        if(go.transform.parent == null && !go.activeInHierarchy) {
            UnityEngine.Object instantiatedReference = Instantiate(reference, transform.position + offset, transform.rotation);
            GameObject instantiatedGo = null;
            if (isGo) {
                instantiatedGo = (GameObject)instantiatedReference;
            } else {
                instantiatedGo = ((Component)instantiatedReference).gameObject;
            }

            LoadObjects(isGo, instantiatedGo, instantiatedReference);
            if(instantiatedGo != null)
            {
                instantiatedGo.transform.parent = transform;
                instantiatedGo.layer = gameObject.layer;
            }

            LoadSetPlaying();
            if (instantiatedGo && !instantiatedGo.activeSelf)
                instantiatedGo.SetActive(true);
        } else {
            LoadObjects(isGo, go, reference);
            LoadSetPlaying();
        }
    }

    protected virtual void LoadSetPlaying() {
        if (_particles.Length == 0)
            return;
        for (int i = _particles.Length - 1; i >= 0; i--)
        {
            // Only systems whose playOnAwake differs from the wanted state get an explicit Play or
            // Stop; the rest are left to their own playOnAwake setting.
            if(_effectivePlaying != _particles[i].main.playOnAwake) {
                if (_effectivePlaying)
                {
                    _particles[i].Play();
                }
                else
                {
                    _particles[i].Stop();
                }
            }
        }
    }

    protected virtual void LoadObjects(bool isGo, GameObject go, UnityEngine.Object obj)
    {
        // A GameObject contributes every ParticleSystem on itself and its children. A component
        // counts only if it is itself a ParticleSystem; otherwise the list is empty.
        if (isGo) {
            _particles = go.GetComponentsInChildren<ParticleSystem>();
        } else {
            ParticleSystem particle = obj as ParticleSystem;
            _particles = particle ? new ParticleSystem[] { particle } : new ParticleSystem[0];
        }
    }

    protected virtual void PlayInternal() {
        if (_effectivePlaying) {
            for (int i = particles.Length - 1; i >= 0; i--) {
                if (!particles[i])
                    continue;
                if(!particles[i].isPlaying)
                    particles[i].Simulate(1e-05f);
                particles[i].Play();
            }
        }
    }

    protected virtual void StopInternal() {
        for (int i = particles.Length - 1; i >= 0; i--) {
            if (!particles[i])
                continue;
            particles[i].Stop();
        }
    }

    protected virtual void ClearInternal() {
        for (int i = particles.Length - 1; i >= 0; i--) {
            if (!particles[i])
                continue;
            particles[i].Clear();
        }
    }

    /// <summary>
    /// Looping systems count as alive even with no live particles, so the opacity handler does not
    /// treat them as finished.
    /// </summary>
    protected virtual bool IsAliveOrLoop() {
        foreach (ParticleSystem particle in particles) {
            if(particle) {
                if (particle.main.loop || particle.IsAlive()) {
                    return true;
                }
            }
        }
        return false;
    }

    #endregion

    #region Messages

    private void Start() {
        if (!_objectsLoaded)
            Load();
    }

    private void OnDestroy() {
        _objectsLoaded = false;
        // Unregisters so the controller no longer calls back into this component.
        if(opacityController) { 
            opacityController.Unregister(this);
        }
    }

    void IPPOpacityControllable.ControllerOpacityChanged(float value) {
        // Only full opacity counts as visible, so any partial fade hides the particles.
        this._visible = value >= 1f;
        if(_objectsLoaded) {
            // A one-shot effect that has already died out is stopped, cleared and marked not
            // playing, so a later return to full opacity does not replay it.
            if(_playing && !IsAliveOrLoop()) {
                StopInternal();
                ClearInternal();
                _playing = false;
            }
            bool shouldPlay = _playing && _visible;
            // Example: while playing at opacity 1, the controller drops to 0.5. shouldPlay turns
            // false, the systems stop, and _shouldClear is set. At 0, the remaining particles are
            // cleared. Going back to 1 before reaching 0 plays them again without clearing, as
            // long as they are still alive or looping.
            if(shouldPlay != _effectivePlaying) {
                _effectivePlaying = shouldPlay;
                if (shouldPlay)
                {
                    PlayInternal();
                    _shouldClear = false;
                }
                else
                {
                    StopInternal();
                    _shouldClear = true;
                }
            }
            if(value <= 0 && _shouldClear) {
                ClearInternal();
                _shouldClear = false;
            }
        }
    }

    #endregion
}
