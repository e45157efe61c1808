/*
 * Maps a group name to its creature ids; the only group is "animals", with four creatures.
 */
using System.Collections.Generic;

namespace BravelandOnline.Core
{
	public static partial class Tables
	{
		public static readonly Dictionary<string, List<string>> CreatureGroups = new Dictionary<string, List<string>>
		{
			{ "animals", new List<string> { "Wolf", "Bear", "Bat", "Cerberus" } },
		};
	}
}
