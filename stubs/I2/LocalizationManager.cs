// Stand-in for the I2 Localization plug-in (I2.Loc.LocalizationManager): the current language and
// the lookup of terms in the registered language sources. The project ships no language source, so
// until one is added there is no language and every term is missing: GetTranslation gives null, as
// the plug-in does for a term it has no translation for, and Localize components leave their text as
// it is. No right-to-left shaping is done.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		public delegate void OnLocalizeCallback();

		/// <summary>Raised after every Localize component has been updated for a language change.</summary>
		public static event OnLocalizeCallback OnLocalizeEvent;

		public static List<LanguageSourceData> Sources = new List<LanguageSourceData>();

		/// <summary>Parameter managers marked global; they fill {[PARAM]} in every translation.</summary>
		public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

		public static bool IsRight2Left;
		public static bool HasJoinedWords;

		private static string mCurrentLanguage = string.Empty;
		private static string mLanguageCode = string.Empty;

		// Scripts written without spaces between words, and scripts written right to left.
		private static readonly string[] JoinedWordCodes = { "zh", "ja", "th", "lo", "km", "my" };
		private static readonly string[] RightToLeftCodes = { "ar", "he", "fa", "ur", "ps", "yi", "sd", "ug", "dv" };

		public static string CurrentLanguage
		{
			get { return mCurrentLanguage; }
			set
			{
				string supported = GetSupportedLanguage(value);
				if (!string.IsNullOrEmpty(supported) && mCurrentLanguage != supported)
				{
					SetLanguageAndCode(supported, GetLanguageCode(supported));
				}
			}
		}

		public static string CurrentLanguageCode
		{
			get { return mLanguageCode; }
			set
			{
				if (mLanguageCode == value)
				{
					return;
				}
				string language = GetLanguageFromCode(value);
				if (!string.IsNullOrEmpty(language))
				{
					SetLanguageAndCode(language, value);
				}
			}
		}

		public static void SetLanguageAndCode(string LanguageName, string LanguageCode, bool RememberLanguage = true, bool Force = false)
		{
			if (mCurrentLanguage == LanguageName && mLanguageCode == LanguageCode && !Force)
			{
				return;
			}
			mCurrentLanguage = LanguageName ?? string.Empty;
			mLanguageCode = LanguageCode ?? string.Empty;
			string baseCode = mLanguageCode.Split('-')[0].ToLowerInvariant();
			IsRight2Left = Array.IndexOf(RightToLeftCodes, baseCode) >= 0;
			HasJoinedWords = Array.IndexOf(JoinedWordCodes, baseCode) >= 0;
			LocalizeAll(Force);
		}

		/// <summary>
		/// The plug-in looks for language source assets here. The project has none, so the sources
		/// stay the ones added with AddSource.
		/// </summary>
		public static void UpdateSources()
		{
			foreach (var source in Sources)
			{
				source.UpdateDictionary();
			}
		}

		/// <summary>Registers a source; the first one with languages also picks the start language.</summary>
		public static void AddSource(LanguageSourceData Source)
		{
			if (Source == null || Sources.Contains(Source))
			{
				return;
			}
			Sources.Add(Source);
			if (string.IsNullOrEmpty(mCurrentLanguage))
			{
				string language = GetSupportedLanguage(Application.systemLanguage.ToString());
				if (string.IsNullOrEmpty(language))
				{
					List<string> all = GetAllLanguages();
					language = all.Count > 0 ? all[0] : null;
				}
				if (!string.IsNullOrEmpty(language))
				{
					SetLanguageAndCode(language, GetLanguageCode(language));
				}
			}
		}

		public static void RemoveSource(LanguageSourceData Source)
		{
			Sources.Remove(Source);
		}

		public static List<string> GetAllLanguages(bool SkipDisabled = true)
		{
			var result = new List<string>();
			foreach (var source in Sources)
			{
				foreach (var language in source.GetLanguages(SkipDisabled))
				{
					if (!result.Contains(language))
					{
						result.Add(language);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The name under which the sources hold the language (exact first, then without region), or
		/// an empty string when no source has it.
		/// </summary>
		public static string GetSupportedLanguage(string Language, bool ignoreDisabled = false)
		{
			if (string.IsNullOrEmpty(Language))
			{
				return string.Empty;
			}
			foreach (bool discardRegion in new[] { false, true })
			{
				foreach (var source in Sources)
				{
					int index = source.GetLanguageIndex(Language, discardRegion, !ignoreDisabled);
					if (index >= 0)
					{
						return source.mLanguages[index].Name;
					}
				}
			}
			return string.Empty;
		}

		public static string GetLanguageCode(string Language)
		{
			foreach (var source in Sources)
			{
				int index = source.GetLanguageIndex(Language, true, false);
				if (index >= 0)
				{
					return source.mLanguages[index].Code;
				}
			}
			return string.Empty;
		}

		public static string GetLanguageFromCode(string Code, bool exactMatch = true)
		{
			foreach (bool exact in exactMatch ? new[] { true } : new[] { true, false })
			{
				foreach (var source in Sources)
				{
					int index = source.GetLanguageIndexFromCode(Code, exact);
					if (index >= 0)
					{
						return source.mLanguages[index].Name;
					}
				}
			}
			return null;
		}

		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
		{
			string translation;
			TryGetTranslation(Term, out translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage);
			return translation;
		}

		/// <summary>
		/// Looks the term up in every source in order. Translation is null and the result false when
		/// no source has a translation for it.
		/// </summary>
		public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
		{
			Translation = null;
			if (string.IsNullOrEmpty(Term))
			{
				return false;
			}
			foreach (var source in Sources)
			{
				if (source.TryGetTranslation(Term, out Translation, overrideLanguage))
				{
					if (applyParameters)
					{
						ApplyLocalizationParams(ref Translation, localParametersRoot, true);
					}
					return true;
				}
			}
			Translation = null;
			return false;
		}

		/// <summary>Updates every Localize component in the loaded scenes, then raises OnLocalizeEvent.</summary>
		public static void LocalizeAll(bool Force = false)
		{
			foreach (var localize in UnityEngine.Object.FindObjectsOfType<Localize>())
			{
				localize.OnLocalize(Force);
			}
			if (OnLocalizeEvent != null)
			{
				OnLocalizeEvent();
			}
		}

		/// <summary>
		/// Replaces every {[NAME]} in the translation with the value of parameter NAME, taken from the
		/// parameter managers on root first and then from the global ones. A value that is itself a
		/// term is translated when allowLocalizedParameters is set. Unknown parameters stay as written.
		/// </summary>
		public static void ApplyLocalizationParams(ref string translation, GameObject root, bool allowLocalizedParameters = true)
		{
			if (string.IsNullOrEmpty(translation))
			{
				return;
			}
			var local = root != null ? root.GetComponents<LocalizationParamsManager>() : new LocalizationParamsManager[0];
			int start = 0;
			while (true)
			{
				int open = translation.IndexOf("{[", start, StringComparison.Ordinal);
				if (open < 0)
				{
					return;
				}
				int close = translation.IndexOf("]}", open + 2, StringComparison.Ordinal);
				if (close < 0)
				{
					return;
				}
				string name = translation.Substring(open + 2, close - open - 2);
				string value = null;
				foreach (var manager in local)
				{
					value = manager.GetParameterValue(name);
					if (value != null)
					{
						break;
					}
				}
				if (value == null)
				{
					foreach (var manager in ParamManagers)
					{
						value = manager.GetParameterValue(name);
						if (value != null)
						{
							break;
						}
					}
				}
				if (value == null)
				{
					start = close + 2;
					continue;
				}
				string translated;
				if (allowLocalizedParameters && TryGetTranslation(value, out translated))
				{
					value = translated;
				}
				translation = translation.Substring(0, open) + value + translation.Substring(close + 2);
				start = open + value.Length;
			}
		}
	}
}
