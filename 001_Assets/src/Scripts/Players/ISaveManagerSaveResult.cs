/*
 * Completion status of a save, with no members beyond ICompletable.
 */
namespace BravelandOnline.Core
{
	public interface ISaveManagerSaveResult : ICompletable
	{
	}
}
