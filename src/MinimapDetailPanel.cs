/*
 * Shows a large dungeon map built by copying the HUD minimap's rooms, alongside run statistics and
 * the share of chests opened. Enable and Disable fade the panel's CanvasGroup, start or stop the
 * corruption particles, and hide or restore the HUD minimap and bag info in the opposite
 * direction. Each Enable, and each OnMapChanged event from the HUD minimap, runs UpdateMap: it
 * destroys the previous copies, recreates the room and icon images under minimapContainer, and
 * recomputes the exploited label. Start must run before Enable or Disable, because it finds the
 * Content child, the CanvasGroup and the graphics list they use. RevealMap blocks input, asks the
 * HUD minimap to reveal, fades in any images not seen before, and restores input three seconds
 * later.
 */
using System;
using System.Text;
using System.Linq;
using DG.Tweening;
using System.Collections.Generic;
using EvsaLin;

using UnityEngine;
using UnityEngine.UI;
using EvsaLin.Languages;

public class MinimapDetailPanel : Panel
{
    /// <summary>
    /// Parent of every generated room and icon image; LoadMinimapGraphics pans its anchored
    /// position to centre the visited rooms.
    /// </summary>
    public RectTransform minimapContainer;

    [Header("References")]
    public UnityEngine.UI.Image rightArrow;
    public UnityEngine.UI.Image upArrow;
    public UnityEngine.UI.Image leftArrow;
    public UnityEngine.UI.Image downArrow;
    public Color arrowSelected;
    public Color arrowUnselected;

    public UnityEngine.UI.Text textEnemiesKilles;
    public UnityEngine.UI.Text textWoodenChestsOpened;
    public UnityEngine.UI.Text textIronChestsOpened;
    public UnityEngine.UI.Text textGoldChestsOpened;
    public UnityEngine.UI.Text textPurpleChestsOpened;
    
    public UnityEngine.UI.Text textPercentageSpoiled;

    public GameObject corruptedRoomEffect;
    public DungeonTrailGizmo dungeonTrailGizmo;

    public UnityEngine.UI.Text exploitedLabel;

    /// <summary>
    /// Mean position of the visited or initialised rooms, doubled to match the 2x layout; it is
    /// reset on each load.
    /// </summary>
    private Vector2 middleRoomPosition = Vector2.zero;
    private float speed = 10;

    private CanvasGroup minimapGroup;
    /// <summary>
    /// Every GameObject created by LoadMinimapGraphics, rooms and icons alike;
    /// UnloadMinimapGraphics destroys and clears them, and RevealMap compares their Images before
    /// and after a reveal.
    /// </summary>
    private List<GameObject> graphics;
    private bool isJustLoaded = false;
    private bool isInit = false;

    private GameObject _minimapContent;

    private Rect bounds = new Rect();

    /// <summary>
    /// Particle systems of the corrupted-room effects, played by Enable and stopped by Disable;
    /// entries are null-checked because their objects are destroyed along with the room images.
    /// </summary>
    private List<ParticleSystem> mapParticles = new List<ParticleSystem>();

    /// <summary>
    /// Bounding extent of enabled room positions; LoadMinimapGraphics seeds them at plus and minus
    /// int.MaxValue so the first enabled room sets both.
    /// </summary>
    private Vector2 minPos = Vector2.zero;
    private Vector2 maxPos = Vector2.zero;

    /// <summary>
    /// The fade currently running, kept so a new Enable or Disable can pause it before starting its
    /// own fade.
    /// </summary>
    private Tweener fadeAnimation;

    public void RevealMap()
    {
        // Block gameplay input
        GUIManager.Instance.PreventPanelChange();
        GUIManager.Instance.currentInventory.blockInput = true;

        // Cache visible rooms
        List<Image> previousImages = new List<Image>();
        // Only the Image references are cached, so after the reveal any Image that is not in this
        // list counts as new.
        foreach (var g in graphics)
        {
            previousImages.Add(g.GetComponent<Image>());
        }

        // The delay runs on unscaled time, because the final argument is true, so it still fires
        // while the game is paused; the nested call adds 1.5 s more before input returns.
        DOVirtual.DelayedCall(1.5f, () =>
        {
            // Update the minimap
            HUDManager.Instance.minimap.Reveal();

            // Fade in new rooms
            foreach (var g in graphics)
            {
                var img = g.GetComponent<Image>();
                var index = previousImages.IndexOf(img);
                // A new image starts fully transparent and fades to opaque over 1.5 s, so it
                // finishes just as the inner delay ends.
                if (index == -1)
                {
                    // Dissappear the image
                    img.color = new Color(img.color.r, img.color.g, img.color.b, 0);

                    // Fade the graphics in
                    img.DOFade(1, 1.5f);
                }
            }

            DOVirtual.DelayedCall(1.5f, () =>
            {
                GUIManager.Instance.AllowPanelChange();
                // Input is unblocked only if an inventory still exists when the second delay
                // fires.
                if (GUIManager.Instance.currentInventory)
                {
                    GUIManager.Instance.currentInventory.blockInput = false;
                }
            }, true);
        }, true);
    }

