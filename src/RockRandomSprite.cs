/*
 * In Start, picks a random rock sprite from the list for the current dungeon level, with level 0,
 * level 1 and anything higher using its own list. When flip is set, it also mirrors the rock
 * horizontally at random.
 */
using UnityEngine;
using System.Collections.Generic;

public class RockRandomSprite : MonoBehaviour
{

    public List<Sprite> rockSprites;

	public List<Sprite> rockSpritesLvl1;

    public List<Sprite> rockSpritesLvl2;

    public SpriteRenderer render;

    public bool flip;

    void Start()
    {
		if (DungeonManager.Instance.level == 0) {
			render.sprite = rockSprites.GetRandom ();
		} else if (DungeonManager.Instance.level == 1) {
			render.sprite = rockSpritesLvl1.GetRandom ();
		} else {
			render.sprite = rockSpritesLvl2.GetRandom ();
		}
        if (flip)
        {
            // Gives roughly even odds of an x scale of 1 or -1, and replaces any existing scale
            // with y and z set to 1.
            transform.localScale = new Vector3(UnityEngine.Random.Range(0f, 1f) > 0.5 ? 1 : -1, 1, 1);
        }
    }
}
