/*
 * An opacity controller that moves to a new opacity over time instead of jumping. _opacity holds
 * the target value, and base.opacity holds the value actually shown. Before Start, or while
 * WorldMap.animateOpacity is off, both are set at once. Otherwise a single coroutine steps the
 * shown value toward the target each frame.
 */
using UnityEngine;
using System.Collections;

namespace BravelandOnline
{
    public class WorldMapOpacityController: PPOpacityController
    {
        /// <summary>
        /// Seconds needed for a full change from 0 to 1. A change of 0.5 with the default 1.0 takes
        /// half a second.
        /// </summary>
        public float animationTime = 1.0f;

        private bool _animating;
        [System.NonSerialized] private float _opacity = 1.0f;

        /// <summary>
        /// Once started, the getter returns the target value, not the value on screen part-way
        /// through an animation.
        /// </summary>
        public override float opacity { get { return _started ? _opacity : base.opacity; } set
            {
                value = Mathf.Clamp01(value);
                if(!_started || !WorldMap.animateOpacity)
                {
                    _opacity = value;
                    base.opacity = value; return;
                }

                // Setting the current target again has no effect. A new target set while animating
                // is picked up by the running coroutine, so only one coroutine ever runs.
                if(value == _opacity)
                    return;

                _opacity = value;
                if(!_animating)
                    StartCoroutine(Animate());
            }
        }

        public override void Start()
        {
            if(_started)
                return;

            base.Start();
            // Takes the initial target from whatever opacity the base class set up, so the first
            // animated change starts from that value.
            _opacity = base.opacity;
        }

        private IEnumerator Animate()
        {
            _animating = true;
            yield return null;

            while(true)
            {
                var newOpacity = base.opacity;
                if(newOpacity == _opacity)
                    break;

                // Each frame moves by deltaTime / animationTime, clamped so it never overshoots.
                // Example: at 60 fps with animationTime 1, each step is about 0.0167.
                var delta = Time.deltaTime / animationTime;
                if(newOpacity > _opacity)
                {
                    newOpacity -= delta;
                    if(newOpacity < _opacity)
                        newOpacity = _opacity;
                }
                else
                {
                    newOpacity += delta;
                    if(newOpacity > _opacity)
                        newOpacity = _opacity;
                }

                base.opacity = newOpacity;
                yield return null;
            }

            _animating = false;
        }
    }
}
