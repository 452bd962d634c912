/*
 * A room-list button that holds a DungeonRoomInfo and, when clicked, passes itself to the editor
 * GUI's OnRoomSelected; setting originalName also shows that name in its text label.
 */
using Moonlighter.DungeonGeneration;
using UnityEngine;
using UnityEngine.UI;

public class DungeonRoomEditorButton : MonoBehaviour
{
    public DungeonRoomInfo roomInfo;

    private string _originalName;

    public string originalName
    {
        get
        {
           return _originalName;
        }
        set
        {
            _originalName = value;
            // Requires textHolder to be assigned before the name is set.
            textHolder.text = value;
        }
    }

    public Text textHolder;
    public DungeonRoomEditorGUI editor;

    public void OnButtonClick()
    {
        editor.OnRoomSelected(this);
    }
}
