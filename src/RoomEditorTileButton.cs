/*
 * One cell of the room editor's grid, showing an enemy sprite and an obstacle sprite in two
 * separate images. Clear hides both by removing the sprite and making the tint fully transparent.
 * The two setters show a sprite untinted at its native pixel size.
 */
using Moonlighter.DungeonGeneration;
using UnityEngine;
using UnityEngine.UI;

public class RoomEditorTileButton : MonoBehaviour
{

    public int index;

    public Image enemyImage;
    public Image obstacleImage;

    public DungeonRoomEditorGUI editor;

    private Color transparent;

    private void Start()
    {
        Canvas myCanvas = GetComponentInChildren<Canvas>();

        // Overrides sorting so this canvas draws with sorting order 1 instead of inheriting the
        // parent's order. GetComponentInChildren also finds a Canvas on this object itself.
        myCanvas.overrideSorting = true;
        myCanvas.sortingOrder =1;

        // White with zero alpha; Clear uses it to hide an image.
        transparent = new Color(1, 1, 1, 0);
    }
    public void Clear()
    {
        enemyImage.sprite = null;
        enemyImage.color = transparent;

        obstacleImage.sprite = null;
        obstacleImage.color = transparent;
    }

    public void SetEnemySprite(Sprite s)
    {
        enemyImage.sprite = s;
        enemyImage.color = Color.white;
        enemyImage.SetNativeSize();
    }

    public void SetObstacleSprite(Sprite s)
    {
        obstacleImage.sprite = s;
        obstacleImage.color = Color.white;
        obstacleImage.SetNativeSize();
    }

}
