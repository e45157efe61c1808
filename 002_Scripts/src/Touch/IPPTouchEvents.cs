/*
 * Touch phases, and the two touch layer modes, CancelAll and LeaveGrabbed.
 */
using UnityEngine;

#region PPTouchManager

public enum PPTouchState {
    Began,
    Moved,
    Stationary,
    Ended,
    Canceled
}

public enum PPTouchLayerMode {
    CancelAll,
    LeaveGrabbed
}
#endregion
