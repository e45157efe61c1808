/*
 * Represents one input layer: the touches the manager assigned to it, the optional delegates that
 * decide which world points it accepts and which count as cancel gestures, and its per-sync
 * Canceled flag. Layers are pooled, so Init and Clear bracket each use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class PPTouchLayer
{
    /// <summary>
    /// Set by PPTouchData.Release and consumed by the next SyncTouches.
    /// </summary>
    internal bool gotCancelCheck;
    private readonly TouchesCollection readOnlyTouches;
    private Camera _camera;
    public Func<Vector3, bool> AreaCheckDelegate;
    public Func<Vector3, bool> CancelCheckDelegate;
    internal List<PPTouchInfo> touches = new List<PPTouchInfo>();
    public bool IsEnabled = true;
    public bool ReceiveCancel = true;

    public PPTouchLayer()
    {
        readOnlyTouches = new TouchesCollection(touches);
    }

    public float ZIndex { get; private set; }

    public Camera camera
    {
        // Falls back to Camera.main, then to the first camera whose culling mask includes layer 0.
        get
        {
            if (!_camera)
                _camera = Camera.main;
            if (!_camera)
            {
                foreach (var c in Camera.allCameras)
                {
                    if ((c.cullingMask & 1) != 0)
                    {
                        _camera = c;
                        break;
                    }
                }
            }

            return _camera;
        }
        private set => _camera = value;
    }

    public bool Canceled { get; internal set; }

    public PPTouchInfo Hover { get; internal set; }

    public TouchesCollection Touches
    {
        // Reading the touches first syncs input if this frame has not been synced yet.
        get
        {
            if (Manager.SyncFrame != Time.frameCount)
                Manager.SyncTouches();

            return readOnlyTouches;
        }
    }

    public PPTouchManager Manager { get; private set; }

    public void Init(PPTouchManager manager, float zIndex, Camera camera)
    {
        Manager = manager;
        ZIndex = zIndex;
        this.camera = camera;
        gotCancelCheck = false;
    }

    internal void Update(float zIndex, Camera camera)
    {
        ZIndex = zIndex;
        this.camera = camera;
    }

    /// <summary>
    /// Setting Data.Layer lets the manager later map this touch's screen positions through this
    /// layer's camera.
    /// </summary>
    internal void AddTouch(PPTouchInfo t)
    {
        touches.Add(t);
        t.Data.Layer = this;
    }

    internal void SetHover(PPTouchInfo t)
    {
        Hover = t;
        t.Data.Layer = this;
    }

    /// <summary>
    /// Resets every field so a pooled layer starts like a new one.
    /// </summary>
    internal void Clear()
    {
        AreaCheckDelegate = null;
        CancelCheckDelegate = null;
        touches.Clear();
        Manager = null;
        gotCancelCheck = false;
        Canceled = false;
        IsEnabled = true;
        ReceiveCancel = true;
        Hover = null;
        camera = null;
    }

    public class TouchesCollection : ReadOnlyCollection<PPTouchInfo>, IEnumerable<PPTouchInfo>, IEnumerable
    {
        private List<PPTouchInfo> _list;

        public TouchesCollection(List<PPTouchInfo> list) : base(list)
        {
            _list = list;
        }

        /// <summary>
        /// Hides the base method so foreach binds to the list's struct enumerator instead of the
        /// interface one.
        /// </summary>
        public new List<PPTouchInfo>.Enumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
