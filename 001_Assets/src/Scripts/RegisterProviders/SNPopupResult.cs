namespace BravelandOnline.Core
{
	/// <summary>How a social network chooser ended: still open, a provider chosen, or closed without one.</summary>
	public enum SNPopupResult
	{
		Unknown = 0,
		Selected,
		Closed,
	}
}
