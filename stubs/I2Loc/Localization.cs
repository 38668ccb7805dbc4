// Stand-in for I2 Localization: a term's text comes from the terms file Resources/I2Languages.json
// ({"en": {"TERM": "text"}}) when one is shipped, else the term itself.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static Dictionary<string, Dictionary<string, string>> _languages;

        /// <summary>
        /// A plain field: setting it localizes nothing, unlike I2's property, which switches the
        /// language.
        /// </summary>
        public static string CurrentLanguageCode = "en";

        public static string GetTermTranslation(string term)
        {
            if (_languages == null)
            {
                _languages = new Dictionary<string, Dictionary<string, string>>();
                TextAsset asset = Resources.Load<TextAsset>("I2Languages");
                if (asset != null)
                {
                    _languages = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(asset.text);
                }
            }
            Dictionary<string, string> terms;
            string text;
            if (term != null && _languages.TryGetValue(CurrentLanguageCode, out terms) && terms.TryGetValue(term, out text))
            {
                return text;
            }
            return term;
        }
    }

    public static class ScriptLocalization
    {
        public static string Get(string term)
        {
            return LocalizationManager.GetTermTranslation(term);
        }
    }
}
