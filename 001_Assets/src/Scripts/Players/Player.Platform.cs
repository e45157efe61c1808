/*
 * Reports whether a game exists (level above 0), and records the registration type and time in the
 * saved cache.
 */
using System;

namespace BravelandOnline.Core
{
	public partial class Player
	{
		public bool hasContent
		{
			get { return level > 0; }
		}

		public void OnRegistered(RegisterProviderType type)
		{
			cache.registerType = type;
			cache.registerTimeUtc = DateTime.UtcNow;
			SaveManager.current.SaveCache(this);
		}
	}
}
