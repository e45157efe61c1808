/*
 * Base class for touch buttons that holds the touch rectangle, the tap sound and the tap
 * callbacks, and works out which touch layer a button listens to. Subclasses poll touches in their
 * own Update, hit-test them with CheckPosition, and call DoTap, which plays the sound, invokes Tap
 * and can send a message up the hierarchy. Awake must run first, because it caches the transform
 * that CheckPosition reads and requests the sound that OnDestroy releases.
 */
using System;
using UnityEngine;

public abstract class PPButtonBase : MonoBehaviour
{
    public bool IsEnabled = true;
    public PPAudioClipAlias TapSound;
    /// <summary>
    /// Rectangle in local units around the transform position; it is scaled by lossyScale when
    /// hit-testing.
    /// </summary>
    public Rect TouchArea;
    public Action<PPButtonBase> Tap;
    public bool SendMessageOnTap = false;
    public bool TriggerOnCancel = false;
    public bool ShouldReceiveInput = true;
    public int Index;
    public string Tag;
    public GameObject ObjectReference;
    public Component ComponentReference;
    public PPTouchLayer TouchLayer
    {
        get
        {
            // Resolved once and then cached, falling back to the touch manager's ground layer when
            // no TouchLayerArea layer is found; the setter replaces the cached value.
            if (_touchLayer == null)
            {
                var layer = TouchLayerArea.FindLayer(this);
                _touchLayer = layer ? layer.Layer : GlobalSingletonBehaviour<PPTouchManager>.current.groundLayer;
            }
            return _touchLayer;
        }

        set
        {
            _touchLayer = value;
        }
    }
    /// <summary>
    /// Hides Component.transform and stays null until Awake assigns it.
    /// </summary>
    protected Transform transform;
    private PPTouchLayer _touchLayer;
    private PPSound _sound;
    private Rect _rect;
    private int _lastRect;
    public bool fireAction { get; protected set; }

    public bool CheckPosition(Vector2 p)
    {
        // The world rectangle is rebuilt at most once per frame, so a move later in the same frame
        // shows up only on the next frame.
        if (_lastRect != Time.frameCount)
        {
            _lastRect = Time.frameCount;
            var v = transform.position;
            var sc = transform.lossyScale;
            var x = v.x + TouchArea.x * sc.x;
            var y = v.y + TouchArea.y * sc.y;
            var w = TouchArea.width * sc.x;
            var h = TouchArea.height * sc.y;
            // Negative scale flips the rectangle, and normalising it keeps Contains working.
            // Example: position x 10, TouchArea x -1 with width 2, and scale x -2 give x 12 and
            // width -4, which become x 8 and width 4, covering 8..12.
            if (w < 0) { x += w; w = -w; }
            if (h < 0) { y += h; h = -h; }
            _rect.Set(x, y, w, h);
        }
        return _rect.Contains(p);
    }

    protected virtual void OnDrawGizmosSelected()
    {
        Gizmos.color = IsEnabled ? Color.yellow : Color.gray;
        var v = gameObject.transform.position;
        var sc = gameObject.transform.lossyScale;
        var r = TouchArea;
        Gizmos.DrawLine(new Vector3(v.x + r.xMin * sc.x, v.y + r.yMin * sc.y, v.z), new Vector3(v.x + r.xMax * sc.x, v.y + r.yMin * sc.y, v.z));
        Gizmos.DrawLine(new Vector3(v.x + r.xMax * sc.x, v.y + r.yMin * sc.y, v.z), new Vector3(v.x + r.xMax * sc.x, v.y + r.yMax * sc.y, v.z));
        Gizmos.DrawLine(new Vector3(v.x + r.xMax * sc.x, v.y + r.yMax * sc.y, v.z), new Vector3(v.x + r.xMin * sc.x, v.y + r.yMax * sc.y, v.z));
        Gizmos.DrawLine(new Vector3(v.x + r.xMin * sc.x, v.y + r.yMax * sc.y, v.z), new Vector3(v.x + r.xMin * sc.x, v.y + r.yMin * sc.y, v.z));
    }

    protected virtual void Awake()
    {
        if (TapSound!=null)
        {
            _sound = TapSound.RequestSound();
        }
        transform = base.transform;
    }
    protected virtual void OnDestroy()
    {
        Tap = null;
        if (_sound != null)
        {
            GlobalSingleton<PPSoundManager>.current.ReleaseSound(_sound);
        }
    }

    protected void DoTap()
    {
        if (!IsEnabled) return;
        // The sound requested in Awake is used when there is one; otherwise the alias is passed
        // straight to the sound manager.
        if (_sound != null)
        {
            GlobalSingleton<PPSoundManager>.current.PlaySound(_sound);
        }
        else
        {
            GlobalSingleton<PPSoundManager>.current.PlaySound(TapSound);
        }
        if (Tap != null)
        {
            Tap(this);
        }
        // Example: on a GameObject named Play, ancestors receive OnButtonPlayTap.
        if (SendMessageOnTap)
        {
            SendMessageUpwards("OnButton" + name + "Tap", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