    void Start()
    {
        _minimapContent = transform.Find("Content").gameObject;
        _minimapContent.SetActive(false);

        minimapGroup = GetComponent<CanvasGroup>();

        graphics = new List<GameObject>();

        // Starts hidden: the content is turned off, the group fades to 0 and the HUD minimap and
        // bag info are restored.
        Disable();

        HUDManager.Instance.minimap.OnMapChanged += UpdateMap;
        GameManager.Instance.OnTownLoaded += Disable;
    }

    void OnDestroy()
    {
        // Any exception thrown while unsubscribing is swallowed, so destruction goes on.
        try
        {
            GameManager.Instance.OnTownLoaded -= Disable;
            HUDManager.Instance.minimap.OnMapChanged -= UpdateMap;
        }
        catch (Exception)
        {

        }
    }

    private void LoadMinimapGraphics()
    {
        StringBuilder log = new StringBuilder();
        log.AppendFormat("MinimapDetailPanel.LoadMinimapGraphics\n");
        middleRoomPosition = Vector2.zero;
        int newRooms = 0;
        if (HUDManager.Instance.minimap.minimapGraphics != null)
        {
            // Copies the dictionary values so the boss room can be added without changing the HUD
            // minimap's collection.
            List<MinimapRoom> minimapRooms = new List<MinimapRoom>(HUDManager.Instance.minimap.minimapGraphics.Values);
            if (HUDManager.Instance.minimap.bossMinimapGraphic != null)
            {
                minimapRooms.Add(HUDManager.Instance.minimap.bossMinimapGraphic);
            }

            mapParticles = new List<ParticleSystem>();
            minPos = Vector2.one * int.MaxValue;
            maxPos = Vector2.one * (-int.MaxValue);
            MinimapPanel minimap = HUDManager.Instance.minimap;

            foreach (MinimapRoom mr in minimapRooms)
            {
                log.AppendFormat("  MinimapRoom: {0} ({1}, {2})\n", mr.room.name, mr.x, mr.y);
                log.AppendFormat("    isEnabled: {0}\n", mr.roomImage.enabled);
                // Only rooms whose HUD image is enabled get a copy, so undiscovered rooms do not
                // appear.
                if (mr.roomImage.enabled)
                {
                    // Create a an image
                    GameObject go = new GameObject(mr.roomImage.gameObject.name, new Type[] { typeof(RectTransform) });
                    Image img = go.AddComponent<Image>();
                    img.sprite = mr.roomImage.sprite;

                    Vector2 roomPos = new Vector2(mr.x * minimap.roomWidth, mr.y * minimap.roomHeight);
                    // Grid spacing is doubled to match the 2x scale below; for example, with a
                    // roomWidth of 50, a room at x = 3 sits 300 units from the offset set by the
                    // container's rect centre.
                    Vector2 point = -minimapContainer.rect.center + roomPos * 2;

                    // Parent and arrange the transform properly
                    go.transform.SetParent(minimapContainer.transform);
                    img.rectTransform.anchoredPosition = point;
                    img.rectTransform.localScale = Vector2.one * 2;
                    img.SetNativeSize();

                    // IF Room has been visited, update the middle point
                    img.color = mr.roomImage.color;

                    

                    // Only visited or initialised rooms feed the centring average, but every
                    // enabled room is still drawn.
                    if (mr.room.hasBeenVisited || mr.room.isInit)
                    {
                        newRooms++;
                        middleRoomPosition += roomPos;
                    }

                    // Add to our list of graphical elements
                    graphics.Add(go);

                    // If room is corrupted, instantiate corrupted effect
                    if (mr.isCorrupted)
                    {
                        GameObject prtgo = Instantiate(corruptedRoomEffect, go.transform.position, Quaternion.identity);
                        prtgo.transform.SetParent(go.transform);
                        mapParticles.Add(prtgo.GetComponentInChildren<ParticleSystem>());

                        // If the panel is active, the new effect plays at once; otherwise Enable
                        // starts it later.
                        if (_isActive)
                        {
                            mapParticles[mapParticles.Count - 1].Play();
                        }
                    }

                    // Handle Icon Graphics
                    var iconCount = Mathf.Min(mr.iconsSprites.Count, 4);
                    log.AppendFormat("    icons: {0}\n", string.Join(", ", mr.iconsSprites.ConvertAll<string>(x => x.name).ToArray()));
                    log.AppendFormat("    roomPos: {0}\n", point);
                    if (iconCount > 0)
                    {
                        // For 3 icons, rows = ceil(1.5) = 2 and columns = ceil(3 / 2) = 2, giving
                        // a two-by-two grid centred on the room by offsets of -0.5.
                        int rows = (int)Mathf.Max(Mathf.Ceil(iconCount / 2f), 1);
                        int columns = (int)Mathf.Max(Mathf.Ceil(iconCount / (float)rows), 1);
                        float columnOffset = -(columns / 2f - 0.5f);
                        float rowOffset = -(rows / 2f - 0.5f);

                        for (int i = 0; i < iconCount; ++i)
                        {
                            int row = (int)Mathf.Floor(i / 2);
                            int column = (int)Mathf.Floor(i % 2);

                            // At the start of each row the column count is recomputed from the
                            // icons left, so a lone last icon is centred. For 3 icons, i = 2 gives
                            // columns = ceil(1 / 2) = 1 and offset 0, placing it at x = 0, y = 0.5
                            // * height.
                            if (column == 0)
                            {
                                columns = (int)Mathf.Max(Mathf.Ceil((iconCount - i) / (float)rows), 1);
                                columnOffset = -(columns / 2f - 0.5f);
                            }

                            var icon = mr.iconsSprites[i];
                            var iconGo = new GameObject(icon.name, new Type[] { typeof(RectTransform) });
                            var iconImg = iconGo.AddComponent<Image>();

                            iconImg.rectTransform.SetParent(minimapContainer.transform);
                            // Icons keep scale 1 while rooms are doubled, so icons are offset in
                            // native sprite units from the room's point.
                            iconImg.rectTransform.localScale = Vector2.one;

                            iconImg.sprite = icon;
                            iconImg.SetNativeSize();

                            
                            float xPos = iconImg.sprite.rect.width * (column + columnOffset);
                            float yPos = iconImg.sprite.rect.height * (row + rowOffset);
                            iconImg.rectTransform.anchoredPosition = new Vector2(xPos + point.x, yPos + point.y);

                            log.AppendFormat("    icon{0} offset: {1} position: {2}\n", i, new Vector2(xPos, yPos), iconImg.rectTransform.anchoredPosition);

                            graphics.Add(iconGo);
                        }
                    }

                    // The extent uses the room image's position, not its icons.
                    if (mr.isEnabled)
                    {
                        if (img.rectTransform.anchoredPosition.x < minPos.x)
                        {
                            minPos.x = img.rectTransform.anchoredPosition.x;
                        }
                        if (img.rectTransform.anchoredPosition.y < minPos.y)
                        {
                            minPos.y = img.rectTransform.anchoredPosition.y;
                        }
                        if (img.rectTransform.anchoredPosition.x > maxPos.x)
                        {
                            maxPos.x = img.rectTransform.anchoredPosition.x;
                        }
                        if (img.rectTransform.anchoredPosition.y > maxPos.y)
                        {
                            maxPos.y = img.rectTransform.anchoredPosition.y;
                        }
                    }
                }
            }

            // With no counted rooms, this divides zero by zero and gives NaN, and the checks below
            // then skip the pan. With rooms at (0,0) and (100,0), the mean is (50,0), doubled to
            // (100,0).
            middleRoomPosition = 2f * middleRoomPosition / (float)newRooms;
            // Calcualte the middle point of the middle rooms
            if (!float.IsNaN(minimapContainer.sizeDelta.x))
            {
                if (!float.IsNaN(minimapContainer.sizeDelta.y))
                {
                    if (!float.IsNaN(middleRoomPosition.x))
                    {
                        if (!float.IsNaN(middleRoomPosition.y))
                        {
                            // Moves the container over one second so the doubled centre lands at
                            // half its sizeDelta.
                            minimapContainer.DOAnchorPos(minimapContainer.sizeDelta * 0.5f - middleRoomPosition, 1, false).SetEase(Ease.OutCirc);
                        }
                    }
                }
            }

            isJustLoaded = false;
        }

        Debug.Log(log.ToString());
    }

