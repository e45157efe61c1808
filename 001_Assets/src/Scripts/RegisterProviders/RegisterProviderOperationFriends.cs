namespace BravelandOnline.Core
{
	/// <summary>An operation that gives friends of the account (data, once completed successfully).</summary>
	public class RegisterProviderOperationFriends : RegisterProviderOperation
	{
		public FriendData[] data;
	}
}
