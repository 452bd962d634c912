/*
 * Sets a per-language font size and line spacing on a localized UI Text. Awake points the sibling
 * Localize component's callback at FontSizeLocalize_OnLocalizeEvent, so each time the text is
 * localized, the entry for LocalizationManager.CurrentLanguage is applied to the Localize
 * component being processed. When no entry matches, the default fontSize and lineSpacing fields
 * are used. RefreshEntries is an editor menu action that rebuilds one entry per language from the
 * defaults, discarding any values set per language.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Collections.Generic;

[RequireComponent(typeof(Localize))]
public class FontSizeLocalize : MonoBehaviour
{
    public FontSizeLocalize.FontSizeEntry[] entries;
    public int fontSize = 9;
    public float lineSpacing = 1f;

    [ContextMenu("RefreshEntries")]
    void RefreshEntries()
    {
        // Sources are updated first so the language list includes languages added since the last
        // update.
        LocalizationManager.UpdateSources();
        List<string> allLanguages = LocalizationManager.GetAllLanguages(true);
        entries = new FontSizeLocalize.FontSizeEntry[allLanguages.Count];
        for (int index = 0; index < entries.Length; ++index)
        {
            entries[index] = new FontSizeLocalize.FontSizeEntry()
            {
                language = allLanguages[index],
                fontSize = fontSize,
                lineSpacing = lineSpacing,
            };
        }
    }

    void Awake()
    {
        // Overwrites the callback's method name and target, replacing any callback configured on
        // the Localize component.
        Localize component = this.GetComponent<Localize>();
        EventCallback localizeCallBack = component.LocalizeCallBack;
        localizeCallBack.MethodName = "FontSizeLocalize_OnLocalizeEvent";
        localizeCallBack.Target = (Component)this;
    }

    private void FontSizeLocalize_OnLocalizeEvent()
    {
        FontSizeLocalize.FontSizeEntry entryForCurrentLanguage = this.GetCurrentLanguageEntry();
        FontSizeLocalize.SetFontLineSpacingForLocalizeComponent(entryForCurrentLanguage, this.lineSpacing, Localize.CurrentLocalizeComponent);
        FontSizeLocalize.SetFontSizeForLocalizeComponent(entryForCurrentLanguage, this.fontSize, Localize.CurrentLocalizeComponent);
    }

    private static void SetFontLineSpacingForLocalizeComponent(FontSizeLocalize.FontSizeEntry entry, float newLineSpacing, Localize localize)
    {
        // Only Text targets are changed; any other target is left as it is.
        if (!((Object)(localize.mTarget as Text) != (Object)null))
            return;
        (localize.mTarget as Text).lineSpacing = entry.lineSpacing;
    }

    private static void SetFontSizeForLocalizeComponent(FontSizeLocalize.FontSizeEntry entry, int newFontSize, Localize localize)
    {
        if (!((Object)(localize.mTarget as Text) != (Object)null))
            return;
        (localize.mTarget as Text).fontSize = entry.fontSize;
    }

    /// <summary>
    /// Starts from a fallback built from the defaults and returns the first entry whose language
    /// equals the current one, so later duplicates are ignored.
    /// </summary>
    private FontSizeLocalize.FontSizeEntry GetCurrentLanguageEntry()
    {
        FontSizeLocalize.FontSizeEntry fontSizeEntry = new FontSizeLocalize.FontSizeEntry()
        {
            language = string.Empty,
            fontSize = fontSize,
            lineSpacing = lineSpacing,
        };
        string currentLanguage = LocalizationManager.CurrentLanguage;
        for (int index = 0; index < this.entries.Length; ++index)
        {
            if (entries[index].language.Equals(currentLanguage))
            {
                fontSizeEntry = entries[index];
                break;
            }
        }
        return fontSizeEntry;
    }

    /// <summary>
    /// Serializable so the entries can be edited per language in the inspector.
    /// </summary>
    [System.Serializable]
    public struct FontSizeEntry
    {
        public string language;
        public int fontSize;
        public float lineSpacing;
    }
}
