/*
 * Mirrors Unity's touch input into PPTouchInfo handles at most once per frame, triggered from
 * Update or from whichever layer read comes first, and routes each new touch to a layer. Layers
 * stay sorted by this class's comparer with the ground layer first, and every search walks from
 * the end so the topmost layer is tried first. A touch that ends or is canceled is queued and
 * released only at the start of the next sync, so it stays visible for one frame with its final
 * state. Each sync also turns the Escape key and finished cancel gestures into the layers'
 * Canceled flags.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class PPTouchManager : GlobalSingletonBehaviour<PPTouchManager>, IComparer<PPTouchLayer>
{
    private const int MOUSE_CLICK = -1;
    private const int MOUSE_HOVER = -2;
    internal static readonly Stack<PPTouchLayer> TouchLayerPool = new Stack<PPTouchLayer>();

    internal int SyncFrame = -1;

    private readonly Queue<PPTouchInfo> removeTouchQueue = new Queue<PPTouchInfo>();
    /// <summary>
    /// Maps a finger id to the base handle of that finger's live touch.
    /// </summary>
    private readonly Dictionary<int, PPTouchInfo> touches = new Dictionary<int, PPTouchInfo>();

    private readonly List<PPTouchLayer> _layers = new List<PPTouchLayer>();

    public PPTouchManager()
    {
        // The ground layer sorts below all others; its null camera makes the layer's getter fall
        // back to Camera.main.
        groundLayer = TouchLayerPool.Count > 0 ? TouchLayerPool.Pop() : new PPTouchLayer();
        groundLayer.Init(this, 1000f, null);

        layers = _layers.AsReadOnly();

        _layers.Add(groundLayer);
    }

    public PPTouchLayer GetLayer(Vector2 screenPosition)
    {
        for (var i = _layers.Count - 1; i >= 0; i--)
        {
            var layer = _layers[i];

            if (!layer.IsEnabled)
                continue;

            var pos = layer.camera.ScreenToWorldPoint(screenPosition);
            if (layer.AreaCheckDelegate != null && !layer.AreaCheckDelegate(pos))
                continue;

            return layer;
        }

        return null;
    }

    public ReadOnlyCollection<PPTouchLayer> layers { get; private set; }
    public PPTouchLayer groundLayer { get; private set; }

    protected override void DoAwake()
    {
    }

    /// <summary>
    /// Touches of the removed layer are marked Canceled and queued so the next sync releases them;
    /// those already queued are skipped so they are not released twice.
    /// </summary>
    public static void ReleaseLayer(PPTouchLayer layer)
    {
        var touchManager = layer.Manager;
        if (!touchManager)
            return;

        var index = touchManager._layers.IndexOf(layer);
        if (index < 0)
            return;

        touchManager._layers.RemoveAt(index);

        foreach (var touch in layer.touches)
        {
            if (touchManager.removeTouchQueue.Contains(touch))
                continue;
            touchManager.touches.Remove(touch.Data.FingerId);
            touch.Data.State = PPTouchState.Canceled;
            touchManager.removeTouchQueue.Enqueue(touch);
        }

        layer.Clear();
        TouchLayerPool.Push(layer);
    }

    public PPTouchLayer CreateLayer(float z = 50, Camera camera = null, PPTouchLayerMode mode = PPTouchLayerMode.CancelAll)
    {
        if (!camera)
            camera = Camera.main;

        var layer = TouchLayerPool.Count > 0 ? TouchLayerPool.Pop() : new PPTouchLayer();
        layer.Init(this, z, camera);

        // BinarySearch returns the complement of the insertion point when no equal layer exists,
        // and ~ recovers it.
        var index = _layers.BinarySearch(layer, this);
        if (index < 0)
            index = ~index;
        _layers.Insert(index, layer);

        return layer;
    }

    public void UpdateLayer(PPTouchLayer layer, float z, Camera camera)
    {
        var index = _layers.IndexOf(layer);
        if (index < 0)
        {
            Debug.Log("not found");
            return;
        }

        layer.Update(z, camera ? camera : layer.camera);

        // A new z or camera can change the sort key, so the layer is taken out and reinserted at
        // its new position.
        _layers.RemoveAt(index);
        index = _layers.BinarySearch(layer, this);
        if (index < 0)
            index = ~index;
        _layers.Insert(index, layer);
    }

    public void RefreshTouches()
    {
        if (Time.frameCount != SyncFrame)
        {
            SyncTouches();
        }
    }

    protected override void DoDestroy()
    {
        for (var i = _layers.Count - 1; i >= 0; i--)
        {
            var layer = _layers[i];
            layer.Clear();
            TouchLayerPool.Push(layer);
        }
        _layers.Clear();
    }

    internal void SyncTouches()
    {
        SyncFrame = Time.frameCount;

        while (removeTouchQueue.Count > 0)
        {
            RemoveTouch(removeTouchQueue.Dequeue());
        }

        for (var i = Input.touchCount - 1; i >= 0; i--)
        {
            SyncTouch(i);
        }

        // Escape reaches only the topmost enabled layer that receives cancel, because
        // cancelPressed is cleared after that layer.
        var cancelPressed = Input.GetKeyUp(KeyCode.Escape);

        for (var i = _layers.Count - 1; i >= 0; i--)
        {
            var l = _layers[i];
            var gotCancelCheck = l.gotCancelCheck;
            // The cancel-gesture flag is consumed even for layers that are disabled or ignore
            // cancel.
            l.gotCancelCheck = false;

            if (!l.IsEnabled || !l.ReceiveCancel)
            {
                l.Canceled = false;
                continue;
            }
            _layers[i].Canceled = cancelPressed || gotCancelCheck;
            if (cancelPressed)
                cancelPressed = false;
        }
    }

    private void Update()
    {
        if (Time.frameCount != SyncFrame)
        {
            SyncTouches();
        }
    }

    private void SyncTouch(int i)
    {
        var t = Input.GetTouch(i);

        if (t.phase == TouchPhase.Began)
        {
            // A Began for a finger that is still tracked means the old touch never ended, so it is
            // canceled and queued before the new one is created.
            if (touches.TryGetValue(t.fingerId, out var touchInfo))
            {
                touchInfo.Data.State = PPTouchState.Canceled;
                removeTouchQueue.Enqueue(touchInfo);
            }
            var touch = PPTouchInfo.Init(t);
            AddTouch(touch, t.position);
            return;
        }

        // Phases for fingers that no layer accepted are ignored.
        if (!touches.TryGetValue(t.fingerId, out var pPTouches))
            return;

        switch (t.phase)
        {
            case TouchPhase.Moved:
                pPTouches.Data.ScreenPosition = t.position;
                pPTouches.Data.Position = pPTouches.Data.Layer.camera.ScreenToWorldPoint(t.position);
                pPTouches.Data.State = PPTouchState.Moved;
                break;
            case TouchPhase.Stationary:
                pPTouches.Data.State = PPTouchState.Stationary;
                break;
            case TouchPhase.Ended:
                pPTouches.Data.ScreenPosition = t.position;
                pPTouches.Data.Position = pPTouches.Data.Layer.camera.ScreenToWorldPoint(t.position);
                pPTouches.Data.State = PPTouchState.Ended;
                // Moves the cancel state from 1 to 2 when the end point is also inside the cancel
                // area and no handle holds the touch exclusively.
                if (pPTouches.Data.Cancellable != 0)
                {
                    pPTouches.Data.CheckCancellable(pPTouches.Data.Position);
                }
                removeTouchQueue.Enqueue(pPTouches);
                break;
            case TouchPhase.Canceled:
                pPTouches.Data.ScreenPosition = t.position;
                pPTouches.Data.Position = pPTouches.Data.Layer.camera.ScreenToWorldPoint(t.position);
                pPTouches.Data.State = PPTouchState.Canceled;
                removeTouchQueue.Enqueue(pPTouches);
                break;
        }
    }

    private void AddTouch(PPTouchInfo touchInfo, Vector3 position)
    {
        // The touch goes to the topmost enabled layer whose area check passes or is absent. If no
        // layer accepts it, it is not recorded in touches.
        for (var i = _layers.Count - 1; i >= 0; i--)
        {
            var layer = _layers[i];

            if (!layer.IsEnabled)
                continue;

            var pos = layer.camera.ScreenToWorldPoint(position);
            if (layer.AreaCheckDelegate != null && !layer.AreaCheckDelegate(pos))
                continue;

            // The cancel area is tested here at the origin; Ended tests it again at the end point.
            var cancellable = layer.CancelCheckDelegate != null && layer.CancelCheckDelegate(pos);

            layer.AddTouch(touchInfo);

            touchInfo.Data.Cancellable = cancellable ? 1 : 0;
            touchInfo.Data.ScreenOrigin = position;
            touchInfo.Data.ScreenPosition = position;
            touchInfo.Data.Origin = pos;
            touchInfo.Data.Position = pos;

            touches[touchInfo.Data.FingerId] = touchInfo;
            break;
        }
    }

    private void RemoveTouch(PPTouchInfo touchInfo)
    {
        touchInfo.Data.Layer.touches.Remove(touchInfo);

        // Checking the data stops a queued old touch from removing the entry that a new Began for
        // the same finger has already taken over.
        if (touches.TryGetValue(touchInfo.Data.FingerId, out var pPTouches) && pPTouches.Data == touchInfo.Data)
            touches.Remove(touchInfo.Data.FingerId);

        touchInfo.Release(true);
    }

    /// <summary>
    /// Sorts the ground layer lowest, then higher camera depth later, then lower ZIndex later, and
    /// later layers are hit-tested first. Example: layers at z 10 and z 50 on one camera give b - a
    /// = 40, so the z 10 layer sorts after the other and is tested first.
    /// </summary>
    int IComparer<PPTouchLayer>.Compare(PPTouchLayer a, PPTouchLayer b)
    {
        if (a == b)
            return 0;

        if (a == groundLayer)
            return -1;

        if (b == groundLayer)
            return 1;

        var depthCompare = b.camera.depth - a.camera.depth;
        if (depthCompare < -Mathf.Epsilon)
            return 1;
        if (depthCompare > Mathf.Epsilon)
            return -1;

        var zIndexCompare = b.ZIndex - a.ZIndex;
        if (zIndexCompare < -Mathf.Epsilon)
            return -1;
        if (zIndexCompare > Mathf.Epsilon)
            return 1;

        return 0;
    }
}
