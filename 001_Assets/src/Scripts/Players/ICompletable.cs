namespace BravelandOnline.Core
{
	/// <summary>Something done in the background: wait for IsCompleted, then read IsSuccessful.</summary>
	public interface ICompletable
	{
		bool IsCompleted { get; }
		bool IsSuccessful { get; }
	}
}
