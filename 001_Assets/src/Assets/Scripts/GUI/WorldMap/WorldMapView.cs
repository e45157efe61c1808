/*
 * Scrolls the world camera over a map rectangle whose top-left corner is this transform. Start
 * must run first: it caches the camera and computes the bounds the camera centre may take. Update
 * lets one touch drag the map and otherwise runs the eased movement started by MoveTo. Every
 * camera change goes through AdjustCamera, which rounds and clamps it. During a shake,
 * AdjustCamera moves the shake origin instead of the camera.
 */
using UnityEngine;
using System.Collections;

namespace BravelandOnline
{
    public class WorldMapView: SingletonBehaviour<WorldMapView>
    {
        public Vector2 size;
        public float scrollSpeed;
        public float scrollRadius;
        public Camera worldCamera;

        #region Private data

        /// <summary>
        /// Limits for the camera centre, so the screen edges never pass the map edges. _camWidth2
        /// is half the visible width.
        /// </summary>
        private Vector2 _cameraMin;
        private Vector2 _cameraMax;
        private float _camWidth2;

        private Transform _cameraTransform;
        private PPTouchLayer _touchLayer;
        private PPTouchInfo _currentTouch;
        private Vector3 _previousScreenPos;
        private bool _started;

        /// <summary>
        /// State of a MoveTo animation: unit direction, total distance, distance covered so far,
        /// and the eased offset already applied.
        /// </summary>
        private bool _move;
        private Vector2 _moveDirection;
        private float _moveDistance;
        private float _movedDistance;
        private float _movePrevious;

        /// <summary>
        /// The camera position a shake oscillates around and returns to. It is only meaningful
        /// while _shakeCoroutine is non-null.
        /// </summary>
        private Vector3 _shakeOrigin;
        private IEnumerator _shakeCoroutine;
        private WorldMap _map;

        #endregion

        #region Functions

        /// <summary>
        /// Jumps straight to the point, clamped, and cancels any MoveTo animation in progress.
        /// </summary>
        public void Focus(Vector2 point)
        {
            _move = false;
            AdjustCamera(point - (Vector2)_cameraTransform.position);
        }

        public void MoveTo(Vector2 point, bool force)
        {
            // An active drag wins over a plain MoveTo. With force, the touch is released and the
            // move goes ahead.
            if(_currentTouch != null)
            {
                if(!force)
                    return;

                _currentTouch.Release();
                _currentTouch = null;
            }

            point.x = Mathf.Clamp(point.x, _cameraMin.x, _cameraMax.x);
            point.y = Mathf.Clamp(point.y, _cameraMin.y, _cameraMax.y);

            // A target equal to the current position, after clamping, gives no movement, so _move
            // stays false.
            _moveDistance = (point - (Vector2)_cameraTransform.position).Normalize(out _moveDirection);
            if(_moveDistance > Mathf.Epsilon)
            {
                _movedDistance = 0.0f;
                _movePrevious = 0.0f;
                _move = true;
            }
        }

        /// <summary>
        /// Lerp clamps its factor to 0..1. y = 0 or above gives 50, y = -size.y / 2 gives 45, and y
        /// = -size.y or below gives 40.
        /// </summary>
        public float GetZForY(float y)
        {
            return Mathf.Lerp(50, 40, -y / size.y);
        }

        #endregion

        #region Implemantation

        /// <summary>
        /// Public and guarded, so other code can call it early and Unity's own call then does
        /// nothing.
        /// </summary>
        public void Start()
        {
            if(_started)
                return;

            _started = true;
            _map = WorldMap.current;

            var pos = transform.position;
            _touchLayer = PPTouchManager.current.groundLayer;
            _cameraTransform = worldCamera.transform;

            var camHeight2 = worldCamera.orthographicSize;
            _camWidth2 = camHeight2 * worldCamera.aspect;

            // The map runs right and down from pos. Example: pos (0,0), half width 500, half
            // height 300 and size (3000,1000) give x from 500 to 500 + 3000 - 1000 = 2500, and y
            // from -300 down to -300 - 1000 + 600 = -700.
            _cameraMin.x = pos.x + _camWidth2;
            // With limitVisibleArea, the width starts capped at nodeVisibleRadius. SetLimit can
            // widen it later. If the map is narrower than the screen, max equals min and the
            // camera cannot scroll horizontally.
            _cameraMax.x = limitVisibleArea ?
                (_cameraMin.x + Mathf.Max(2.0f * _camWidth2, Mathf.Min(size.x, nodeVisibleRadius)) - 2.0f * _camWidth2) :
                (_cameraMin.x + Mathf.Max(2.0f * _camWidth2, size.x) - 2.0f * _camWidth2);
            _cameraMax.y = pos.y - camHeight2;
            _cameraMin.y = _cameraMax.y - size.y + 2.0f * camHeight2;
        }

        private void AdjustCamera(Vector2 shift)
        {
            // During a shake, the shake origin is moved and clamped instead of the live position,
            // so the shake continues around the new spot and ends there.
            var pos = _shakeCoroutine != null ? _shakeOrigin : _cameraTransform.position;
            // Positions are rounded to whole units. Example: x 100.4 with shift 0.3 gives 101
            // before clamping.
            pos.x = Mathf.Clamp(Mathf.Round(pos.x + shift.x), _cameraMin.x, _cameraMax.x);
            pos.y = Mathf.Clamp(Mathf.Round(pos.y + shift.y), _cameraMin.y, _cameraMax.y);

            if(_shakeCoroutine != null)
                _shakeOrigin = pos;
            else
                _cameraTransform.position = pos;
        }

