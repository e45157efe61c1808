/*
 * Holds the locale list, text replacement rules and loading flags that Localization reads from
 * Resources on first use; GetSystemLanguage is overridable.
 */
using LitJson;
using UnityEngine;

namespace RalteNex
{
    public class LocalizationConfiguration : ScriptableObject
    {
        public LocalizationInfo[] locales;
        public LocalizationReplacement[] replacements;
        public bool fallbackOnMissing;
        public bool useJsonTxtExtension = true;

        public virtual SystemLanguage GetSystemLanguage()
        {
            return Application.systemLanguage;
        }
    }
}
