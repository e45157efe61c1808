using System;

namespace BravelandOnline.Core
{
	public partial class Player
	{
		/// <summary>True once the player has a game: a new one started, or one loaded.</summary>
		public bool hasContent
		{
			get { return level > 0; }
		}

		/// <summary>The game is now held by an account of this kind: the device remembers it.</summary>
		public void OnRegistered(RegisterProviderType type)
		{
			cache.registerType = type;
			cache.registerTimeUtc = DateTime.UtcNow;
			SaveManager.current.SaveCache(this);
		}
	}
}
