/*
 * Enemy palette button that holds an enemy name and an image and passes itself to the editor GUI
 * when clicked.
 */
using Moonlighter.DungeonGeneration;
using UnityEngine;

public class RoomEditorEnemyButton : MonoBehaviour {

    public string enemyName;

    public DungeonRoomEditorGUI editor;

    public UnityEngine.UI.Image image;

    public void OnButtonClick()
    {
        editor.OnEnemySelected(this);
    }
}
