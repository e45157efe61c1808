namespace BravelandOnline.Core
{
	/// <summary>An operation that gives the account's name and the URL of its picture.</summary>
	public class RegisterProviderOperationPhoto : RegisterProviderOperation
	{
		public string imageUrl;
		public string name;
	}
}
