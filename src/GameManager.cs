using System;
using System.Collections.Generic;
using I2.Loc;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "Scriptables/NotebookTabInfo")]
public class NotebookTabInfo : ScriptableObject
{
    public ItemMaster.Culture culture;
    public string cultureName;
	public string DLC_ID = string.Empty;

    public Sprite ornament1;
    public Sprite ornament2;
    public Color backgroundColor;
}

/// <summary>
/// Replaces author-friendly tokens in localized sentences with TextMesh Pro colour and sprite tags.
/// </summary>
[CreateAssetMenu(menuName = "Scriptables/Color Table")]
public class RichTextColorTable : ScriptableObject
{
    [System.Serializable]
    public class RichTextColorTableEntry
    {
        public string key;
        public Color32 color;
    }

    [System.Serializable]
    public class RichTextSpriteTableEntry
    {
        public string key;
        public string spriteName;
    }

    public List<RichTextColorTableEntry> colorTable;
    public List<RichTextSpriteTableEntry> spriteTable;

    /// <summary>
    /// Colour keys are processed before sprite keys, in list order, so a key that is a substring of
    /// another key can consume its text first.
    /// </summary>
    public string CheckTable(string sentence)
    {
        // Change all color tags
        string colorHexEnd = "</color>";
        for (int i = 0; i < colorTable.Count; i++)
        {
            // Get and build hex code
            Color32 color = colorTable[i].color;
            // Hex includes alpha as the last pair, e.g. r=66, g=41, b=9, a=255 gives "#422909FF".
            string colorHexStart = "<color=" + string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.r, color.g, color.b, color.a) + ">";
            string token = colorTable[i].key;

            sentence = ChangeAllReferences(sentence, colorHexEnd, colorHexStart, token);
        }

        // Sprite tags have no closing tag, so an empty end string switches ChangeAllReferences to
        // single-token replacement.
        colorHexEnd = string.Empty;

        // Change all sprite tags
        for (int i = 0; i < spriteTable.Count; i++)
        {
            string colorHexStart = "<sprite=\"" + spriteTable[i].spriteName + "\" index=0>";
            string token = spriteTable[i].key;

            sentence = ChangeAllReferences(sentence, colorHexEnd, colorHexStart, token);
        }

        return sentence;
    }

    /// <summary>
    /// With a non-empty end string, tokens are taken in pairs: the first becomes the start tag and
    /// the second the end tag.
    /// </summary>
    private static string ChangeAllReferences(string sentence, string colorHexEnd, string colorHexStart, string token)
    {
        // Append all we need
        string newSentence = string.Empty;
        int initialIndex = 0;
        // An empty token makes IndexOf return 0 at every position, so a table entry with an empty
        // key would never leave this loop.
        int tokenIndex = sentence.IndexOf(token);

        while (tokenIndex != -1)
        {
            newSentence += sentence.Substring(initialIndex, tokenIndex - initialIndex);
            newSentence += colorHexStart;

            initialIndex = tokenIndex + token.Length;

            // We only want to change the ending color in case there is one (this way we can support
            // other tags too, like images)
            if (!string.IsNullOrEmpty(colorHexEnd))
            {
                // An odd number of paired tokens leaves this at -1, and the Substring call below
                // then throws.
                tokenIndex = sentence.IndexOf(token, initialIndex);
                newSentence += sentence.Substring(initialIndex, tokenIndex - initialIndex);
                newSentence += colorHexEnd;

                initialIndex = tokenIndex + token.Length;
            }

            tokenIndex = sentence.IndexOf(token, initialIndex);
        }

        newSentence += sentence.Substring(initialIndex);
        sentence = newSentence;
        return sentence;
    }
}

/// <summary>
/// Sorts by order so UI listings follow the designer-set order rather than list order in the asset.
/// </summary>
[CreateAssetMenu(menuName = "Scriptables/OutsideZones/StorytellerStories")]
public class StorytellerStories : ScriptableObject
{
    public List<StorytellerStory> stories;

    private void Awake()
    {
        // Awake runs when the asset is loaded, so the sort happens on load and not on every read.
        stories.Sort((a, b) => a.order.CompareTo(b.order));
    }
}

[System.Serializable]
public class StorytellerStory
{
    public int order;
    [TermsPopup]
    public string titleKey;
    [TermsPopup]
    public string bodyKey;
    public ItemMaster.Culture cultureRequirement;
    [Tooltip("0, 1 or 2")]
    public int floorRequirement;

    /// <summary>
    /// Unlocks once the highest visited floor of the required culture reaches floorRequirement; the
    /// culture value is used as the array index.
    /// </summary>
    public virtual bool IsUnlocked()
    {
        int visitedFloor = GameManager.Instance.currentGameSlot.maxDungeonLevelVisited[(int)cultureRequirement];
        return visitedFloor >= floorRequirement;
    }

    public virtual bool HasBeenSelected()
    {
        // Save entries are matched by titleKey, so two stories sharing a title key share selection
        // and read state.
        var storySaveInfo = GameManager.Instance.currentGameSlot.storiesSaveInfo.Find(x => x.key == titleKey);
        return storySaveInfo != null && storySaveInfo.hasBeenSelected;
    }

    public virtual bool IsRead()
    {
        var storySaveInfo = GameManager.Instance.currentGameSlot.storiesSaveInfo.Find(x => x.key == titleKey);
        return storySaveInfo != null && storySaveInfo.isRead;
    }
}
