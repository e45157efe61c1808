/*
 * ScriptableObject holding walk and idle clips. Find loads one from Resources at Skins, then
 * place, then skinId, and returns null for a null or empty skinId.
 */
using UnityEngine;

namespace BravelandOnline
{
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
