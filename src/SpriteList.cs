/*
 * Serializable holder for one sprite list, letting nested sprite lists serialize.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SpriteList
{
    public List<Sprite> spriteList;
}
