/*
 * Concrete helper component that AddHelper attaches to receive the billing callbacks.
 */
using UnityEngine;

namespace RalteNex.GooglePlay.Billing
{
    public class GooglePlayBillingManagerBehaviour : GooglePlayBillingManager.Behaviour
    {
    }
}
