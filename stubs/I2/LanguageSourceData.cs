// Stand-in for the I2 Localization plug-in (I2.Loc.LanguageSourceData, LanguageData, TermData): a
// language source is a table of terms with one translation per language. The project ships no
// source, so LocalizationManager starts with none; a source built in code can be added to it.
using System;
using System.Collections.Generic;

namespace I2.Loc
{
	/// <summary>What GetTranslation gives for a term whose translation in the language is empty.</summary>
	public enum MissingTranslationAction
	{
		Empty,
		Fallback,
	}

	[Serializable]
	public class LanguageData
	{
		public string Name;
		public string Code;
		public bool Enabled = true;
	}

	[Serializable]
	public class TermData
	{
		public string Term = string.Empty;
		public string Description = string.Empty;
		/// <summary>One translation per language of the source, in the source's language order.</summary>
		public string[] Languages = new string[0];

		public string GetTranslation(int idx)
		{
			if (idx < 0 || idx >= Languages.Length)
			{
				return null;
			}
			return Languages[idx];
		}

		public void SetTranslation(int idx, string translation)
		{
			if (idx >= Languages.Length)
			{
				Array.Resize(ref Languages, idx + 1);
			}
			Languages[idx] = translation;
		}
	}

	[Serializable]
	public class LanguageSourceData
	{
		public List<TermData> mTerms = new List<TermData>();
		public List<LanguageData> mLanguages = new List<LanguageData>();
		public MissingTranslationAction OnMissingTranslation = MissingTranslationAction.Fallback;

		private Dictionary<string, TermData> mDictionary = new Dictionary<string, TermData>(StringComparer.Ordinal);

		public void AddLanguage(string languageName, string languageCode)
		{
			if (GetLanguageIndex(languageName, false, false) >= 0)
			{
				return;
			}
			mLanguages.Add(new LanguageData { Name = languageName, Code = languageCode });
			foreach (var term in mTerms)
			{
				if (term.Languages.Length < mLanguages.Count)
				{
					Array.Resize(ref term.Languages, mLanguages.Count);
				}
			}
		}

		public TermData AddTerm(string term)
		{
			TermData data = GetTermData(term);
			if (data == null)
			{
				data = new TermData { Term = term, Languages = new string[mLanguages.Count] };
				mTerms.Add(data);
				mDictionary[term] = data;
			}
			return data;
		}

		public TermData GetTermData(string term, bool allowCategoryMistmatch = false)
		{
			if (string.IsNullOrEmpty(term))
			{
				return null;
			}
			if (mDictionary.Count != mTerms.Count)
			{
				UpdateDictionary();
			}
			TermData data;
			if (mDictionary.TryGetValue(term, out data))
			{
				return data;
			}
			if (allowCategoryMistmatch)
			{
				string key = GetKeyWithoutCategory(term);
				foreach (var t in mTerms)
				{
					if (GetKeyWithoutCategory(t.Term) == key)
					{
						return t;
					}
				}
			}
			return null;
		}

		public void UpdateDictionary(bool force = false)
		{
			mDictionary.Clear();
			foreach (var t in mTerms)
			{
				if (t != null && !string.IsNullOrEmpty(t.Term))
				{
					mDictionary[t.Term] = t;
				}
			}
		}

		public List<string> GetLanguages(bool skipDisabled = true)
		{
			var result = new List<string>();
			foreach (var lang in mLanguages)
			{
				if (!skipDisabled || lang.Enabled)
				{
					result.Add(lang.Name);
				}
			}
			return result;
		}

		/// <summary>
		/// Index of the language in this source, or -1. With allowDiscartingRegion, "English (Canada)"
		/// also finds "English" and the other way round.
		/// </summary>
		public int GetLanguageIndex(string language, bool AllowDiscartingRegion = true, bool SkipDisabled = true)
		{
			if (string.IsNullOrEmpty(language))
			{
				return -1;
			}
			for (int i = 0; i < mLanguages.Count; i++)
			{
				if ((!SkipDisabled || mLanguages[i].Enabled) && string.Compare(mLanguages[i].Name, language, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return i;
				}
			}
			if (AllowDiscartingRegion)
			{
				string wanted = GetLanguageWithoutRegion(language);
				for (int i = 0; i < mLanguages.Count; i++)
				{
					if ((!SkipDisabled || mLanguages[i].Enabled) && string.Compare(GetLanguageWithoutRegion(mLanguages[i].Name), wanted, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return i;
					}
				}
			}
			return -1;
		}

		public int GetLanguageIndexFromCode(string code, bool exactMatch = true)
		{
			if (string.IsNullOrEmpty(code))
			{
				return -1;
			}
			for (int i = 0; i < mLanguages.Count; i++)
			{
				if (string.Compare(mLanguages[i].Code, code, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return i;
				}
			}
			if (!exactMatch)
			{
				string wanted = GetCodeWithoutRegion(code);
				for (int i = 0; i < mLanguages.Count; i++)
				{
					if (string.Compare(GetCodeWithoutRegion(mLanguages[i].Code), wanted, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Finds the term's translation in the language (the current one when overrideLanguage is
		/// null). An empty translation falls back to the first other language that has one when
		/// OnMissingTranslation is Fallback.
		/// </summary>
		public bool TryGetTranslation(string term, out string Translation, string overrideLanguage = null)
		{
			Translation = null;
			int index = GetLanguageIndex(overrideLanguage ?? LocalizationManager.CurrentLanguage, true, false);
			if (index < 0)
			{
				return false;
			}
			TermData data = GetTermData(term);
			if (data == null)
			{
				return false;
			}
			Translation = data.GetTranslation(index);
			if (string.IsNullOrEmpty(Translation) && OnMissingTranslation == MissingTranslationAction.Fallback)
			{
				for (int i = 0; i < mLanguages.Count; i++)
				{
					string other = data.GetTranslation(i);
					if (i != index && mLanguages[i].Enabled && !string.IsNullOrEmpty(other))
					{
						Translation = other;
						break;
					}
				}
			}
			if (string.IsNullOrEmpty(Translation))
			{
				Translation = null;
				return false;
			}
			return true;
		}

		public static string GetKeyWithoutCategory(string term)
		{
			int slash = term.LastIndexOf('/');
			return slash < 0 ? term : term.Substring(slash + 1);
		}

		static string GetLanguageWithoutRegion(string language)
		{
			int cut = language.IndexOfAny(new[] { '(', '/', '[', ',', '{' });
			return cut < 0 ? language.Trim() : language.Substring(0, cut).Trim();
		}

		static string GetCodeWithoutRegion(string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				return string.Empty;
			}
			int cut = code.IndexOf('-');
			return cut < 0 ? code : code.Substring(0, cut);
		}
	}
}
