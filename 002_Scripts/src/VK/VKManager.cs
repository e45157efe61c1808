/*
 * Connects the game to a VK sign-in plugin on Android through a Java class. Calls go out as static
 * calls on that class. Answers arrive at the helper's callback methods, on the object named by
 * ResolveHelperName, with a notification id that getResult turns into a Java result object.
 * Session wake-up, a new token and denied access are raised as Unity events, and request answers
 * go to the callback stored in UnityPluginManager under the id that the request call returned.
 * DoAwake opens the Java class and DoDestroy disposes it, so calls work only while the singleton
 * lives.
 */
using System;
using LitJson;
using UnityEngine;
using UnityEngine.Events;

namespace RalteNex.VK {
    public class VKSessionWakeUpEvent : UnityEvent<VKAuthorizationState> { }
    public class VKTokenEvent : UnityEvent<VKToken> { }
    public class VKErrorEvent : UnityEvent<VKError> { }

    public class VKManager : GlobalSingleton2<VKManager, VKManager.Behaviour> {
        public class Behaviour : GlobalSingletonHelper2<VKManager, Behaviour>
        {
            void _PPVK_Callback_WakeUpSession(string notificationId)
            {
                // The result is a Java reference, and the using block disposes it once the values
                // have been read.
                using(AndroidJavaObject result = _singleton._plugin.CallStatic<AndroidJavaObject>("getResult", notificationId)) {
                    // The state arrives as an int and is cast to VKAuthorizationState.
                    _singleton.receivedSessionWakeUp.Invoke((VKAuthorizationState)result.Get<int>("state"));
                }
            }

            void _PPVK_Callback_ReceivedNewToken(string notificationId)
            {
                using(AndroidJavaObject result = _singleton._plugin.CallStatic<AndroidJavaObject>("getResult", notificationId)) {
                    _singleton.receivedNewToken.Invoke(MakeToken(result));
                }
            }

            /// <summary>
            /// The error is copied out inside the using block, and the event is raised after the
            /// Java object has been disposed.
            /// </summary>
            void _PPVK_Callback_UserDeniedAccess(string notificationId)
            {
                VKError error = new VKError();
                using(AndroidJavaObject result = _singleton._plugin.CallStatic<AndroidJavaObject>("getResult", notificationId)) {
                    error.Code = (VKErrorCode)result.Get<int>("errorCode");
                    error.Reason = result.Get<string>("errorReason");
                    error.Message = result.Get<string>("errorMessage");
                }
                _singleton.userDeniedAccess.Invoke(error);
            }

            void _PPVK_Callback_Request(string notificationId)
            {
                // The callback is looked up by the notification id; when it is null the result is
                // built and then dropped.
                Action<VKRequestResult> callback = UnityPluginManager.ExtractCallback<Action<VKRequestResult>>(notificationId);
                VKRequestResult r = new VKRequestResult();
                using(AndroidJavaObject result = _singleton._plugin.CallStatic<AndroidJavaObject>("getResult", notificationId)) {
                    r.ErrorCode = (VKErrorCode)result.Get<int>("errorCode");
                    r.Error = result.Get<string>("errorMessage");
                    string response = result.Get<string>("response");
                    // An empty or missing response gives a null Response; otherwise the text is
                    // parsed as JSON.
                    r.Response = string.IsNullOrEmpty(response) ? null : JValue.FromJson(response);
                }
                if(callback != null) {
                    callback(r);
                }
            }
        }

        public readonly VKSessionWakeUpEvent receivedSessionWakeUp = new VKSessionWakeUpEvent();
        public readonly VKTokenEvent receivedNewToken = new VKTokenEvent();
        public readonly VKErrorEvent userDeniedAccess = new VKErrorEvent();

        AndroidJavaClass _plugin;

        /// <summary>
        /// Asks the plugin on every read; nothing is cached.
        /// </summary>
        public bool isLoggedIn { get { return _plugin.CallStatic<bool>("isLoggedIn"); } }

        protected override void DoAwake()
        {
            // Created when the singleton awakes, before any other method can use it.
            _plugin = new AndroidJavaClass("com.belsafen.tech.vk.Plugin");
        }
        protected override void DoDestroy()
        {
            _plugin.Dispose();
            _plugin = null;
        }

        protected override string ResolveHelperName()
        {
            return "PPVKManager";
        }

        public void Initialize(string appId, string apiVersion)
        {
            _plugin.CallStatic("initialize", appId, apiVersion);
        }

        public void WakeUpSession()
        {
            // The outcome arrives later through receivedSessionWakeUp, not as a return value.
            _plugin.CallStatic<string>("wakeUpSession");
        }

        public void Authorize(bool revoke, params string[] scopes)
        {
            // The scopes are passed to the plugin as a Java string array.
            _plugin.CallStatic<string>("authorize", revoke, scopes);
        }

        public void Deauthorize()
        {
            _plugin.CallStatic("deauthorize");
        }

        /// <summary>
        /// Returns false and leaves token unchanged when the plugin has no current token.
        /// </summary>
        public bool GetCurrentToken(ref VKToken token)
        {
            using(AndroidJavaObject result = _plugin.CallStatic<AndroidJavaObject>("getCurrentToken")) {
                if(result == null) {
                    return false;
                }
                token = MakeToken(result);
                return true;
            }
        }

        public void Request(Action<VKRequestResult> callback, string method, params string[] parameters)
        {
            // The plugin returns an id for the request, and the callback is stored under it so
            // that _PPVK_Callback_Request can find it.
            UnityPluginManager.StoreCallback(_plugin.CallStatic<string>("request", method, parameters), callback);
        }

        static VKToken MakeToken(AndroidJavaObject result)
        {
            return new VKToken { UserId = result.Get<string>("userId"), AccessToken = result.Get<string>("accessToken") };
        }
    }
}
