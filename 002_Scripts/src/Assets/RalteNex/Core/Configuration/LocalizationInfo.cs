/*
 * Serializable per-locale settings (folder code, title, fallback font, wrap and font-size factors)
 * and the template replacement rules Localization applies to loaded strings.
 */
using System;
using UnityEngine;

namespace RalteNex
{
    [Serializable]
    public class LocalizationInfo
    {
        public SystemLanguage language;
        public string code;
        public string title;
        public Font fallbackFont;
        public string wrapChars;
        public float wrapFactor = 1f;
        public float fontSizeFactor = 1f;
    }

    [Serializable]
    public class LocalizationReplacement
    {
        public string template;
        public string value;
        public bool isLocalized;
    }
}
