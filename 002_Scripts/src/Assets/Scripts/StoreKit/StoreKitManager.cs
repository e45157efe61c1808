/*
 * Global singleton behaviour with no members of its own.
 */
namespace RalteNex.StoreKit {
    public class StoreKitManager : GlobalSingletonBehaviour<StoreKitManager>
    {
    }
}
