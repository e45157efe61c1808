/*
 * Pairs a creature faction with a skin id, which defaults to the lowercased faction name. It loads
 * sprite bundles named with a faction suffix.
 */
namespace BravelandOnline.Core
{
	public class PlayerFaction
	{
		public readonly CreatureFaction faction;

		public string currentSkinId;

		public PlayerFaction(CreatureFaction faction)
		{
			this.faction = faction;
			currentSkinId = faction.ToString().ToLowerInvariant();
		}

		public PPSpriteBundle GetSpriteBundle(string name)
		{
			return PPSpriteBundle.Load(name + "_" + faction);
		}
	}
}
