namespace RalteNex.Extras
{
	/// <summary>What the device tells about the player's place: the system language and country codes.</summary>
	public class PlatformExtrasData
	{
		public string systemLanguage;
		public string systemCountry;
	}
}
