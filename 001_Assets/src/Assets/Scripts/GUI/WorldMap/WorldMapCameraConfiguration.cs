/*
 * Shrinks the camera's orthographic size, never enlarges it, so the view fits inside the map: at
 * most half the map height, and half the map width divided by the aspect. A map axis of size zero
 * puts no limit on that axis.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class WorldMapCameraConfiguration : MonoBehaviour, IPPGraphicsCoreConfigurable
    {
        public float iPhoneZoomSize;

        #region IPPGraphicsCoreConfigurable implementation

        void IPPGraphicsCoreConfigurable.OnCoreConfigured(PPGraphicsCore core)
        {
            var cam = GetComponent<Camera>();
            float maxSize = PPGraphicsCore.current.originalCameraSize;

            var view = WorldMapView.current;
            if(!Mathf.Approximately(view.size.y, 0.0f))
                maxSize = Mathf.Min(maxSize, 0.5f * view.size.y);

            // Example: a map 1600 wide with aspect 1.6 gives 0.5 * 1600 / 1.6 = 500, so the
            // visible width is 1000 * 1.6 = 1600.
            if(!Mathf.Approximately(view.size.x, 0.0f))
                maxSize = Mathf.Min(maxSize, 0.5f * view.size.x / cam.aspect);

            if(cam.orthographicSize >= maxSize)
                cam.orthographicSize = maxSize;
        }

        #endregion
    }
}
