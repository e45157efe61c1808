using System.Collections.Generic;

namespace BravelandOnline.Core
{
	/// <summary>The creature effects' fixed data: the groups of creatures that features single out.</summary>
	public static partial class Tables
	{
		/// <summary>Creature class names by group ("animals": the beasts that BeastsPunisherFeature hits harder).</summary>
		public static readonly Dictionary<string, List<string>> CreatureGroups = new Dictionary<string, List<string>>
		{
			{ "animals", new List<string> { "Wolf", "Bear", "Bat", "Cerberus" } },
		};
	}
}
