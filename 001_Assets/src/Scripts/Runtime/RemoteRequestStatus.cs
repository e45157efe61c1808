/*
 * Request states. Complete, Completed and Successful are aliases equal to Success.
 */
namespace BravelandOnline.Core
{
	public enum RemoteRequestStatus
	{
		Working,
		Success,
		Error,

		Complete = Success,
		Completed = Success,
		Successful = Success,
	}
}
