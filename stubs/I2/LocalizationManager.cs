// Stand-in for the localisation plug-in's LocalizationManager (I2.Loc): terms from assets/Localization.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace I2.Loc
{
    /// <summary>
    /// Reads {"Languages": ["en", ...], "Terms": {"Term": {"en": "...", ...}}} on first use. A
    /// language's name is its English culture name ("en" is "English"). A missing term shows its key.
    /// </summary>
    public static class LocalizationManager
    {
        private static List<string> _codes;
        private static Dictionary<string, Dictionary<string, string>> _terms;
        private static string _currentCode;

        public static string CurrentLanguageCode
        {
            get
            {
                Load();
                return _currentCode;
            }
        }

        public static string GetTranslation(string Term, bool FixForRTL = true, string overrideLanguage = null)
        {
            Load();
            string code = overrideLanguage == null ? _currentCode : GetCode(overrideLanguage);
            return _terms.TryGetValue(Term, out Dictionary<string, string> texts) && code != null
                && texts.TryGetValue(code, out string text) ? text : Term;
        }

        public static string GetTermTranslation(string Term)
        {
            return GetTranslation(Term);
        }

        public static List<string> GetAllLanguagesCode(bool allowRegions = true, bool SkipDisabled = true)
        {
            Load();
            return _codes.ToList();
        }

        public static List<string> GetTermsList()
        {
            Load();
            return _terms.Keys.ToList();
        }

        /// <summary>
        /// The language name for a code (e.g. "EN" gives "English"), or null when no language has it.
        /// </summary>
        public static string GetLanguageFromCode(string Code, bool exactMatch = true)
        {
            Load();
            string code = _codes.FirstOrDefault(c => string.Equals(c, Code, StringComparison.OrdinalIgnoreCase)
                || !exactMatch && string.Equals(c.Split('-')[0], Code?.Split('-')[0], StringComparison.OrdinalIgnoreCase));
            return code == null ? null : NameOf(code);
        }

        /// <summary>
        /// Switches to the language when it is one of the loaded languages.
        /// </summary>
        public static void SetLanguageAndCode(string LanguageName, string LanguageCode, bool RemoveRegionCode = true, bool Force = false)
        {
            Load();
            _currentCode = GetCode(LanguageCode) ?? GetCode(LanguageName) ?? _currentCode;
        }

        /// <summary>
        /// Replaces each {[NAME]} with getParameter(NAME); a null value leaves the placeholder.
        /// </summary>
        public static void ApplyLocalizationParams(ref string translation, Func<string, object> getParameter)
        {
            if (translation == null)
            {
                return;
            }

            translation = Regex.Replace(translation, @"\{\[(.*?)\]\}", m => getParameter(m.Groups[1].Value)?.ToString() ?? m.Value);
        }

        private static string GetCode(string nameOrCode)
        {
            return _codes.FirstOrDefault(c => string.Equals(c, nameOrCode, StringComparison.OrdinalIgnoreCase)
                || string.Equals(NameOf(c), nameOrCode, StringComparison.OrdinalIgnoreCase));
        }

        private static string NameOf(string code)
        {
            try
            {
                return CultureInfo.GetCultureInfo(code).EnglishName;
            }
            catch (CultureNotFoundException)
            {
                return code;
            }
        }

        private static void Load()
        {
            if (_terms != null)
            {
                return;
            }

            string file = Path.Combine(UnityEngine.AssetLoader.Folder, "Localization.json");
            JObject root = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            _codes = root["Languages"]?.ToObject<List<string>>() ?? new List<string>();
            _terms = root["Terms"]?.ToObject<Dictionary<string, Dictionary<string, string>>>()
                ?? new Dictionary<string, Dictionary<string, string>>();
            _currentCode = _codes.FirstOrDefault();
        }
    }
}
