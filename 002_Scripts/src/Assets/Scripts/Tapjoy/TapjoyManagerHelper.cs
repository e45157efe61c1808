/*
 * Concrete helper component that TapjoyManager.AddHelper attaches.
 */
namespace RalteNex.Tapjoy {
    public class TapjoyManagerHelper : TapjoyManager.Behaviour
    {
    }
}
