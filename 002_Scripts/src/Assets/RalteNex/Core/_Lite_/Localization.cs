/*
 * Static string table loaded lazily from JSON text assets under Resources. The first access to the
 * language list reads the configuration asset and lets LoadLanguages subscribers adjust it once.
 * The current locale comes from the saved PlayerPrefs "Language" code, otherwise from the system
 * language. The part of an id before its first dot names a resource file, which is loaded on first
 * lookup and flattened into dotted keys across string, integer and double tables. Strings missing
 * from the current locale can fall back to English data, and configured templates are substituted
 * after lookup.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LitJson;
using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// Allows for resource based string localization similar to .Net's ResourceManager.
	/// </summary>
	public static class Localization
	{
	    /// <summary>
	    /// Used as the fallback locale and as the built-in entry when nothing is configured.
	    /// </summary>
	    private const SystemLanguage DefaultLanguage = SystemLanguage.English;

	    /// <summary>
	    /// Per-locale cache, where loaded records every resource prefix already attempted,
	    /// including ones with no asset, so each is read at most once until Clear.
	    /// </summary>
	    private class LocaleData
	    {
	        public readonly List<string> loaded = new List<string>(10);
	        public readonly Dictionary<string, string> resources = new Dictionary<string, string>();
            public readonly Dictionary<string, double> resourcesDoubles = new Dictionary<string, double>();
	        public readonly Dictionary<string, long> resourcesInts = new Dictionary<string, long>();

	        public string localePath
	        {
	            get; private set;
	        }

	        public void Clear()
	        {
	            loaded.Clear();
	            resources.Clear();
                resourcesDoubles.Clear();
	            resourcesInts.Clear();
	        }

	        public void SetLocale(LocalizationInfo info)
	        {
	            // Example: code "de" gives "Localization/de/", and null gives "Localization/";
	            // cached tables are dropped so strings reload from the new folder.
	            localePath = info != null ? "Localization/" + info.code + "/" : "Localization/";
	            Clear();
	        }
	    }

        /// <summary>
        /// Indexed by the integer value of SystemLanguage, so the order must follow that enum.
        /// </summary>
        private static readonly string[] _systemLanguageCodes =
        {
            "af", "ar", "eu", "be", "bg", "ca", "zh", "cs", "da", "nl",
            "en", "et", "fo", "fi", "fr", "de", "el", "he", "hu", "is",
            "id", "it", "ja", "ko", "lv", "lt", "no", "pl", "pt", "ro",
            "ru", "sr", "sk", "sl", "es", "sv", "th", "tr", "uk", "vi",
            "cn", "cn", null
        };

        private static Dictionary<SystemLanguage, LocalizationInfo> _languagesInternal;
        private static List<LocalizationReplacement> _replacementsInternal;

        /// <summary>
        /// Unknown means unresolved; the first read of currentLocale resolves it.
        /// </summary>
        private static SystemLanguage _currentLocale = SystemLanguage.Unknown;

        private static LocaleData _currentData = new LocaleData();
        /// <summary>
        /// Non-null only when the configuration enables fallbackOnMissing; it then points at the
        /// English folder.
        /// </summary>
        private static LocaleData _fallbackData = null;

        private static EventHandler<LoadLocalesEventArgs> _loadLanguages;

        /// <summary>
        /// ".json" by default, or null when useJsonTxtExtension is off, so the path then gets no
        /// suffix.
        /// </summary>
        private static string _resourceSuffix;

        public static SystemLanguage currentLocale
        {
            get
            {
                // A missing or unconfigured saved code resolves to Unknown, which makes the setter
                // pick the system language without saving it.
                if (_currentLocale == SystemLanguage.Unknown)
                    currentLocale = ResolveCode(PlayerPrefs.GetString("Language"));

                return _currentLocale;
            }
            set
            {
				var persist = true;
				// Unknown means following the system language, so the saved choice is deleted and
				// the resolved value is not persisted.
				if (value == SystemLanguage.Unknown) {
					value = GetSystemLanguage ();
					if (PlayerPrefs.HasKey ("Language")) {
						PlayerPrefs.DeleteKey ("Language");
						PlayerPrefs.Save ();
					}
					persist = false;
				}

                LocalizationInfo info;
                // Fallback order is the requested language, then English, then the first entry the
                // dictionary enumerates; for example, with only French and German configured and a
                // Japanese system, English is missing, so the first entry wins.
                if (!languages.TryGetValue(value, out info))
                {
                    value = DefaultLanguage;
                    if (!languages.TryGetValue(value, out info) && languages.Count > 0)
                    {
                        foreach (var pair in languages)
                        {
                            value = pair.Key;
                            info = pair.Value;
                            break;
                        }
                    }
                }

                // Setting the same locale again keeps the cached data and skips saving.
                if (_currentLocale == value)
                    return;

                _currentLocale = value;
                // Info stays null only when no language is available; the locale then returns to
                // Unknown and all caches are emptied.
                if (info == null)
                {
                    _currentLocale = SystemLanguage.Unknown;
                    _currentData.SetLocale(null);
                    Clear();
                    return;
                }

                _currentData.SetLocale(info);
				if (persist) {
					PlayerPrefs.SetString ("Language", info.code);
					PlayerPrefs.Save ();
				}
            }
        }

        private static Dictionary<SystemLanguage, LocalizationInfo> languages
        {
            // The first access runs the configuration load.
            get { return _languagesInternal ?? OnLoadLanguages(); }
        }

		public static Font GetLocaleFallbackFont(SystemLanguage language)
		{
			LocalizationInfo info;
			if (!languages.TryGetValue(language, out info)) {
				return null;
			}
			return info.fallbackFont;
		}

	    public static int CalculateLocaleFontSize(SystemLanguage language, int size)
        {
            LocalizationInfo info;
            // A factor at or below 0, or within epsilon of 1, leaves the size alone; size 20 with
            // factor 1.25 gives 25.
            if (!languages.TryGetValue(language, out info) || info.fontSizeFactor <= 0f || Math.Abs(info.fontSizeFactor - 1f) < Mathf.Epsilon)
            {
                return size;
            }
            return Mathf.RoundToInt(size * info.fontSizeFactor);
        }

		public static int CalculateLocaleWrap(SystemLanguage language, int wrap)
		{
			LocalizationInfo info;
			if (!languages.TryGetValue(language, out info) || info.wrapFactor <= 0f || Math.Abs(info.wrapFactor - 1f) < Mathf.Epsilon)
			{
				return wrap;
			}
			// Clamped to at least 1: wrap 3 with factor 0.1 rounds to 0 and becomes 1.
			return Mathf.Max(1, Mathf.RoundToInt(wrap * info.wrapFactor));
		}

		public static string GetLocaleWrapChars(SystemLanguage language)
		{
			LocalizationInfo info;
			if (!languages.TryGetValue(language, out info))
			{
				return string.Empty;
			}
			return info.wrapChars ?? string.Empty;
		}

	    public static event EventHandler<LoadLocalesEventArgs> LoadLanguages
	    {
	        add
	        {
	            // Once languages are loaded, new handlers are dropped without ever being called.
	            if (_languagesInternal != null)
	                return;

	            _loadLanguages += value;
	        }
	        remove { _loadLanguages -= value; }
	    }

        public static string GetSystemLanguageCode(SystemLanguage lang)
        {
            var pos = (int)lang;
            // Values outside the table give null.
            if (pos < 0 || pos >= _systemLanguageCodes.Length)
                return null;
            return _systemLanguageCodes[pos];
        }

        public static SystemLanguage ResolveCode(string code)
        {
            if (string.IsNullOrEmpty(code))
                return SystemLanguage.Unknown;

            // Exact, case-sensitive match against the configured codes, so a removed locale's
            // saved code resolves to Unknown.
            foreach (var pair in languages)
            {
                if (pair.Value.code == code)
                    return pair.Key;
            }
            return SystemLanguage.Unknown;
        }

        public static string GetLocaleCode(SystemLanguage language)
        {
            LocalizationInfo info;
            if (!languages.TryGetValue(language, out info))
            {
                return null;
            }
            return info.code;
        }

        public static string GetLocaleName(SystemLanguage language)
        {
            LocalizationInfo info;
            if (!languages.TryGetValue(language, out info))
            {
                return null;
            }
            return info.title;
        }

        public static bool TryGetMessage(string id, out string message)
        {
            // Reading currentLocale here may trigger the configuration load and locale resolution.
            if (currentLocale == SystemLanguage.Unknown)
            {
                message = null;
                return false;
            }
            return TryGetMessageInternal(id, _currentData, out message);
        }

		public static bool TryGetInt(string id, out int value)
		{
		    if (currentLocale == SystemLanguage.Unknown)
		    {
		        value = default(int);
		        return false;
		    }

			// Example: "Stats.Max" loads resource "Stats" first; ids without a dot, or with one at
			// index 0, load nothing.
			var l0 = id.IndexOf ('.');
			if (l0 > 0) {
				Load (id, l0, _currentData);
			}
		    long value64;
			if (_currentData.resourcesInts.TryGetValue(id, out value64))
			{
			    // Integers are tried first; the cast truncates longs outside int range, and
			    // doubles truncate toward zero, so 2.9 becomes 2.
			    value = (int) value64;
			    return true;
			}
            double valueD;
            if (_currentData.resourcesDoubles.TryGetValue(id, out valueD))
            {
                value = (int)valueD;
                return true;
            }
		    value = default(int);
			return false;
		}

        public static bool TryGetFloat(string id, out float value)
        {
            if (currentLocale == SystemLanguage.Unknown)
            {
                value = 0f;
                return false;
            }

            var l0 = id.IndexOf('.');
            if (l0 > 0)
            {
                Load(id, l0, _currentData);
            }

            double valueD;
            // The reverse of TryGetInt: doubles are tried first, then integers are widened.
            if (_currentData.resourcesDoubles.TryGetValue(id, out valueD))
            {
                value = (float)valueD;
                return true;
            }
		    long value64;
			if (_currentData.resourcesInts.TryGetValue(id, out value64))
			{
			    value = value64;
			    return true;
			}
            value = 0f;
            return false;
        }

        public static string GetMessageDefault(string id, string defaultMessage = null)
        {
            // This returns null rather than defaultMessage when no locale is set, and it never
            // consults the fallback data.
            if (currentLocale == SystemLanguage.Unknown)
                return null;

            string message;
            if (!TryGetMessageInternal(id, _currentData, out message))
                return defaultMessage;

            return message;
        }

        public static string GetMessage(string id)
        {
            if (currentLocale == SystemLanguage.Unknown)
                return null;
            
            string message;
            if (!TryGetMessageInternal(id, _currentData, out message))
            {
                // The fallback applies only when the current locale isn't English and fallback is
                // enabled; otherwise the id comes back in red rich text, e.g.
                // "<color=red>Menu.Play</color>".
                if (currentLocale == DefaultLanguage || _fallbackData == null || !TryGetMessageInternal(id, _fallbackData, out message))
                    return "<color=red>" + id + "</color>";
            }

            return message;
        }

        public static string GetMessageFormat(string id, object arg0)
        {
            var message = GetMessage(id);
            // Null or empty messages are returned without formatting.
            return string.IsNullOrEmpty(message) ? message : string.Format(message, arg0);
        }

        public static string GetMessageFormat(string id, object arg0, object arg1)
        {
            var message = GetMessage(id);
            return string.IsNullOrEmpty(message) ? message : string.Format(message, arg0, arg1);
        }

        public static string GetMessageFormat(string id, object arg0, object arg1, object arg2)
        {
            var message = GetMessage(id);
            return string.IsNullOrEmpty(message) ? message : string.Format(message, arg0, arg1, arg2);
        }

        public static string GetMessageFormat(string id, params object[] args)
        {
            var message = GetMessage(id);
            return string.IsNullOrEmpty(message) ? message : string.Format(message, args);
        }

        public static void Load(string resource)
        {
			// The whole string is the resource name, so "Menu" loads Menu from the current locale
			// folder.
			Load(resource, resource.Length, _currentData);
		}

	    public static void Clear()
	    {
	        _currentData.Clear();
	        if (_fallbackData != null)
	            _fallbackData.Clear();
	    }

	    /// <summary>
	    /// Order matters: the configuration is read, subscribers may edit the live dictionary and
	    /// list, English is added if the dictionary is still empty, and then the fallback is
	    /// pointed at English.
	    /// </summary>
	    private static Dictionary<SystemLanguage, LocalizationInfo> OnLoadLanguages()
	    {
	        if (_languagesInternal != null)
	            return _languagesInternal;

	        _resourceSuffix = ".json";
            var configuration = Resources.Load("Configuration/PPLocalizationConfiguration", typeof(LocalizationConfiguration)) as LocalizationConfiguration;
	        if (configuration != null)
	        {
	            if (configuration.fallbackOnMissing)
	            {
	                if (_fallbackData == null)
	                    _fallbackData = new LocaleData();
                }
                else
	                _fallbackData = null;

	            if (configuration.replacements != null)
	                _replacementsInternal = new List<LocalizationReplacement>(configuration.replacements);

                if (configuration.locales != null)
	            {
	                _languagesInternal = new Dictionary<SystemLanguage, LocalizationInfo>(configuration.locales.Length);
	                for (var i = 0; i < configuration.locales.Length; ++i)
	                {
	                    if (configuration.locales[i] == null)
	                        continue;
	                    // The languages property now returns the field, so this doesn't recurse; a
	                    // repeated language overwrites its earlier entry.
	                    languages[configuration.locales[i].language] = configuration.locales[i];
	                }
	            }

	            if (!configuration.useJsonTxtExtension)
	                _resourceSuffix = null;
            }
            else
                _fallbackData = null;

            if (_languagesInternal == null)
                _languagesInternal = new Dictionary<SystemLanguage, LocalizationInfo>();

	        if (_replacementsInternal == null)
	            _replacementsInternal = new List<LocalizationReplacement>();

	        if (_loadLanguages != null) {
                // Subscribers get the live collections, so their edits affect all later lookups;
                // they are called only once.
                _loadLanguages(null, new LoadLocalesEventArgs(_languagesInternal, _replacementsInternal));
                _loadLanguages = null;
            }

            if (_languagesInternal.Count == 0)
                _languagesInternal[DefaultLanguage] = new LocalizationInfo { language = DefaultLanguage, code = "en", title = "English" };

	        if (_fallbackData != null)
	        {
	            LocalizationInfo info;
                // If English is absent, info is null and the fallback reads from the
                // "Localization/" root.
                _languagesInternal.TryGetValue(DefaultLanguage, out info);
                _fallbackData.SetLocale(info);
	        }

	        return _languagesInternal;
	    }

	    private static SystemLanguage GetSystemLanguage()
        {
	        var systemLanguage = Application.systemLanguage;
	        // Belarusian and Ukrainian system languages are treated as Russian.
	        if (systemLanguage == SystemLanguage.Belarusian || systemLanguage == SystemLanguage.Ukrainian)
	            systemLanguage = SystemLanguage.Russian;
            return systemLanguage;
        }

	    private static void Load(string resource, int len, LocaleData data)
	    {
	        // A match needs equal length and the same start, so with "Menu" loaded, id
	        // "Menu.Title" with len 4 is skipped.
	        for (var i = data.loaded.Count - 1; i >= 0; --i)
	        {
	            var loaded = data.loaded[i];
                if (loaded.Length == len && resource.StartsWith(loaded))
                    return;
	        }

			if (len < resource.Length)
				resource = resource.Remove(len);
			// Recorded before reading, so a missing asset isn't looked up again.
			data.loaded.Add(resource);
			var path = data.localePath + resource + _resourceSuffix;
			// Resources paths omit the file extension, so with the suffix the asset for "Menu" is
			// the text file Menu.json.txt.
			var textAsset = Resources.Load(path) as TextAsset;
			if (textAsset == null)
				return;

			var reader = new JsonReader(textAsset.text);
			reader.Read();
			// Only a top-level JSON object is parsed; any other root adds nothing.
			if (reader.Token == JsonToken.ObjectStart) {
				LoadObject(reader, resource, data);
			}
			// The parsed values already sit in the tables, so the text asset can be released.
			Resources.UnloadAsset(textAsset);
		}

	    private static bool TryGetMessageInternal(string id, LocaleData data, out string message)
	    {
	        var i0 = id.IndexOf('.');
	        if (i0 >= 0)
	            Load(id, i0, data);

	        if (data.resources.TryGetValue(id, out message))
	        {
	            // Templates are substituted only if at least one occurs in the message; localized
	            // values are resolved through GetMessage, so they also use fallback and their own
	            // replacements.
	            if (_replacementsInternal.Count > 0)
	            {
	                var replace = false;
	                for (var i = 0; i < _replacementsInternal.Count; ++i)
	                {
	                    if (message.IndexOf(_replacementsInternal[i].template) >= 0)
	                    {
	                        replace = true;
	                        break;
	                    }
	                }

	                if (replace)
	                {
	                    var builder = new StringBuilder(message);
	                    for (var i = 0; i < _replacementsInternal.Count; ++i)
	                    {
	                        var replacement = _replacementsInternal[i];
	                        builder.Replace(replacement.template, replacement.isLocalized ? GetMessage(replacement.value) : replacement.value);
	                    }
	                    message = builder.ToString();
	                }
	            }
	            return true;
	        }

	        message = null;
	        return false;
		}

		/// <summary>
		/// Recursive flattening: in resource "UI", {"Menu":{"Play":"Go"}} stores "UI.Menu.Play" =
		/// "Go"; arrays, booleans and nulls throw InvalidOperationException.
		/// </summary>
		private static void LoadObject(JsonReader reader, string prefix, LocaleData data)
		{
			while (reader.Read()) {
			    if (reader.Token == JsonToken.ObjectEnd)
			    {
			        break;
			    }

				if (reader.Token != JsonToken.PropertyName) {
					throw new InvalidOperationException (string.Concat (reader.Token, " is not expected"));
				}

				var key = prefix + "." + (string)reader.Value;

				if (!reader.Read()) {
					throw new InvalidOperationException ("Property value  is expected");
				}

				if (reader.Token == JsonToken.ObjectStart) {
					LoadObject (reader, key, data);
				} else if (reader.Token == JsonToken.String) {
					data.resources [key] = (string)reader.Value;
				} else if (reader.Token == JsonToken.Int) {
					// Int and Long tokens share the long table, and later keys overwrite earlier
					// ones.
					data.resourcesInts [key] = (int)reader.Value;
				} else if (reader.Token == JsonToken.Long) {
					data.resourcesInts [key] = (long)reader.Value;
				} else if (reader.Token == JsonToken.Double) {
					data.resourcesDoubles [key] = (double)reader.Value;
				} else {
					throw new InvalidOperationException (string.Concat (reader.Token, " is not expected"));
				}
			}

		}
    }

    /// <summary>
    /// Passes the live locale dictionary and replacement list to LoadLanguages subscribers.
    /// </summary>
    public class LoadLocalesEventArgs: EventArgs
    {
        public LoadLocalesEventArgs(Dictionary<SystemLanguage, LocalizationInfo> locales, List<LocalizationReplacement> replacements)
        {
            this.locales = locales;
            this.replacements = replacements;
        }

        public Dictionary<SystemLanguage, LocalizationInfo> locales
        {
            get; private set;
        }

		public List<LocalizationReplacement> replacements
        {
            get; private set;
        }
    }
}
