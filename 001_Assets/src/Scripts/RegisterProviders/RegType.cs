/*
 * Distinguishes registering a new account from logging into an existing one.
 */
namespace BravelandOnline.Core
{
    public enum RegType
    {
        Register,
        Login,
    }
}
