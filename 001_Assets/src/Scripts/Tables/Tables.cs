namespace BravelandOnline.Core
{
	/// <summary>The game's fixed data.</summary>
	public static partial class Tables
	{
		public static readonly string[] CityMusic = { "Music/city_day", "Music/city_evening" };
	}
}
