/*
 * Concrete helper component that AddHelper attaches; its behaviour is inherited unchanged.
 */
using UnityEngine;

namespace RalteNex.GA
{
    public class GoogleAnalyticsHelper : GoogleAnalytics.Behaviour
    {
    }
}
