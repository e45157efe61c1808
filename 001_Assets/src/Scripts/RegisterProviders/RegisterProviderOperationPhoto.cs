/*
 * An operation result that adds an image URL and a name.
 */
namespace BravelandOnline.Core
{
    public class RegisterProviderOperationPhoto : RegisterProviderOperation
    {
        public string imageUrl;
        public string name;
    }
}
