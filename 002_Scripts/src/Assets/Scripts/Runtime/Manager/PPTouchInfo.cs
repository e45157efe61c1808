/*
 * Wraps each active touch in pooled handles that share one pooled PPTouchData. The manager creates
 * a base handle per finger, and Retain adds more handles onto the same data, each raising
 * RetainCount. The data returns to its pool only when the last handle is released. Once one handle
 * claims the touch exclusively, every other handle reports Canceled.
 */
using System.Collections.Generic;
using UnityEngine;

public class PPTouchInfo
{
    /// <summary>
    /// True for the handle the manager creates; that handle can only be released through
    /// Release(true).
    /// </summary>
    internal bool Base;
    internal PPTouchData Data;

    private static readonly Stack<PPTouchInfo> touchInfoPool = new Stack<PPTouchInfo>();

    public Vector2 ScreenPosition => Data.ScreenPosition;
    public Vector2 ScreenOrigin => Data.ScreenOrigin;
    public Vector2 Position => Data.Position;
    public Vector2 Origin => Data.Origin;

    public PPTouchState State
    {
        get
        {
            if (Data.Canceled || Data.Exclusive != null && Data.Exclusive != this)
                return PPTouchState.Canceled;
            return Data.State;
        }
    }

    public bool IsRetainedExclusive => Data.Exclusive != null;
    public bool IsExclusive => Data.Exclusive == this;

    /// <summary>
    /// Returns null while any handle holds the touch exclusively, so no new sharer can join an
    /// owned touch.
    /// </summary>
    public PPTouchInfo Retain()
    {
        return IsRetainedExclusive ? null : Init(this);
    }

    public PPTouchInfo RetainExclusive()
    {
        if (IsRetainedExclusive)
            return null;

        var touch = Init(this);
        touch.Data.Exclusive = touch;

        return touch;
    }

    /// <summary>
    /// Fails whenever an exclusive holder exists, even if this handle is that holder.
    /// </summary>
    public bool UpgradeToExclusive()
    {
        if (IsRetainedExclusive)
            return false;

        Data.Exclusive = this;

        return true;
    }

    public void Release()
    {
        Release(false);
    }

    /// <summary>
    /// Undoes one Retain. With RetainCount 2, releasing a handle leaves 1 and the data stays live;
    /// releasing the last one reaches 0 and pools the data. A base handle is refused unless isBase
    /// is true, which the manager passes from RemoveTouch.
    /// </summary>
    internal void Release(bool isBase)
    {
        if (Base && !isBase)
        {
            Debug.LogWarning("Can't release base touch");
            return;
        }
        Base = false;
        Data.RetainCount--;
        Data.Infos.Remove(this);

        touchInfoPool.Push(this);

        if (Data.Exclusive == this)
            Data.Exclusive = null;
        if (Data.RetainCount == 0)
            Data.Release();

        Data = null;
    }

    public void Cancel()
    {
        Data.Canceled = true;
    }

    internal static PPTouchInfo Init(Touch t)
    {
        var touch = touchInfoPool.Count > 0 ? touchInfoPool.Pop() : new PPTouchInfo();
        touch.Base = true;
        var data = PPTouchData.New();
        data.FingerId = t.fingerId;
        data.RetainCount = 1;
        data.State = PPTouchState.Began;

        data.Infos.Add(touch);
        touch.Data = data;

        return touch;
    }

    internal static PPTouchInfo InitMouse(int fingerId)
    {
        var touch = touchInfoPool.Count > 0 ? touchInfoPool.Pop() : new PPTouchInfo();
        touch.Base = true;
        var data = PPTouchData.New();
        data.FingerId = fingerId;
        data.RetainCount = 1;
        data.State = PPTouchState.Began;

        data.Infos.Add(touch);
        touch.Data = data;

        return touch;
    }

    /// <summary>
    /// Shares t's data instead of copying it, so the manager's position and state updates reach
    /// every handle.
    /// </summary>
    internal static PPTouchInfo Init(PPTouchInfo t)
    {
        var touch = touchInfoPool.Count > 0 ? touchInfoPool.Pop() : new PPTouchInfo();

        touch.Base = false;
        t.Data.RetainCount++;
        touch.Data = t.Data;

        t.Data.Infos.Add(touch);

        return touch;
    }
}

internal class PPTouchData
{
    public Vector2 ScreenPosition;
    public Vector2 ScreenOrigin;
    public Vector2 Position;
    public Vector2 Origin;
    public PPTouchState State;
    public int FingerId;
    public PPTouchLayer Layer;
    public bool Canceled;
    /// <summary>
    /// 0 means the touch did not start in the layer's cancel area, and 1 means it did. 2 means it
    /// also ended there while no handle held it exclusively.
    /// </summary>
    public int Cancellable;
    public List<PPTouchInfo> Infos = new List<PPTouchInfo>();
    public int RetainCount;

    public PPTouchInfo Exclusive;
    private static readonly Stack<PPTouchData> touchDataPool = new Stack<PPTouchData>();

    public static PPTouchData New()
    {
        return touchDataPool.Count > 0 ? touchDataPool.Pop() : new PPTouchData();
    }

    public void Release()
    {
        // A completed cancel gesture that was not itself canceled flags its layer, and the next
        // SyncTouches turns that flag into the layer's Canceled.
        if (Cancellable == 2 && !Canceled)
            Layer.gotCancelCheck = true;

        Infos.Clear();
        RetainCount = 0;

        Exclusive = null;
        Layer = null;
        Canceled = false;
        Cancellable = 0;
        touchDataPool.Push(this);
    }

    internal void CheckCancellable(Vector3 pos)
    {
        if (Cancellable != 1)
            return;

        if (Exclusive != null)
            return;

        if (Layer.CancelCheckDelegate == null)
            return;

        if (!Layer.CancelCheckDelegate(pos))
            return;

        Cancellable = 2;
    }
}
