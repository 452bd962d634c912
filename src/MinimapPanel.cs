/*
 * Builds and updates a dungeon minimap from the generated room list. LoadDungeonGraphics creates,
 * for each room, a procedurally drawn room image with a child icon image, wraps them in a
 * MinimapRoom and stores it in minimapGraphics keyed by the DungeonRoom. It also adds a stopped
 * particle effect for rooms whose culture differs from the dungeon's. Every room starts hidden.
 * OnRoomEntered and Reveal make rooms visible, OnRoomEntered and OnRoomExit swap the current-room
 * tint, and UpdateCorruptedEffects keeps corruption particles playing only near the last entered
 * room. OnMapChanged notifies listeners after entries, reveals and icon refreshes.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class MinimapPanel : Panel
{
    #region Members

    // Events
    public delegate void MinimapEvent();
    /// <summary>
    /// Raised after UpdateRoom, after Reveal, and after every OnRoomEntered call, even when the
    /// room has no minimap entry.
    /// </summary>
    public MinimapEvent OnMapChanged;

    [Header("General Parameters")]
    public int roomWidth; //x32 size
    public int roomHeight; //x32 size
    public ScrollRect rect;
    public RectTransform contentBackground;
    public RectTransform contentTopLayer;
    public Color currentRoomColor;
    public Color defaultRoomColor;
    /// <summary>
    /// Created or emptied by ClearGraphics. Methods that read it check for null, except Reveal.
    /// </summary>
    public Dictionary<DungeonRoom, MinimapRoom> minimapGraphics;
    public MinimapRoom bossMinimapGraphic;
    /// <summary>
    /// The MinimapRoom most recently passed to OnRoomEntered. It is the centre for
    /// corruption-effect distances and is the room whose icon is refreshed on the next entry.
    /// </summary>
    private MinimapRoom lastRoom;
    public GameObject corruptedRoomEffect;
    public CanvasGroup minimapDetailLabel;

    [Header("Room Image resources")]
    public Sprite roomIcon;
    public Sprite BossRoomIcon;
    public Sprite roomDoorClosedRight;
    public Sprite roomDoorOpenedRight;
    public Sprite roomDoorExitRight;
    public Sprite roomDoorEntranceRight;
    public Sprite roomDoorClosedLeft;
    public Sprite roomDoorOpenedLeft;
    public Sprite roomDoorExitLeft;
    public Sprite roomDoorEntranceLeft;
    public Sprite roomDoorClosedDown;
    public Sprite roomDoorOpenedDown;
    public Sprite roomDoorExitDown;
    public Sprite roomDoorEntranceDown;
    public Sprite roomDoorClosedUp;
    public Sprite roomDoorOpenedUp;
    public Sprite roomDoorExitUp;
    public Sprite roomDoorEntranceUp;

    [Header("Icons Image resources")]
    public Sprite WillIcon;
    public Sprite PortalIcon;
    public Sprite ChestMagicIcon;
    public Sprite ChestGoldIcon;
    public Sprite ChestIronIcon;
    public Sprite ChestWoodenIcon;
    public Sprite EnemiesIcon;
    public Sprite HealingIcon;
    public Sprite SecretIcon;
    public Sprite BossIcon;
    public Sprite NoneIcon;

    private Vector2 size;

    private List<ParticleSystem> mapParticles;

    #endregion

    #region Public Methods

    public void LoadDungeonGraphics(Vector2 _size, List<DungeonRoom> generatedRooms)
    {
        size = _size;
        // The content is sized to the whole grid. For a 10x8 grid with 32x32 cells this is
        // 320x256.
        contentBackground.sizeDelta = new Vector2(_size.x*roomWidth, _size.y*roomHeight);
        contentBackground.anchoredPosition = Vector2.zero;
        mapParticles = new List<ParticleSystem>();
        // Must run before the loop: on first use it creates the dictionary the loop writes into,
        // and later it destroys the previous dungeon's room graphics.
        ClearGraphics();

        for (int i = 0; i < generatedRooms.Count; ++i)
        {
            DungeonRoom room = generatedRooms[i];

            Vector2 roomPosition = new Vector2(room.x*roomWidth, room.y*roomHeight);

            GameObject roomGraphic = new GameObject("Room_(" + room.x + "," + room.y + ")_" + room.name, typeof(RectTransform));
            Image roomImage = roomGraphic.AddComponent<Image>();
            // Boss rooms use the fixed BossRoomIcon. Every other room gets its own texture built
            // by GetRoomSprite.
            if(room is DungeonBossRoom)
                roomImage.sprite = BossRoomIcon;
            else
                roomImage.sprite = GetRoomSprite(room);
            roomGraphic.transform.SetParent(contentBackground.transform);
            // The position is offset by half the content size so grid cell (0,0) sits at the
            // content's lower-left. With the 320x256 example, room (3,2) lands at (96,64) -
            // (160,128) = (-64,-64).
            roomImage.rectTransform.anchoredPosition = -contentBackground.sizeDelta*0.5f + roomPosition;
            roomImage.rectTransform.localScale = Vector2.one;
            roomImage.SetNativeSize();
            roomImage.color = defaultRoomColor;

            GameObject iconGraphic = new GameObject("Room_(" + room.x + "," + room.y + ")_" + room.name, typeof(RectTransform));
            Image iconImage = iconGraphic.AddComponent<Image>();
            iconImage.transform.SetParent(roomGraphic.transform);

            List<Sprite> icons = GetRoomIconSprites(room);

            // The icon starts with the highest-priority sprite from GetRoomIconSprites, or none.
            iconImage.sprite = icons.Count > 0 ? icons[0] : null;

            iconImage.rectTransform.anchoredPosition = Vector2.zero;
            iconImage.rectTransform.localScale = Vector2.one;
            iconImage.SetNativeSize();

            MinimapRoom minimapRoom = new MinimapRoom(generatedRooms[i], roomImage.rectTransform.localPosition, roomImage, iconImage);

            minimapRoom.x = room.x;
            minimapRoom.y = room.y;

            // A room is marked corrupted when its culture differs from the current dungeon
            // culture. Its effect is created but stopped until the room is entered or revealed.
            if(room.roomInfo.culture != DungeonManager.Instance.culture && corruptedRoomEffect != null)
            {
                GameObject corruptedRoomObj = Instantiate(corruptedRoomEffect, roomGraphic.transform.position, Quaternion.identity);
                corruptedRoomObj.transform.SetParent(roomGraphic.transform);
                ParticleSystem particleSystem = corruptedRoomObj.transform.GetComponentInChildren<ParticleSystem>();
                particleSystem.Stop();
                mapParticles.Add(particleSystem);
                minimapRoom.isCorrupted = true;
                minimapRoom.corruptedEffect = particleSystem;
            }

            // Every room starts hidden and appears only when entered or revealed.
            minimapRoom.DisableGraphics();

            // The indexer overwrites, so a room listed twice keeps only its last graphics in the
            // dictionary; the earlier objects are not destroyed.
            minimapGraphics[generatedRooms[i]] = minimapRoom;
        }
    }

    public void UpdateRoom(DungeonRoom room)
    {
        if(minimapGraphics != null && minimapGraphics.ContainsKey(room))
        {
            MinimapRoom minimapRoom = minimapGraphics[room];
            // Assigning the list runs the MinimapRoom setter, which swaps the shown icon or hides
            // it.
            minimapRoom.iconsSprites = GetRoomIconSprites(minimapRoom.room);
            if(OnMapChanged != null)
                OnMapChanged();
        }
    }

    public void OnRoomEntered(DungeonRoom room)
    {
        if(minimapGraphics != null && minimapGraphics.ContainsKey(room))
        {
            // Before moving on, the previous room's icons are recomputed, which drops the player
            // icon. If that room has no icon sprite, the icon image is hidden and the room is
            // flagged as not enabled.
            if(lastRoom != null && lastRoom.iconImage != null)
            {
                lastRoom.iconsSprites = GetRoomIconSprites(lastRoom.room);

                if(lastRoom.iconImage.sprite == null)
                {
                    lastRoom.iconImage.enabled = false;
                    lastRoom.isEnabled = false;
                }
            }

            MinimapRoom minimapRoom = minimapGraphics[room];

            // Entering a room reveals it permanently. Secret rooms still keep their images hidden
            // inside EnableGraphics.
            if(!minimapRoom.isEnabled)
                minimapRoom.EnableGraphics();

            if(minimapRoom.isCorrupted)
                minimapRoom.corruptedEffect.Play();

            minimapRoom.iconsSprites = GetRoomIconSprites(minimapRoom.room);
            // OnRoomExit restores defaultRoomColor, so only one room should carry the current tint
            // at a time.
            minimapRoom.roomImage.color = currentRoomColor;
            lastRoom = minimapRoom;

            // Called after lastRoom is updated, so distances are measured from the room just
            // entered.
            UpdateCorruptedEffects();
        }

        if(OnMapChanged != null)
            OnMapChanged();
    }

    private void UpdateCorruptedEffects()
    {
        if(minimapGraphics != null)
        {
            foreach (MinimapRoom minimapRoom in minimapGraphics.Values)
            {
                // This applies to enabled corrupted rooms only. An effect plays when the room is
                // within one cell of lastRoom in both x and y (diagonals and the room itself
                // included) and stops otherwise. With lastRoom at (4,4), a room at (5,3) gives
                // max(1,1)=1 and plays; a room at (6,4) gives 2 and stops.
                if(minimapRoom != null && minimapRoom.isCorrupted && minimapRoom.isEnabled)
                    if (lastRoom != null && Mathf.Max(Mathf.Abs(minimapRoom.room.x - lastRoom.room.x), Mathf.Abs(minimapRoom.room.y - lastRoom.room.y)) <= 1 && minimapRoom.corruptedEffect != null)
                        minimapRoom.corruptedEffect.Play();
                    else
                        minimapRoom.corruptedEffect.Stop();
            }
        }
    }

    public void OnRoomExit(DungeonRoom room)
    {
        if(room != null && minimapGraphics != null && minimapGraphics.ContainsKey(room))
        {
            MinimapRoom minimapRoom = minimapGraphics[room];
            minimapRoom.roomImage.color = defaultRoomColor;
        }
    }

    public void Center(DungeonRoom room)
    {
        if(minimapGraphics != null && minimapGraphics.ContainsKey(room))
        {
            Vector2 targetPosition = new Vector2(room.x * roomWidth, room.y * roomHeight);
            // Tweens the content so the target room's placement offset from LoadDungeonGraphics is
            // cancelled. For room (3,2) on the 320x256 content, it moves to (160,128) - (96,64) =
            // (64,64) over one second.
            contentBackground.DOLocalMove(contentBackground.sizeDelta * 0.5f - targetPosition, 1f).SetEase(Ease.OutCirc);
        }
    }

    public void ClearGraphics()
    {
        if(minimapGraphics != null)
        {
            foreach (MinimapRoom minimapRoom in minimapGraphics.Values)
                minimapRoom.Destroy();

            minimapGraphics.Clear();
        }
        else
            minimapGraphics = new Dictionary<DungeonRoom, MinimapRoom>();
    }

    public Vector2 GetSize()
    {
        return size;
    }

    #endregion

    #region Protected Methods

    private Sprite GetRoomSprite(DungeonRoom room)
    {
        // The pixels are laid out row by row from the bottom, so pixel (x,y) is at index x +
        // y*roomWidth. Texture2D.GetPixel on the source sprites needs them to be readable.
        var texture = new Texture2D(roomWidth, roomHeight);
        var colors = texture.GetPixels32();

        for (int i = 0; i < colors.Length; ++i)
            colors[i] = new Color32(0,0,0,0);

        // These are the margins that centre roomIcon in the cell. With a 32-wide cell and a
        // 20-wide icon, midX is 6 and the icon covers columns 6 to 25.
        int midX = (roomWidth - roomIcon.texture.width) / 2;
        int midY = (roomHeight - roomIcon.texture.height) / 2;

        for (int y = 0; y < roomIcon.texture.height; ++y)
        {
            int offsetY = (y + midY) * roomWidth;
            for (int x = 0; x < roomIcon.texture.width; ++x)
                colors[(x + midX) + offsetY] = roomIcon.texture.GetPixel(x, y);
        }

        Sprite sprite;
        int xSide;
        int ySide;

        // Each side gets one door sprite. An opened door is used when a neighbour exists. With no
        // neighbour, a specialRoomIndex matching that side (0 up, 1 down, 2 left, 3 right) gives
        // an entrance or exit door depending on isInit; otherwise the door is closed.
        if (room.GetWestRoom() == null)
        {
            if (room.specialRoomIndex == 2)
            {
                if (room.isInit)
                    sprite = roomDoorEntranceLeft;
                else
                    sprite = roomDoorExitLeft;
            }
            else
                sprite = roomDoorClosedLeft;
        }
        else
            sprite = roomDoorOpenedLeft;

        // The left door ends at column midX, overlapping the icon's first column. With midX 6 and
        // a 4-wide door, it starts at 3. It is clamped to 0 if the door is wider than the margin.
        xSide = Mathf.Max(midX + 1 - sprite.texture.width, 0);
        ySide = roomHeight / 2 - sprite.texture.height / 2;
        FillWithImage(ref colors, xSide, ySide, sprite);
        
        if (room.GetEastRoom() == null)
        {
            if (room.specialRoomIndex == 3)
            {
                if (room.isInit)
                    sprite = roomDoorEntranceRight;
                else
                    sprite = roomDoorExitRight;
                // Entrance and exit doors on the right start one column further in than opened and
                // closed doors, at roomWidth - (midX + 2) instead of roomWidth - (midX + 1).
                xSide = roomWidth - (midX + 2);
            }
            else
            {
                sprite = roomDoorClosedRight;
                xSide = roomWidth - (midX + 1);
            }
        }
        else
        {
            
            sprite = roomDoorOpenedRight;
            xSide = roomWidth - (midX + 1);
        }

        ySide = roomHeight / 2 - sprite.texture.height / 2;
        FillWithImage(ref colors, xSide, ySide, sprite);

        if (room.GetNorthRoom() == null)
        {
            if (room.specialRoomIndex == 0)
            {
                if (room.isInit)
                    sprite = roomDoorEntranceUp;
                else
                    sprite = roomDoorExitUp;
                // The top side uses the same one-row inset for entrance and exit doors as the
                // right side.
                ySide = roomHeight - (midY + 2);
            }
            else
            {
                sprite = roomDoorClosedUp;
                ySide = roomHeight - (midY + 1);
            }
        }
        else
        {
            sprite = roomDoorOpenedUp;
            ySide = roomHeight - (midY + 1);
        }

        xSide = roomWidth / 2 - sprite.texture.width / 2;
        FillWithImage(ref colors, xSide, ySide, sprite);

        if (room.GetSouthRoom() == null)
        {
            if (room.specialRoomIndex == 1)
            {
                if (room.isInit)
                    sprite = roomDoorEntranceDown;
                else
                    sprite = roomDoorExitDown;
            }
            else
                sprite = roomDoorClosedDown;
        }
        else
            sprite = roomDoorOpenedDown;

        xSide = roomWidth / 2 - sprite.texture.width / 2;
        // The bottom door mirrors the left one, ending on the icon's first row and clamped at 0.
        ySide = Mathf.Max(midY + 1 - sprite.texture.height, 0);
        FillWithImage(ref colors, xSide, ySide, sprite);

        texture.SetPixels32(colors);
        // Point filtering keeps the pixel-art edges sharp when the map is scaled.
        texture.filterMode = FilterMode.Point;
        texture.Apply();

        // One pixel per unit with a centred pivot, so SetNativeSize makes the image exactly
        // roomWidth by roomHeight.
        return Sprite.Create(texture, new Rect(0, 0, roomWidth, roomHeight), new Vector2(0.5f, 0.5f), 1.0f);
    }

    /// <summary>
    /// Shows every dungeon room that has graphics and refreshes its icons. UpdateCorruptedEffects
    /// runs inside the loop, so corruption effects end up playing only near the last entered room.
    /// </summary>
    internal void Reveal()
    {
        foreach (DungeonRoom room in DungeonManager.Instance.dungeonRooms)
        {
            if(minimapGraphics.ContainsKey(room))
            {
                MinimapRoom minimapRoom = minimapGraphics[room];

                if (!minimapRoom.isEnabled)
                    minimapRoom.EnableGraphics();

                if(minimapRoom.isCorrupted)
                    minimapRoom.corruptedEffect.Play();

                minimapRoom.iconsSprites = GetRoomIconSprites(minimapRoom.room);
                UpdateCorruptedEffects();
            }
        }

        if(OnMapChanged != null)
            OnMapChanged();
    }

    #endregion

    private void FillWithImage(ref Color32[] colors, int x, int y, Sprite image)
    {
        // Copies pixels over without blending, so transparent pixels in the door sprite overwrite
        // what is underneath. The check guards only against writing past the end of the array.
        for (int j = 0; j < image.texture.height; ++j)
        {
            int offsetY = (j + y) * roomWidth;
            for (int i = 0; i < image.texture.width; ++i)
                if(i + x + offsetY < colors.Length)
                    colors[(i + x) + offsetY] = image.texture.GetPixel(i, j);
        }
    }

    /// <summary>
    /// The list is in display priority, and MinimapRoom shows only its first entry. A room with a
    /// portal, a gold chest and living enemies gives [Portal, ChestGold, Enemies] and shows the
    /// portal icon.
    /// </summary>
    private List<Sprite> GetRoomIconSprites(DungeonRoom room)
    {
        List<Sprite> icons = new List<Sprite>();
        DungeonManager dungeonManager = DungeonManager.Instance;

        if (dungeonManager.currentDungeonRoom == room)
            icons.Add(WillIcon);

        if (room.portal != null)
            icons.Add(PortalIcon);

        if(room is DungeonBossRoom)
            icons.Add(BossIcon);

        if (dungeonManager.healingDungeonRoom == room)
            icons.Add(HealingIcon);

        if (room.secretRoom != null && room.secretRoom.hasBeenVisited)
            icons.Add(SecretIcon);

        bool mChest = false;
        bool gChest = false;
        bool iChest = false;
        bool wChest = false;
        for (int i = 0; i < room.roomChests.Count; i++)
        {
            // Skips null or destroyed chest objects through Unity's object truth test.
            if (room.roomChests[i])
            {
                Chest chest = room.roomChests[i].GetComponent<Chest>();
                switch (chest.type)
                {
                    case Chest.chestType.PURPLE:
                        mChest = true;
                        break;
                    case Chest.chestType.GOLD:
                        gChest = true;
                        break;
                    case Chest.chestType.IRON:
                        iChest = true;
                        break;
                    case Chest.chestType.WOOD:
                        wChest = true;
                        break;
                }
                
            }
        }
        // Each chest type is added at most once, always in the order magic, gold, iron, wooden,
        // whatever order the chests are listed in.
        if (mChest)
            icons.Add(ChestMagicIcon);
        if (gChest)
            icons.Add(ChestGoldIcon);

        if (iChest)
            icons.Add(ChestIronIcon);

        if (wChest)
            icons.Add(ChestWoodenIcon);

        if(!room.AreAllEnemiesDefeated())
            icons.Add(EnemiesIcon);

        return icons;
    }

    public override void Enable()
    {
        base.Enable();

        // Unlike Disable, this does not check _minimapContent for null, so it relies on Awake
        // having run.
        _minimapContent.SetActive(true);

        // Re-syncs the particles when the panel is shown, since they may have changed while it was
        // hidden.
        UpdateCorruptedEffects();
    }

    public override void Disable()
    {
        base.Disable();

        if (_minimapContent)
            _minimapContent.SetActive(false);
    }

    #region Core Monobehaviour

    private void Awake()
    {
        // The panel's first child holds the visible map and starts hidden until Enable.
        _minimapContent = transform.GetChild(0).gameObject;
        _minimapContent.SetActive(false);
    }

    private GameObject _minimapContent;

    #endregion
}
