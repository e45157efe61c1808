/*
 * Gives an object a touch layer from PPTouchManager, created on first use of Layer with this
 * component's z index and camera. The layer's enabled flag follows the component's enable state,
 * and OnDestroy gives the layer back. The area either limits the layer to points inside it, or,
 * with cancelOutside, makes the cancel check true for points outside it. RefreshLayer pushes a
 * changed z index or camera to a layer that already exists.
 */
using UnityEngine;

public class TouchLayerArea : MonoBehaviour
{
    public Rect area;
    public float zIndex = 50f;
    public bool receiveCancel = true;
    public bool cancelOutside;
    public Camera layerCamera;

    private PPTouchLayer _layer;

    public PPTouchLayer Layer
    {
        get
        {
            if (_layer == null)
            {
                _layer = PPTouchManager.current.CreateLayer(zIndex, ResolveCamera());
                _layer.ReceiveCancel = receiveCancel;
                _layer.IsEnabled = isActiveAndEnabled;
                // With cancelOutside set, the area is used only for cancelling and is not set as
                // the area check.
                if (cancelOutside)
                    _layer.CancelCheckDelegate = p => !Contains(p);
                else
                    _layer.AreaCheckDelegate = Contains;
            }
            return _layer;
        }
    }

    /// <summary>
    /// Returns the nearest TouchLayerArea, checking the component's own object first and then each
    /// parent in turn; returns null if there is none.
    /// </summary>
    public static TouchLayerArea FindLayer(Component component)
    {
        for (var t = component.transform; t != null; t = t.parent)
        {
            var area = t.GetComponent<TouchLayerArea>();
            if (area)
                return area;
        }
        return null;
    }

    public void RefreshLayer()
    {
        if (_layer != null)
            PPTouchManager.current.UpdateLayer(_layer, zIndex, ResolveCamera());
    }

    /// <summary>
    /// The camera is chosen in order: the one set in the inspector, then the one PPGraphicsCore
    /// finds for this object, then Camera.main.
    /// </summary>
    private Camera ResolveCamera()
    {
        if (layerCamera)
            return layerCamera;
        var found = PPGraphicsCore.FindCameraFor(gameObject);
        return found ? found : Camera.main;
    }

    private bool Contains(Vector3 p)
    {
        // A zero width or height means no limit, so every point counts as inside.
        if (area.width == 0f || area.height == 0f)
            return true;
        var v = transform.position;
        var sc = transform.lossyScale;
        // The area is in local units, scaled and offset by the world transform with rotation
        // ignored. For example, position (10,0), scale 2 and area (-1,-1,2,2) give a rect from
        // (8,-2) of size 4×4.
        var r = new Rect(v.x + area.x * sc.x, v.y + area.y * sc.y, area.width * sc.x, area.height * sc.y);
        // A negative scale flips the rect, so it is turned back into one with a positive size
        // before Contains is used.
        if (r.width < 0) { r.x += r.width; r.width = -r.width; }
        if (r.height < 0) { r.y += r.height; r.height = -r.height; }
        return r.Contains(p);
    }

    private void Start()
    {
        // Reading Layer creates the layer here if nothing has asked for it yet, so every started
        // component has one.
        if (_layer == null && Layer != null)
            _layer.IsEnabled = isActiveAndEnabled;
    }

    private void OnEnable()
    {
        if (_layer != null)
            _layer.IsEnabled = true;
    }

    private void OnDisable()
    {
        if (_layer != null && _layer.Manager) // a destroyed manager has given its layers back to the pool
            _layer.IsEnabled = false;
    }

    private void OnDestroy()
    {
        if (_layer != null)
            PPTouchManager.ReleaseLayer(_layer);
        _layer = null;
    }
}
