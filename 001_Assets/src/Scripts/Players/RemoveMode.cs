/*
 * Logout modes: None, or SaveDelete, which is used when the server rejects the stored token.
 */
namespace BravelandOnline.Core
{
	public enum RemoveMode
	{
		None,
		SaveDelete,
	}
}
