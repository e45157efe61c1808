/*
 * Bridges a static Java class. Connect stores its callback under the id that the call returns, and
 * the helper's connect callback later reads the Boolean result and passes it back. Pause and
 * resume are reported from the helper while a singleton exists.
 */
using System;

using UnityEngine;

namespace RalteNex.Tapjoy {
    public class TapjoyManager : GlobalSingleton2<TapjoyManager, TapjoyManager.Behaviour> {
        public class Behaviour : GlobalSingletonHelper2<TapjoyManager, Behaviour>
        {
            void _PP_Callback_Connect(string notificationId)
            {
                bool connected;
                // The wrapper is disposed before the callback runs, so only the copied bool
                // reaches it.
                using(var data = UnityPluginManager.Android.RecoverData(notificationId)) {
                    connected = data.Call<bool>("booleanValue");
                }

                var callback = UnityPluginManager.ExtractCallback<Action<bool>>(notificationId);
                if(callback != null)
                    callback(connected);
            }

            void OnApplicationPause(bool paused)
            {
                if(_singleton != null)
                    _singleton._plugin.CallStatic(paused ? "reportPause" : "reportResume");
            }
        }

        AndroidJavaClass _plugin;

        protected override void DoAwake()
        {
            _plugin = new AndroidJavaClass("com.belsafen.tech.tapjoy.Plugin");
        }
        protected override void DoDestroy()
        {
            _plugin.Dispose();
            _plugin = null;
        }

        protected override string ResolveHelperName()
        {
            return "PPTapjoyManager";
        }

        protected override Behaviour AddHelper(GameObject obj)
        {
            return obj.AddComponent<TapjoyManagerHelper>();
        }

        public void SetUserId(string id)
        {
            // The string that setUser returns is discarded.
            _plugin.CallStatic<string>("setUser", id);
        }
        public void Connect(string appId, string appSecret, string userId, Action<bool> callback)
        {
            UnityPluginManager.StoreCallback(_plugin.CallStatic<string>("connect", appId, appSecret, userId), callback);
        }
    }

}
