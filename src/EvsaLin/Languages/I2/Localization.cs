using UnityEngine;
using I2.Loc;

namespace EvsaLin.Languages.I2
{
    /// <summary>
    /// The game's access to translated texts, over the I2 language sources. A term with no
    /// translation gives an empty string, which callers test with string.IsNullOrEmpty to try
    /// another key.
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// The term's text in the current language.
        /// </summary>
        public static string Get(string key)
        {
            return LocalizationManager.GetTranslation(key) ?? string.Empty;
        }

        /// <summary>
        /// The term's text broken into lines of at most maxLineLength characters.
        /// </summary>
        public static string Get(string key, int maxLineLength)
        {
            return string.Join("\n", Get(key).SplitLines(maxLineLength));
        }

        /// <summary>
        /// The term's text in the given language instead of the current one.
        /// </summary>
        public static string Get(string key, SystemLanguage language)
        {
            return LocalizationManager.GetTranslation(key, overrideLanguage: language.ToString()) ?? string.Empty;
        }
    }
}