    private void UnloadMinimapGraphics()
    {
        // Destroying each object also removes its child corruption effect, whose ParticleSystem
        // entry in mapParticles then tests as null.
        foreach (var g in graphics)
        {
            Destroy(g);
        }
        graphics.Clear();
    }

    public override void Enable()
    {
        _minimapContent.SetActive(true);

        // Pausing the old tween stops a running fade-out from fighting this fade-in.
        if (fadeAnimation != null)
        {
            fadeAnimation.Pause();
        }

        // Input is accepted only once the one-second fade-in completes.
        fadeAnimation = minimapGroup.DOFade(1, 1).OnComplete(() =>
        {
            receiveInput = true;
        });

        // The map is rebuilt on each open, so it matches the HUD minimap's current state.
        UpdateMap();

        foreach (ParticleSystem p in mapParticles)
        {
            if(p != null)
                p.Play();
        }

        base.Enable();
        dungeonTrailGizmo.Init();

        // Intermediate dungeons report progress from their own level; all others use the dungeon
        // manager's level, each cast straight to the gizmo's Progress enum.
        if (DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate)
            dungeonTrailGizmo.UpdateProgress((DungeonTrailGizmo.Progress)DungeonManager.Instance.intermediateInfo.dungeonLevel, true);
        else
            dungeonTrailGizmo.UpdateProgress((DungeonTrailGizmo.Progress)DungeonManager.Instance.level, true);

        // The statistics are formatted with no fractional digits.
        textEnemiesKilles.text = HeroStatistics.Instance.enemiesKilledThisRun.ToString("0.");
        textWoodenChestsOpened.text = HeroStatistics.Instance.woodenChestsOpenedThisRun.ToString("0.");
        textIronChestsOpened.text = HeroStatistics.Instance.ironChestsOpenedThisRun.ToString("0.");
        textGoldChestsOpened.text = HeroStatistics.Instance.goldChestsOpenedThisRun.ToString("0.");
        textPurpleChestsOpened.text = HeroStatistics.Instance.purpleChestsOpenedThisRun.ToString("0.");

        // The HUD minimap and bag info are hidden while this panel is open; Disable shows them
        // again.
        HUDManager.Instance.DisableMinimap();
        HUDManager.Instance.HideBagInfo();
    }

