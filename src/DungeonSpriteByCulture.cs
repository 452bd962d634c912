/*
 * On start, picks the sprite matching the current room's culture and assigns it to this object's
 * SpriteRenderer.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonSpriteByCulture : MonoBehaviour
{
    public List<Sprite> sprites;

    private void Start()
    {
        if ((bool)DungeonManager.Instance && (bool)DungeonManager.Instance.currentDungeonRoom)
        {
            // Clamped to the last sprite: culture value 3 with two sprites uses index 1. An empty
            // list gives -1, which the check below guards against.
            int index = Mathf.Min(sprites.Count - 1, (int)DungeonManager.Instance.currentDungeonRoom.roomInfo.culture);
            if (sprites.Count > 0)
            {
                GetComponent<SpriteRenderer>().sprite = sprites[index];
            }
        }
    }
}
