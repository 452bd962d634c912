/*
 * Serializable container for the sprite frame lists of falling rocks and bombs, read by index by
 * the item behaviour's frame animations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DimensionalWizardPortalAnimationsWrap
{
    public List<Sprite> dimensionalItemsSprites;
    public List<Sprite> bombFallingEndSpritesList;
    public List<Sprite> bombIdleSpritesList;
    public List<Sprite> bombPreIdleSpritesList;
    public List<Sprite> bombPreExplosionSpritesList;
    public List<Sprite> bombExplosionSpritesList;
}
