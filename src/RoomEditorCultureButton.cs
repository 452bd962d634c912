/*
 * Button that reports its culture to the room editor GUI when clicked.
 */
using Moonlighter.DungeonGeneration;
using UnityEngine;

public class RoomEditorCultureButton : MonoBehaviour {

    public ItemMaster.Culture culture;
    public DungeonRoomEditorGUI roomEditor;

    public void OnButtonClick()
    {
        roomEditor.OnCultureChanged(culture);
    }
}
