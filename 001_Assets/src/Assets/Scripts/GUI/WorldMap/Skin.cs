using UnityEngine;

namespace BravelandOnline
{
    /// <summary>The clips a hero skin plays in a place (the world map...), kept in Resources/Skins/&lt;place&gt;/&lt;skin&gt;.</summary>
    public class Skin : ScriptableObject
    {
        public FTRuntime.SwfClipAsset walkAnimation;
        public FTRuntime.SwfClipAsset idleAnimation;

        public static Skin Find(string place, string skinId)
        {
            if (string.IsNullOrEmpty(skinId))
                return null;
            return Resources.Load<Skin>("Skins/" + place + "/" + skinId);
        }
    }
}
