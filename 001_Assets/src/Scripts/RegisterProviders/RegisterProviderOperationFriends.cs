/*
 * An operation result that carries a FriendData array next to the base flags.
 */
namespace BravelandOnline.Core
{
    public class RegisterProviderOperationFriends : RegisterProviderOperation
    {
        public FriendData[] data;
    }
}
