namespace BravelandOnline.Core
{
	/// <summary>What a logout does with the local save.</summary>
	public enum RemoveMode
	{
		None,
		SaveDelete,
	}
}
