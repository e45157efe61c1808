/*
 * Lists the four outcomes a player login can return.
 */
namespace BravelandOnline.Core
{
	public enum PlayerLoginResult
	{
		Success,
		UpdateRequired,
		Failed,
		Name,
	}
}
