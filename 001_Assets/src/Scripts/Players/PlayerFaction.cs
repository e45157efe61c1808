namespace BravelandOnline.Core
{
	/// <summary>The faction the player plays for, as the screens show it: its hero skin and its own sprite bundles.</summary>
	public class PlayerFaction
	{
		public readonly CreatureFaction faction;

		/// <summary>The hero skin shown for the faction (Skin.Find).</summary>
		public string currentSkinId;

		public PlayerFaction(CreatureFaction faction)
		{
			this.faction = faction;
			currentSkinId = faction.ToString().ToLowerInvariant();
		}

		/// <summary>The faction's version of a sprite bundle: "&lt;name&gt;_&lt;Faction&gt;".</summary>
		public PPSpriteBundle GetSpriteBundle(string name)
		{
			return PPSpriteBundle.Load(name + "_" + faction);
		}
	}
}
