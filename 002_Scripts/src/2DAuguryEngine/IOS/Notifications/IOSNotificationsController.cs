/*
 * Bit flags for notification kinds, combined with bitwise OR; None is zero.
 */
using System;
using UnityEngine;

#region IOS Notifications


namespace RalteNex.Notifications {
    [Flags]
    public enum NotificationType : uint {
        None = 0,
        Badge = 1 << 0, 
        Sound = 1 << 1,
        Alert = 1 << 2
    }
}
#endregion
