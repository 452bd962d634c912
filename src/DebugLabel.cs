/*
 * Shows a debug message in the Text on a DebugLabel object and can clear it after a delay. Log
 * goes through a lazily found instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugLabel : MonoBehaviour
{
    /// <summary>
    /// Static, so a change applies to every later message.
    /// </summary>
    public static Color32 color = new Color32(255, 255, 255, 255);
    private static DebugLabel _instance;

    Text m_Text;
    static DebugLabel Instance
    {
        get
        {
            if (!_instance)
            {
                // FindObjectsOfTypeAll also returns inactive objects, and the first one found is
                // used.
                DebugLabel[] found = Resources.FindObjectsOfTypeAll<DebugLabel>();
                if (found != null)
                {
                    if (found.Length > 0)
                    {
                        _instance = found[0];
                    }
                }
            }
            return _instance;
        }
    }
    void Awake()
    {
        m_Text = GetComponent<Text>();
    }
    void SetText(string text, float ttl)
    {
        // Cancels a pending clear, so the previous message's timer can't wipe out the new text.
        CancelInvoke("Clear");
        if (!m_Text)
        {
            m_Text = GetComponent<Text>();
        }
        m_Text.text = text;
        m_Text.color = color;
        // A ttl of zero or less keeps the text until the next Log.
        if (ttl > 0)
        {
            Invoke("Clear", ttl);
        }
    }
    void Clear()
    {
        m_Text.text = string.Empty;
    }

    public static void Log(string text, float ttl = 0f)
    {
        Instance.SetText(text, ttl);
    }
}
