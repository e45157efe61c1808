namespace BravelandOnline.Core
{
	/// <summary>A save in progress.</summary>
	public interface ISaveManagerSaveResult : ICompletable
	{
	}
}
