/*
 * Reports whether something has finished and whether it succeeded.
 */
namespace BravelandOnline.Core
{
	public interface ICompletable
	{
		bool IsCompleted { get; }
		bool IsSuccessful { get; }
	}
}
