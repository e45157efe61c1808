namespace BravelandOnline.Core
{
	/// <summary>Something a register provider does in the background: wait for IsCompleted, then read IsSuccessful.</summary>
	public class RegisterProviderOperation
	{
		public bool IsCompleted { get; set; }

		public bool IsSuccessful { get; set; }
	}
}
