/*
 * Holds one room's minimap state: its DungeonRoom, the room and icon Image components, visibility,
 * and an optional corruption particle effect. Assigning iconsSprites shows the first sprite at
 * native size, or hides the icon image when the list is empty. The enable and disable methods
 * toggle both images together with the isEnabled flag. Destroy removes the created GameObjects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MinimapRoom
{
    public bool isEnabled;
    public DungeonRoom room;
    /// <summary>
    /// Filled by MinimapPanel from the room image's localPosition at creation.
    /// </summary>
    public Vector2 mapPosition;
    public Image roomImage;
    public Image iconImage;
    public bool isCorrupted;
    public ParticleSystem corruptedEffect;
    internal int x;
    internal int y;

    private List<Sprite> _iconsSprites = new List<Sprite>();
    public List<Sprite> iconsSprites
    {
        get { return _iconsSprites; }
        set
        {
            _iconsSprites = value;
            if(_iconsSprites.Count > 0)
            {
                iconImage.sprite = _iconsSprites[0];
                iconImage.enabled = true;
                iconImage.SetNativeSize();
            }
            else
                iconImage.enabled = false;
        }
    }

    public MinimapRoom(DungeonRoom _room, Vector2 _mapPosition, Image _roomImage, Image _iconImage)
    {
        room = _room;
        mapPosition = _mapPosition;
        roomImage = _roomImage;
        iconImage = _iconImage;
        isEnabled = false;
        isCorrupted = false;
    }

    public void EnableGraphics()
    {
        // Secret rooms are flagged enabled but their images stay hidden.
        if(!room.isSecret)
        {
            if(roomImage != null)
                roomImage.enabled = true;

            if (iconImage != null)
                iconImage.enabled = true;
        }

        isEnabled = true;
    }

    public void DisableGraphics()
    {
        if (roomImage != null)
            roomImage.enabled = false;

        if (iconImage != null)
            iconImage.enabled = false;

        isEnabled = false;
    }

    /// <summary>
    /// The icon image's object is a child of the room image's object, so destroying the room
    /// image's object removes the icon as well.
    /// </summary>
    public void Destroy()
    {
        if (roomImage != null)
            Object.Destroy(roomImage.gameObject);

        if (iconImage != null)
            Object.Destroy(iconImage.gameObject);
    }
}
