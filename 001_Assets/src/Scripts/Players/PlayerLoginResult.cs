namespace BravelandOnline.Core
{
	public enum PlayerLoginResult
	{
		Success,
		UpdateRequired,
		Failed,
		/// <summary>The server wants the player to choose a name first.</summary>
		Name,
	}
}
