/*
 * Bridges analytics reporting to a static Java plugin class. The singleton opens the class on
 * awake and reports a start and a session start, and on destroy it reports a stop and releases the
 * class. Its helper component, attached by AddHelper to the object named by ResolveHelperName,
 * turns app pause and resume into stop and start reports. LogEvent passes category, action, label
 * and value through unchanged.
 */
using UnityEngine;

namespace RalteNex.GA {
    
    
    public class GoogleAnalytics : GlobalSingleton2<GoogleAnalytics, GoogleAnalytics.Behaviour>
    {
        public class Behaviour : GlobalSingletonHelper2<GoogleAnalytics, Behaviour>
        {
            void OnApplicationPause(bool paused)
            {
                // The helper can get pause events while no singleton exists, and the report is
                // skipped then.
                if(_singleton != null)
                    _singleton._analytics.CallStatic(paused?"reportStop":"reportStart");
            }
        }

        AndroidJavaClass _analytics;

        protected override void DoAwake()
        {
            _analytics = new AndroidJavaClass("com.belsafen.tech.ga.Plugin");
            _analytics.CallStatic("reportStart");
            _analytics.CallStatic("logSessionStart");
        }
        protected override void DoDestroy()
        {
            _analytics.CallStatic("reportStop");
            _analytics.Dispose();
        }

        protected override string ResolveHelperName()
        {
            return "PPGoogleAnalytics";
        }

        protected override Behaviour AddHelper(GameObject obj)
        {
            return obj.AddComponent<GoogleAnalyticsHelper>();
        }

        public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
        {
            _analytics.CallStatic("logEvent", eventCategory, eventAction, eventLabel, value);
        }
    }

}
