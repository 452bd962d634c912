/*
 * Drag handle for an enemy move. After SetSpawnMode its image follows the mouse every frame until
 * the left mouse button is released; then the mode ends and the editor GUI's OnReleaseEnemyMove is
 * called.
 */
using Moonlighter.DungeonGeneration;
using UnityEngine;

public class RoomEditorEnemyMoveButton : MonoBehaviour {

    public DungeonRoomEditorGUI editor;
    public string enemyMoveName;
    public UnityEngine.UI.Image image;
    public int index;

    bool isSpawning = false;

    public void Update()
    {
        if (isSpawning)
            image.rectTransform.position = Input.mousePosition;

        // Ends on button release (GetKeyUp), after the image has already moved to the mouse in the
        // same frame.
        if(isSpawning && Input.GetKeyUp(KeyCode.Mouse0))
        {
            isSpawning = false;
            OnSpawnFinished();
        }
    }

    private void OnSpawnFinished()
    {
        editor.OnReleaseEnemyMove();
    }

    internal void SetSpawnMode()
    {
        isSpawning = true;
    }
}
