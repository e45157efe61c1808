namespace BravelandOnline.Core
{
	/// <summary>A save in progress.</summary>
	public interface ISaveManagerSaveResult
	{
		bool IsCompleted { get; }
		bool IsSuccessful { get; }
	}
}
