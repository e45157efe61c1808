/*
 * Two settable flags, completed and successful; subclasses add the result data.
 */
namespace BravelandOnline.Core
{
    public class RegisterProviderOperation
    {
        public bool IsCompleted { get; set; }

        public bool IsSuccessful { get; set; }
    }
}
