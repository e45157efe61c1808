/*
 * City music paths; CityScreen plays one at random on start.
 */
namespace BravelandOnline.Core
{
	public static partial class Tables
	{
		public static readonly string[] CityMusic = { "Music/city_day", "Music/city_evening" };
	}
}
