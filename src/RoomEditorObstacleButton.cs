/*
 * Obstacle palette button that holds a DungeonTile value and an image and passes itself to the
 * editor GUI when clicked.
 */
using Moonlighter.DungeonGeneration;
using UnityEngine;

public class RoomEditorObstacleButton : MonoBehaviour
{

    public DungeonRoomInfo.DungeonTile tile;

    public DungeonRoomEditorGUI editor;

    public UnityEngine.UI.Image image;

    public void OnButtonClick()
    {
        editor.OnObstacleSelected(this);
    }
}
