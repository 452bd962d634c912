/*
 * Prefab palette button that holds a prefab name and an image and passes itself to the editor GUI
 * when clicked.
 */
using Moonlighter.DungeonGeneration;
using UnityEngine;

public class RoomEditorPrefabButton : MonoBehaviour
{
    public string prefabName;
    public UnityEngine.UI.Image image;

    public DungeonRoomEditorGUI editor;

    public void OnButtonclick()
    {
        editor.OnPrefabSelected(this);
    }
}
