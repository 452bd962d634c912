/*
 * Holds sprite lists and a shadow material as a ScriptableObject asset and applies them to a
 * DungeonRoom instance. SetBackgroundImages assigns one background sprite and one walls sprite,
 * both chosen by level. AddLightShadow gives the room's light and shadow renderers a sprite from
 * the lights and shadows lists and randomly mirrors the shadow. The hole, wall and slope sprite
 * lists are only declared here.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonRoomGenerationData : ScriptableObject
{
    [Header("Background")]
    public List<Sprite> roomBackground;
    public List<Sprite> roomBackgroundWalls;

    [Header("Lights")]
    public List<Sprite> lights;
    public List<Sprite> shadows;
    public Material shadowsMaterial;

    [Header("Simple")]
    public Sprite holeSprite;
    public List<Sprite> holeBorderHorizontalUpSprite;
    public List<Sprite> holeBorderHorizontalDownSprite;
    public List<Sprite> holeBorderVerticalSprite;
    public List<Sprite> holeBorderCornerUpSprites;
    public List<Sprite> holeBorderCornerDownSprites;

    [Header("Wall")]
    public List<Sprite> holeWallHorizontalSprite;
    public List<Sprite> holeWallVerticalSprite;
    public List<Sprite> holeWallCornerSprite;    
    public List<Sprite> holeWallBorderHorizontalUpSprite;
    public List<Sprite> holeWallBorderHorizontalDownSprite;
    public List<Sprite> holeWallBorderVerticalSprite;

    [Header("Slope")]
    public List<Sprite> holeSlopeSprite;
    public List<Sprite> holeWallSlopeVerticalSprite;
    public List<Sprite> holeWallSlopeHorizontalSprite;
    public List<Sprite> holeSlopeCornerSprite;

    public void SetBackgroundImages(DungeonRoom room, int level = 0)
    {
        // Renderers are found by position: the room's second child, then that child's first and
        // second children; if either one lacks a SpriteRenderer, nothing is assigned.
        SpriteRenderer backImage = room.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>();
        SpriteRenderer wallsImagea = room.transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>();

        if (backImage != null && wallsImagea != null)
        {
            // level indexes both lists, so each must hold more than level entries; level 0 takes
            // the first sprite of each.
            backImage.sprite = roomBackground[level];
            wallsImagea.sprite = roomBackgroundWalls[level];
        }
    }

    public void AddLightShadow(DungeonRoom instanceRoom)
    {
        ItemMaster.Culture culture = instanceRoom.roomInfo.culture;

        SpriteRenderer light = instanceRoom.lights;
        if (light != null)
        {
            if (lights.Count > 0)
            {
                light.sprite = lights.GetRandom();
                light.sortingLayerName = "Lights";
            }
            else
            {
                // An empty list clears the sprite instead of keeping whatever the renderer already
                // held.
                light.sprite = null;
            }
        }

        SpriteRenderer shadow = instanceRoom.shadows;
        if (shadow != null)
        {
            // Each axis is flipped on its own when its roll exceeds 0.5; for example, rolls of 0.7
            // and 0.2 give scale (-1, 1, 1), a horizontal mirror.
            shadow.transform.localScale =
                    new Vector3(Random.Range(0.0f, 1.0f) > 0.5f ? -1 : 1,
                                Random.Range(0.0f, 1.0f) > 0.5f ? -1 : 1,
                                1);
            
            if (shadows.Count > 0)
            {
                shadow.sprite = shadows.GetRandom();
                shadow.material = shadowsMaterial;
                shadow.sortingLayerName = "Shadows";
            }
            else
            {
                shadow.sprite = null;
            }
        }
    }
}
