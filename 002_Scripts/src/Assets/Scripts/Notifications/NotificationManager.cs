/*
 * Schedules and cancels local notifications through a static Java class that is opened on first
 * use. Only types added through RegisterNotifications can be scheduled.
 * CancelAllLocalNotifications cancels that registered set, passed as an array that is cached until
 * the set changes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace RalteNex.Notifications {
    public sealed class NotificationManager : GlobalSingletonBehaviour<NotificationManager>
    {
        private HashSet<int> _notificationTypes = new HashSet<int>();

        [NonSerialized]
        private int[] _notificationTypesCache;

        [NonSerialized]
        private AndroidJavaClass _plugin;
        AndroidJavaClass plugin { get { return _plugin ?? (_plugin = new AndroidJavaClass("com.belsafen.tech.notifications.NotificationManager")); } }

        protected override void DoDestroy()
        {
            if(_plugin != null) {
                _plugin.Dispose();
                _plugin = null;
            }

            base.DoDestroy();
        }

        protected override string ResolveGameObjectName()
        {
            return "PPNotificationManager";
        }

        public void RegisterNotifications(params int[] types)
        {
            if(types == null)
                return;

            for(int i = 0; i < types.Length; ++i)
                _notificationTypes.Add(types[i]);

            // The set ignores duplicates, and dropping the cache makes the next cancel rebuild the
            // array.
            _notificationTypesCache = null;
        }

        public void Register(NotificationType types, bool remote)
        {
        }

        public void ScheduleLocalNotification(DateTime dateTime, int type, string message)
        {
            if(!_notificationTypes.Contains(type)) {
                Debug.LogWarning("Notification with type " + type + " is not registered");
                return;
            }

            // The delay is whole seconds from now, truncated toward zero: a time 90.7 s ahead
            // gives 90, and a past time gives a negative value.
            plugin.CallStatic("scheduleLocalNotification", (int)(dateTime.ToUniversalTime() - DateTime.UtcNow).TotalSeconds, type, message);
        }

        public void CancelAllLocalNotifications()
        {
            // With nothing registered, an empty array is passed.
            if(_notificationTypesCache == null) {
                _notificationTypesCache = new int[_notificationTypes.Count];
                _notificationTypes.CopyTo(_notificationTypesCache);
            }

            plugin.CallStatic("cancelLocalNotifications", _notificationTypesCache);
        }
    }
}
