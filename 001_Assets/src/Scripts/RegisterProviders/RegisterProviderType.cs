/*
 * Provider kinds. TemporaryPremium shares the value 0 with None, so the two compare equal.
 */
namespace BravelandOnline.Core
{
    public enum RegisterProviderType
    {
        None = 0,
        Email = 1,
        VK = 2,
        FB = 3,

        TemporaryPremium = None,
    }
}