        void Update()
        {
            // Touches are refreshed before their states are read in this frame.
            PPTouchManager.current.RefreshTouches();
            if(_currentTouch != null)
            {
                if(!_map.mapViewEnabled || _currentTouch.State == PPTouchState.Canceled || _currentTouch.State == PPTouchState.Ended)
                {
                    _currentTouch.Release();
                    _currentTouch = null;
                }
                else if(_currentTouch.State == PPTouchState.Moved)
                {
                    if(!_currentTouch.IsExclusive)
                    {
                        // After the finger has travelled 32 pixels from where it started (32² =
                        // 1024), the touch is made exclusive.
                        if((_currentTouch.ScreenPosition - _currentTouch.ScreenOrigin).sqrMagnitude >= 1024)
                            _currentTouch.UpgradeToExclusive();
                    }

                    // The world point under the previous screen position minus the touch's current
                    // world position. Moving the camera by this keeps the same map point under the
                    // finger.
                    var newpos = _touchLayer.camera.ScreenToWorldPoint(_previousScreenPos) - (Vector3)_currentTouch.Position;
                    _previousScreenPos = _currentTouch.ScreenPosition;
                    AdjustCamera(newpos);
                }
            }

            if(_map.mapViewEnabled && _currentTouch == null)
            {
                // With no touch held, the first touch that has just begun is taken. This also
                // cancels any MoveTo animation.
                foreach(var t in _touchLayer.Touches)
                {
                    if(t.State != PPTouchState.Began)
                        continue;

                    _currentTouch = t.Retain();
                    _move = false;
                    _previousScreenPos = t.ScreenPosition;
                    break;
                }
            }

            if(_move)
                DoMove();
        }

        private void DoMove()
        {
            // Covers 120 units per second, so a 600-unit move takes 5 seconds. The last step
            // clamps to the full distance so the eased factor ends at exactly 1.
            _movedDistance += Time.deltaTime * 120.0f;
            if(_movedDistance >= _moveDistance)
            {
                _movedDistance = _moveDistance;
                _move = false;
            }

            var r = Easings.easeInOutCubic(0.0f, _moveDistance, _movedDistance / _moveDistance);
            // Only the change in eased distance since the last frame is applied, so the steps add
            // up to _moveDistance.
            var shift = r - _movePrevious;
            _movePrevious = r;
            AdjustCamera(shift * _moveDirection);
        }

        /// <summary>
        /// Only ever widens the right-hand limit, and only when limitVisibleArea is on. Example:
        /// min.x 500, half width 500, maxX 2000, radius 4000 and size.x 10000 give 500 + 6000 -
        /// 1000 = 5500.
        /// </summary>
        public void SetLimit(float maxX)
        {
            if(!limitVisibleArea)
                return;

            var sizeX = Mathf.Max(2.0f * _camWidth2, Mathf.Min(size.x, maxX + nodeVisibleRadius));
            var max = _cameraMin.x + sizeX - 2.0f * _camWidth2;
            if(max > _cameraMax.x)
            {
                _cameraMax.x = max;
                // A zero shift re-clamps and re-rounds the current position against the new limit.
                AdjustCamera(Vector2.zero);
            }
        }

        private IEnumerator ShakeCoroutine(float intensity, float intensityDecay)
        {
            _shakeOrigin = _cameraTransform.position;
            var pos = _shakeOrigin;
            var dx = 0.0f;
            var time = 0.0f;
            while(intensity > 0.0f)
            {
                // Only x is shaken, at 12.5 cycles per second (sin of 25πt). The amplitude drops
                // by intensityDecay per second, so intensity 20 with decay 40 lasts 0.5 seconds.
                dx = intensity * Mathf.Sin(Mathf.PI * 25.0f * time);
                pos.x = Mathf.Clamp(_shakeOrigin.x + dx, _cameraMin.x, _cameraMax.x);

                _cameraTransform.position = pos;

                intensity -= Time.deltaTime * intensityDecay;
                time += Time.deltaTime;

                yield return null;
            }

            // The camera goes back to the origin, which AdjustCamera may have moved during the
            // shake.
            _cameraTransform.position = _shakeOrigin;
            _shakeCoroutine = null;
        }

        public void Shake(float intensity, float intensityDecay)
        {
            StopShake();
            // The field is assigned before StartCoroutine runs the body, and StopShake has already
            // restored the camera. So the new origin is the real position, and AdjustCamera sees
            // the shake as active.
            StartCoroutine(_shakeCoroutine = ShakeCoroutine(intensity, intensityDecay));
        }

        /// <summary>
        /// Used by Start and SetLimit to cap how far right the camera may scroll, in world units.
        /// </summary>
        public bool limitVisibleArea = true;
        public float nodeVisibleRadius = 4000.0f;

        /// <summary>
        /// Checks only the horizontal axis against the visible width plus a 100-unit margin on each
        /// side. Example: camera x 1000 and half width 500 accept nodes with x from 400 to 1600. y
        /// is ignored.
        /// </summary>
        public bool isNodeVisible(Node node)
        {
            float rignt = 100.0f;// In order to have a spane for visible.
            var left = _cameraTransform.position.x - _camWidth2 - rignt;
            var right = _cameraTransform.position.x + _camWidth2 + rignt;

            if(node.transform.position.x < left ||
               node.transform.position.x > right)
                return false;

            return true;
        }

        /// <summary>
        /// Does nothing when no shake is running. Otherwise the camera snaps back to the shake
        /// origin.
        /// </summary>
        public void StopShake()
        {
            if(_shakeCoroutine != null)
            {
                StopCoroutine(_shakeCoroutine);
                _shakeCoroutine = null;
                _cameraTransform.position = _shakeOrigin;
            }
        }

        #endregion
    }
}
