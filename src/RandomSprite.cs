/*
 * Picks one sprite at random from the list in Awake and assigns it to this object's
 * SpriteRenderer.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomSprite : MonoBehaviour
{

    public List<Sprite> sprites;

    SpriteRenderer render;

    private void Awake()
    {
        render = GetComponent<SpriteRenderer>();
        render.sprite = sprites.GetRandom();
    }

}