    public override void Disable()
    {
        _minimapContent.SetActive(false);

        if (fadeAnimation != null)
        {
            fadeAnimation.Pause();
        }

        // Fading out takes only 0.25 s, and input stays on until it completes.
        fadeAnimation = minimapGroup.DOFade(0, 0.25f).OnComplete(() =>
        {
            receiveInput = false;
        });

        foreach (ParticleSystem p in mapParticles)
        {
            if (p != null)
                p.Stop();
        }

        base.Disable();
        HUDManager.Instance.EnableMinimap();
        HUDManager.Instance.ShowBagInfo();
    }

    public override bool OnBButtonPressed()
    {
        Disable();
        
        return base.OnBButtonPressed();
    }

    public override bool OnYButtonPressed()
    {
        Disable();

        return base.OnBButtonPressed();
    }

    private void UpdateExploitedPercent()
    {
        List<DungeonRoom> rooms = DungeonManager.Instance.dungeonRooms;
        if(rooms != null)
        {
            int totalChest = 0;
            int openedChest = 0;
            

            foreach(DungeonRoom r in rooms)
            {
                // Secret rooms are left out of both counts, so their chests never change the
                // percentage.
                if (r.isSecret)
                {
                    continue;
                }

                foreach (Chest c in r.roomChests)
                {
                    List<ItemStack> chestContent = c.ChestContent;
                    
                    if (c.hasBeenOpened)
                    {
                        openedChest++;
                    }
                    totalChest++;
                }
            }

            // The branch tests the dungeon manager's chestCount, while the ratio uses the chests
            // counted here; opening 3 of 4 counted chests shows "75% " plus the localized text.
            if(DungeonManager.Instance.chestCount > 0)
            {
                string percentage = ((float)openedChest / (float)totalChest * 100).ToString("0.");
                // The percentage is rounded to a whole number before the localized
                // GUI/MINIMAP_PANEL_EXPLOITED string is appended.
                exploitedLabel.text = percentage + "% " + EvsaLin.Languages.I2.Localization.Get("GUI/MINIMAP_PANEL_EXPLOITED");
            }
            else
            {
                // With no chests reported, the dungeon shows as fully exploited.
                exploitedLabel.text = 100 + "% " + EvsaLin.Languages.I2.Localization.Get("GUI/MINIMAP_PANEL_EXPLOITED");
            }
        }
    }

    private void UpdateMap()
    {
        // Unloading first means graphics holds only the new copies once LoadMinimapGraphics
        // appends to it.
        UnloadMinimapGraphics();

        LoadMinimapGraphics();

        UpdateExploitedPercent();
    }

    public void EnableFromGUI()
    {
        isJustLoaded = true;
        isInit = true;
        // All four direction arrows are reset to the unselected colour before the panel opens.
        rightArrow.color = arrowUnselected;
        upArrow.color = arrowUnselected;
        leftArrow.color = arrowUnselected;
        downArrow.color = arrowUnselected;
        Enable();
    }

    void InitPath()
    {

    }
}
