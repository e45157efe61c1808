/*
 * Holds the system language code and country code gathered when the manager awakes.
 */
namespace RalteNex.Extras
{
	public class PlatformExtrasData
	{
		public string systemLanguage;
		public string systemCountry;
	}
}
