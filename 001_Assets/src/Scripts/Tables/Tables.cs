namespace BravelandOnline.Core
{
	/// <summary>The game's fixed data.</summary>
	public static partial class Tables
	{
		/// <summary>Music played in the city and on the start screens (resource paths).</summary>
		public static readonly string[] CityMusic = { "Music/city_day", "Music/city_evening" };
	}
}
