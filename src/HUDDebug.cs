/*
 * Draws a set of draggable IMGUI debug windows for frame rate and time scale, save slots, hero
 * cheats, shop level, audio, item and starter-pack giving, Steam data and per-culture enemy
 * spawning. Update mirrors GameManager's debug and consoleDebug flags, starting or stopping the
 * FPS coroutine and the console panel only when a flag changes. It also loads enemy prefabs
 * through a coroutine once the hero is in a dungeon, and drops them on leaving. OnGUI then lays
 * out each window with GUI.Window, and each window callback reads or edits game singletons
 * directly. The static helpers for giving items, upgrading the shop and spawning enemies can be
 * called without an instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Moonlighter.Shop;
using Sirenix.OdinInspector;
using Moonlighter;
using EvsaLin;
using DarkTonic.MasterAudio;
using Steamworks;
using EvsaLin.Platforms;
using Moonlighter.DLC.WandererDungeon;


[AddComponentMenu("Utilities/HUDFPS")]
public class HUDDebug : MonoBehaviour
{
    /// <summary>
    /// GUI.Window returns the dragged rect each frame and OnGUI stores it back into this field, so
    /// a moved window keeps its new place. The other window rect fields below work the same way.
    /// </summary>
    public Rect FPSstartRect = new Rect(10, 10, 75, 50); // The rect the window is initially displayed at.
    public bool updateColor = true; // Do you want the color to change if the FPS gets low
    public bool allowDrag = true; // Do you want to allow the dragging of the FPS window
    /// <summary>
    /// This is measured in scaled time, because FPS waits with WaitForSeconds. At time scale 2 a
    /// reading comes twice as often in real time.
    /// </summary>
    public float frequency = 0.5f; // The update frequency of the fps
    /// <summary>
    /// This is clamped to 0..10 and appended to "f" to build the format string, so a value of 1
    /// formats 59.87 as "59.9".
    /// </summary>
    public int nbDecimal = 1; // How many decimal do you want to display
    public MoonlighterConsoleDebugPanel consoleDebugPanel;

    /// <summary>
    /// Update adds Time.timeScale / Time.deltaTime to this on every frame. Because deltaTime is
    /// already scaled, this is the unscaled rate: at time scale 2 with real 1/60 s frames, 2 /
    /// (2/60) adds 60. FPS divides it by frames and then clears both.
    /// </summary>
    private float accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private Color color = Color.white; // The color of the GUI, depending of the FPS ( Y <= 10, R < 30, G >= 30 )
    private string sFPS = "";//The fps formatted into a string.
    /// <summary>
    /// This is built lazily inside OnGUI, because GUI.skin can only be read during a GUI call.
    /// </summary>
    private GUIStyle style; // The style the text will be displayed at, based en defaultSkin.label.

    /// <summary>
    /// This backs the Set Day text field. TryParse writes into it every frame and sets it to 0 when
    /// the text does not parse, so typing "12a" or clearing the field shows "0" on the next frame.
    /// </summary>
    private int _day;
    /// <summary>
    /// This mirrors GameManager.Instance.debug. Update compares the two every frame so the FPS
    /// coroutine starts or stops only when the flag changes, not every frame.
    /// </summary>
    private bool _showDebugInfo = false;
    private bool _showConsoleDebugInfo = false;
    /// <summary>
    /// The Will window toggles this. ShowEnemiesInfo reads it even while the other debug windows
    /// are hidden.
    /// </summary>
    private bool _showDebugEnemyStats = false;

    private static HUDDebug _instance;
    public static HUDDebug Instance
    {
        get 
        {
            // This lazy search covers callers that run before any Awake has registered an
            // instance. Only this path calls DontDestroyOnLoad; an instance registered by Awake is
            // not marked to survive scene loads here.
            if (_instance == null) {
                _instance = FindObjectOfType<HUDDebug>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    /// <summary>
    /// This is the raw text of the GameSlot field. DoGameSlotWindow parses it every frame into the
    /// slot index its buttons use.
    /// </summary>
    private string _gameSlotNumberText = "0";
    /// <summary>
    /// These are the starting positions and sizes in GUI pixels. Each one is replaced by the
    /// dragged rect on every OnGUI.
    /// </summary>
    public Rect gameSlotStartRect = new Rect(15, 130, 150, 75);
    public Rect willStartRect = new Rect(15, 210, 125, 100);
    public Rect shortcutsRect = new Rect(15, 265, 285, 1000);
    public Rect effectsRect = new Rect(300, 265, 150, 150);
    public Rect shopManagerRect = new Rect(195, 105, 150, 150);
    public Rect musicRect = new Rect(95, 10, 75, 50);
    public Rect giveItem = new Rect(95, 10, 75, 50);
    public Rect starterRect = new Rect(250, 105, 75, 150);
    public Rect rectSteam = new Rect(250, 200, 200, 350);
    private string giveItemName = string.Empty;

    /// <summary>
    /// The first HUDDebug to wake becomes the instance. Any later one destroys its whole
    /// GameObject, not only this component.
    /// </summary>
    private void Awake()
    {
       if (_instance == null) {
           _instance = gameObject.GetComponent<HUDDebug>();
       } else if(this != _instance) {
           Destroy(gameObject);
       }
    }
    /// <summary>
    /// The enemy window rects depend on Screen.width, so they are set here at startup. On a
    /// 1920-wide screen the Golem window starts at x 1720, Desert at 1520 and the test window at
    /// 1320. Later resizes do not move them.
    /// </summary>
    private void Start()
    {
        _showDebugInfo = false;
        SetScaleFactor();
        golemEnemiesRect = new Rect(Screen.width - 200, 0, 200, 600);
        forestEnemiesRect = new Rect(Screen.width - 200, 600, 200, 600);
        desertEnemiesRect = new Rect(Screen.width - 400, 0, 200, 600);
        techEnemiesRect = new Rect(Screen.width - 400, 600, 200, 600);
        testEnemiesRect = new Rect(Screen.width - 600, 0, 200, 700);
        // This is looked up once. If no controller exists it stays null, and the Steam window's
        // report button checks for that.
        steamAchievementController = FindObjectOfType<CustomSteamAchievementController>();
    }

    /// <summary>
    /// This picks a uniform scale from the monitor width and passes it to GUI.matrix.SetTRS. The
    /// checks run in ascending order and the last one that passes wins: width 2560 gives 1.5, 3000
    /// gives 2, 3840 gives 2, and 4000 gives 4. Width 1980 or less keeps 1.
    /// </summary>
    private void SetScaleFactor()
    {
        res = Screen.currentResolution;
        float scaleFactor = 1;
        if (res.width > 1980)
        {
            scaleFactor = 1.5f;
            if (res.width > 2560)
            {
                scaleFactor = 2f;
            }
            if (res.width > 3840)
            {
                scaleFactor = 4f;
            }
        }
        GUI.matrix.SetTRS(Vector3.zero, Quaternion.identity, Vector3.one * scaleFactor);
    }
    private void Update()
    {
        if (GameManager.IsDebugEnabled)
        {
            // While the shop is open, the visitors window rect is reset to the top-right corner
            // every frame. As a result, that window snaps back wherever it is dragged.
            if (ShopManager.Instance && ShopManager.Instance.isWillInShop && !ShopManager.Instance.IsShopClosed)
            {
                rectShopVisitors = new Rect(Screen.width - 200, 0, 200, 600);
            }

            accum += Time.timeScale / Time.deltaTime;
            ++frames;
            // This is called every frame so a change of monitor resolution is picked up without a
            // restart.
            SetScaleFactor();
            if (_showDebugInfo != GameManager.Instance.debug)
            {
                _showDebugInfo = GameManager.Instance.debug;
                // The coroutine is started by name because StopCoroutine(string) only stops
                // coroutines that were started with a string.
                if(_showDebugInfo)
                    StartCoroutine ("FPS");
                else
                    StopCoroutine ("FPS");
            }

            // The flag is synced only when a panel is assigned. Without one, the two flags stay
            // different and this check repeats every frame.
            if (_showConsoleDebugInfo != GameManager.Instance.consoleDebug && consoleDebugPanel)
            {
                _showConsoleDebugInfo = GameManager.Instance.consoleDebug;
                if(_showConsoleDebugInfo)
                    consoleDebugPanel.Enable();
                else
                    consoleDebugPanel.Disable();
            }

            // Loading starts once per dungeon visit. isLoadingEnemies blocks new starts while the
            // coroutine yields across frames, and areEnemiesLoaded blocks them after it finishes.
            if(_showDebugInfo && !areEnemiesLoaded && !isLoadingEnemies && GameManager.Instance.IsWillInDungeon())
            {
                isLoadingEnemies = true;
                StartCoroutine(LoadEnemies());
            }
            else if(!_showDebugInfo || !GameManager.Instance.IsWillInDungeon())
            {
                if(areEnemiesLoaded)
                {
                    HashSet<ItemMaster.Culture> cultures;
                    ItemMaster.Culture[] culturesArray;

                    if(DungeonManager.Instance)
                    {
                        cultures = new HashSet<ItemMaster.Culture>(DungeonManager.Instance.dungeonRooms.ConvertAll((x)=>x.roomInfo.culture));
                        culturesArray = new ItemMaster.Culture[cultures.Count];
                        cultures.CopyTo(culturesArray);
                    }

                    // With these arrays null, the culture enemy windows return before drawing any
                    // buttons.
                    golemEnemies = forestEnemies = desertEnemies = techEnemies = null;
                    areEnemiesLoaded = false;
                }
            }
            // GetKeyDown is true only on the frame S is pressed while Shift is held, so each press
            // saves once.
            if (Input.GetKeyDown(KeyCode.S) && Input.GetKey(KeyCode.LeftShift))
            {
                Debug.Log("Saving game with shrotcut");
                GameManager.Instance.SaveAll();
            }
            if (Input.GetKeyDown(KeyCode.R) && Input.GetKey(KeyCode.LeftShift))
            {
                Debug.Log("Resetting save game with shrotcut");
                // The save is reset first and then serialized, so the reset slot is what gets
                // written.
                GameManager.Instance.HardResetSave();
                GameManager.Instance.SerializeGameSlot();
            }
        }
        else
        {
            // While debugging is disabled, the prefab references are dropped every frame.
            golemEnemies = forestEnemies = desertEnemies = techEnemies = testEnemies = null;
        }
    }

    private bool areEnemiesLoaded;
    private bool isLoadingEnemies;
    private GameObject[] golemEnemies, forestEnemies, desertEnemies, techEnemies, testEnemies;

    /// <summary>
    /// The common bundle is loaded first, then the bundles for four cultures, each awaited with
    /// yield return StartCoroutine so one finishes before the next starts. The arrays are filled
    /// and the flags flipped only at the end, so the windows see null until the whole load
    /// completes.
    /// </summary>
    private IEnumerator LoadEnemies()
    {
        yield return StartCoroutine(EnemiesPrefabRegister.LoadCommonBundle());
        yield return StartCoroutine(EnemiesPrefabRegister.LoadBundle(new ItemMaster.Culture[] {
            ItemMaster.Culture.Golem,
            ItemMaster.Culture.Forest,
            ItemMaster.Culture.Desert,
            ItemMaster.Culture.Tech,
        }));
        golemEnemies = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Golem).ToArray();
        forestEnemies = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Forest).ToArray();
        desertEnemies = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Desert).ToArray();
        techEnemies = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Tech).ToArray();
        areEnemiesLoaded = true;
        isLoadingEnemies = false;
    }

    /// <summary>
    /// This runs for as long as the debug view is on. The first reading happens as soon as it
    /// starts, and after that once per frequency. Each reading averages every frame counted since
    /// the previous reading.
    /// </summary>
    private IEnumerator FPS()
    {
        while (true)
        {
            // For example, 30 frames with accum 1800 give 60. With nbDecimal 1 that is shown as
            // "60.0" and colored green.
            float fps = accum / frames;
            sFPS = fps.ToString("f" + Mathf.Clamp(nbDecimal, 0, 10));
            // The boundaries work like this: 10 is yellow, 10.1 up to 29.9 is red, and 30 or more
            // is green.
            color = (fps >= 30) ? Color.green : ((fps > 10) ? Color.red : Color.yellow);
            accum = 0f;
            frames = 0;
            yield return new WaitForSeconds(frequency);
        }
    }

    /// <summary>
    /// Window ids come from a counter, so the ten fixed windows always get ids 0 to 9. The
    /// conditional dungeon windows (ids 10 to 14) and the visitors window (id 10 or 15) come last,
    /// so they never shift the fixed ids.
    /// </summary>
    private void OnGUI()
    {
        if(_showDebugInfo)
        {
            if(style == null)
            {
                style = new GUIStyle(GUI.skin.label);
                style.normal.textColor = Color.white;
                style.alignment = TextAnchor.MiddleCenter;
            }

            // GUI.color stays set for every window drawn after this line, so all of them are
            // tinted with the FPS color, not just the FPS window.
            GUI.color = updateColor ? color : Color.white;

            int i = 0;
            FPSstartRect = GUI.Window(i++, FPSstartRect, DoFPSWindow, sFPS + " FPS");
            gameSlotStartRect = GUI.Window(i++, gameSlotStartRect, DoGameSlotWindow, "GameSlot");
            willStartRect = GUI.Window(i++, willStartRect, DoWillWindow, "Will");
            shortcutsRect = GUI.Window(i++, shortcutsRect, DoShorcutsWindow, "Shortcuts");

            effectsRect = GUI.Window(i++, effectsRect, DoEffectsWindow, "Effects");
            shopManagerRect = GUI.Window(i++, shopManagerRect, DOShopManagerWindow, "Shop");
            musicRect = GUI.Window(i++, musicRect, DoMusicSoundWindow, "Music and Sound");
            giveItem = GUI.Window(i++, giveItem, DOGiveItemWindow, "Item Giver");
            starterRect = GUI.Window(i++, starterRect, DoStarterWindow, "Starter Packs");
            rectSteam = GUI.Window(i++, rectSteam, DoSteamWindow, "Steam");
            if(DungeonManager.Instance != null && GameManager.Instance.IsWillInDungeon())
            {
                golemEnemiesRect = GUI.Window(i++, golemEnemiesRect, DOGolemEnemiesWindow, ItemMaster.Culture.Golem.ToString());
                forestEnemiesRect = GUI.Window(i++, forestEnemiesRect, DOForestEnemiesWindow, ItemMaster.Culture.Forest.ToString());
                desertEnemiesRect = GUI.Window(i++, desertEnemiesRect, DODesertEnemiesWindow, ItemMaster.Culture.Desert.ToString());
                techEnemiesRect = GUI.Window(i++, techEnemiesRect, DOTechEnemiesWindow, ItemMaster.Culture.Tech.ToString());
                testEnemiesRect = GUI.Window(i++, testEnemiesRect, DOTestEnemiesWindow, ItemMaster.Culture.Developer.ToString());
            }
            if (ShopManager.Instance && ShopManager.Instance.isWillInShop && !ShopManager.Instance.IsShopClosed)
            {
                rectShopVisitors = GUI.Window(i++, rectShopVisitors, DOShopVisitorsWindow, "VISITORS");
            }
        }

        // This runs outside the debug check, so enemy stat labels keep drawing whenever their
        // toggle is on.
        ShowEnemiesInfo();
    }
    /// <summary>
    /// The scroll position is kept between frames so the visitors list does not jump back to the
    /// top.
    /// </summary>
    Vector2 shopVisitorScrollPos = new Vector2();
    Rect rectShopVisitors = new Rect();
    /// <summary>
    /// This lists one button for every generation entry of every spawner. A click hands that
    /// agent's GameObject straight to SpawnVisitor.
    /// </summary>
    private void DOShopVisitorsWindow(int id)
    {
        VisitorGenerator visitorGenerator = ShopManager.Instance.visitorGenerator;
        shopVisitorScrollPos = GUILayout.BeginScrollView(shopVisitorScrollPos);
        GUILayout.BeginVertical();
        GUILayout.Label("Normal Visitors");
        GUILayout.Space(5);
        for (int i = 0; i < visitorGenerator.visitorSpawners.Count; i++)
        {
            VisitorSpawner visitorSpawner = visitorGenerator.visitorSpawners[i];
            for (int j = 0; j < visitorSpawner.visitorGeneration.Count; j++)
            {
                VisitorGenerationParams visitorParams = visitorSpawner.visitorGeneration[j];
                if (GUILayout.Button(visitorParams.agent.name))
                {
                    visitorGenerator.SpawnVisitor(visitorParams.agent.gameObject, false);
                }
            }
        }
        GUILayout.EndVertical();
        GUILayout.EndScrollView();
    }

    private void DoEffectsWindow(int id)
    {
        if (HeroMerchant.Instance != null)
        {
            GUILayout.Label("NightFade");
            // The slider's return value is discarded, so it only shows the current night-filter
            // fade and cannot change it.
            GUILayout.HorizontalSlider(CameraManager.Instance.nightFilter.GetFade(), 0, 1);
            if (GUILayout.Button("Do Night"))
                TimeManagerV2.Instance.ChangeToAfternoon();
            if (GUILayout.Button("Do Day"))
                TimeManagerV2.Instance.ChangeToMorning();
        }
        
        // The full-screen rect makes the whole window a drag handle. It comes after the buttons so
        // they receive their clicks first. Every window in this class ends the same way.
        if(allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }

    /// <summary>
    /// The town-only buttons come first, then the stat and currency edits, then the dungeon-only
    /// buttons, and finally the scene jumps, which work from anywhere the hero exists.
    /// </summary>
    private void DoShorcutsWindow(int id)
    {
        if(HeroMerchant.Instance != null)
        {
            if (GameManager.Instance.IsTownSceneLoaded())
            {
                if (GUILayout.Button("Shift + C: Teleport to bed"))
                    HeroMerchant.Instance.RepositionInShopOrDungeon();

                if (GUILayout.Button("¡¡¡END GAME!!!"))
                {
                    GameManager.Instance.bossDefeatedCulture = ItemMaster.Culture.Unknown;
                    UnityEngine.Object.FindObjectOfType<TownCinematics>().FakeEndGame();
                }

                if (GUILayout.Button("Test DLC intro"))
                {
                    // The OR keeps any bits already set in culturesDefeated and adds this one
                    // before the intro test runs.
                    GameManager.Instance.currentGameSlot.culturesDefeated |= 32;
                    UnityEngine.Object.FindObjectOfType<WandererDLCController>().TestDLCIntroduction();

                }

            }
            else
            {
                GUILayout.Label("Will is not in Town.");
            }
        

            GUILayout.BeginHorizontal();
            // The Set Day button is disabled whenever the text does not parse. The edited text is
            // parsed straight back into _day.
            GUI.enabled = int.TryParse(GUILayout.TextField(_day.ToString()), out _day);
            if (GUILayout.Button("Set Day"))
            {
                // The calendar is rebuilt from the new day, and the day count is also stored in
                // the current game slot.
                MoonlighterCalendar.Instance.Init(_day);
                GameManager.Instance.currentGameSlot.daysPassed = _day;
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("+100000 coins"))
                HeroMerchant.Instance.addGold(100000);
            if (GUILayout.Button("0 coins"))
                HeroMerchant.Instance.addGold(-(int)(float)HeroMerchant.Instance.heroMerchantStats.gold.Value);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("+100000 slimes"))
                HeroMerchant.Instance.AddSlimeCoins(100000);
            if (GUILayout.Button("0 slimes"))
                HeroMerchant.Instance.AddSlimeCoins(-(int)(float)HeroMerchant.Instance.heroMerchantStats.slimeCoins.Value);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            
            if (GUILayout.Button("+10 health"))
                HeroMerchant.Instance.heroMerchantStats.currentHealth.Value += 10f;
            if (GUILayout.Button("-10 health"))
                HeroMerchant.Instance.heroMerchantStats.currentHealth.Value -= 10f;
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("+10 Absorption"))
                HeroMerchant.Instance.SetAbsorption((float)HeroMerchant.Instance.heroMerchantStats.absorption.Value + 10);
            if (GUILayout.Button("-10 Absorption"))
                HeroMerchant.Instance.heroMerchantStats.absorption.Value -= 10;
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("+1 Shield"))
                HeroMerchant.Instance.heroMerchantStats.shield.Value += 1f;
            if (GUILayout.Button("-1 Shield"))
                HeroMerchant.Instance.heroMerchantStats.shield.Value -= 1f;
            GUILayout.EndHorizontal();

            DungeonManager dungeonManager = DungeonManager.Instance;
            if (dungeonManager != null)
            {
                if (GUILayout.Button("Automap"))
                    HUDManager.Instance.minimap.Reveal();
                if (GUILayout.Button("Shift + Q: Teleport to room center"))
                    HeroMerchant.Instance.heroMerchantController.TeleportTo(dungeonManager.currentDungeonRoom.cameraObjective.transform.position);
                if (GUILayout.Button("Use Emblem for free"))
                {
                    // A portal is opened at the hero's position, and then the current panel is
                    // closed.
                    GameManager.Instance.OpenPortalInDungeon(HeroMerchant.Instance.transform.position);
                    GUIManager.Instance.DisableCurrentPanel();
                }
            }
            else
            {
                GUILayout.Label("Will not in dungeon");
            }
            if (GUILayout.Button("Shift + H: Potion"))
            {
                // This instantiates a copy of the potion prefab and offers it to the inventory. If
                // the add succeeds but leaves the new object at quantity 0, that leftover object
                // is destroyed.
                GameObject obj = PrefabRegister.Instance.GetPrefabByName("HPPotionIV");
                GameObject newObj = Instantiate(obj);
                if (HeroMerchant.Instance.heroMerchantInventory.TryAddItem(newObj))
                {
                    if (newObj.GetComponent<ItemStack>().Quantity == 0)
                    {
                        Destroy(newObj);
                    }
                }

            }
            if (GUILayout.Button("Shift + T: Test dungeon \n Return to town"))
                HeroMerchant.Instance.SwapTestScene();
            if (GUILayout.Button("Teleport to Golem Dungeon"))
                HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Golem);
            if (GUILayout.Button("Teleport to Forest Dungeon"))
                HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Forest);
            if (GUILayout.Button("Teleport to Desert Dungeon"))
                HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Desert);
            if (GUILayout.Button("Teleport to Tesla Dungeon"))
                HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Tech);
            if (GUILayout.Button("Teleport to Unknown Dungeon"))
                HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Unknown);
            if (GUILayout.Button("Teleport to Wanderer DLC Dungeon"))
            {
                // The step sound is set before dungeon generation starts.
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_golem_dungeon");
                FindObjectOfType<WandererDLCController>().StartDungeonGeneration();
            }
            if (GUILayout.Button("Shift + B: Teleport to floor end room"))
                HeroMerchant.Instance.TeleportToFloorEnd();
        }
        else
        {
            GUILayout.Label("Will Instance not found.");
        }
        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }

    private void DoGameSlotWindow(int id)
    {
        _gameSlotNumberText = GUILayout.TextField(_gameSlotNumberText);
        int slot = -1;
        // The slot buttons below are enabled only for non-empty text that parses as an integer. slot
        // keeps -1 unless the text parses.
        GUI.enabled = !string.IsNullOrEmpty(_gameSlotNumberText) && int.TryParse(_gameSlotNumberText, out slot);
        if (GUILayout.Button("Reset Slot"))
        {
            // After the reset, the slot is marked Normal and stamped with the current UTC time.
            GameManager.Instance.ResetSlot(slot);
            GameManager.Instance.gameSaveData.gameSlots[slot].gameType = GameSlot.GameType.Normal;
            GameManager.Instance.gameSaveData.gameSlots[slot].timeLastSave = System.DateTime.UtcNow;
        }
        if (GUILayout.Button("Skip Tutorial"))
        {
            GameManager.Instance.gameSaveData.gameSlots[slot].playedTutorial = 4;
            GameManager.Instance.gameSaveData.gameSlots[slot].townboardSaveInfo.UnlockBlacksmith();
            GameManager.Instance.gameSaveData.gameSlots[slot].townboardSaveInfo.UnlockWitch();
        }

        if (GUILayout.Button("End Game"))
            GameManager.Instance.gameSaveData.gameSlots[slot].culturesDefeated = 63;

        // Do Save needs no slot, so it stays enabled for empty text.
        GUI.enabled = GUI.enabled || string.IsNullOrEmpty(_gameSlotNumberText);
        if (GUILayout.Button("Do Save"))
        {
            // SaveAll is used when GameManager allows saving. Otherwise only the game slot is
            // serialized.
            if (GameManager.Instance.CanSave)
            {
                GameManager.Instance.SaveAll();
            }
            else
            {
                GameManager.Instance.SerializeGameSlot();
            }
        }



        // GUI.enabled is put back to true so the drag handle and later windows are not drawn
        // disabled.
        if (GUI.enabled == false)
        {
            GUI.enabled = true;
        }

        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }

    private void DoWillWindow(int id)
    {
        if (HeroMerchant.Instance != null)
        {
            // The button text comes from the current god-mode state, so one button acts as a
            // toggle.
            if (HeroMerchant.Instance.IsGodModeEnabled())
            {
                if (GUILayout.Button("Unset GodMode"))
                {
                    HeroMerchant.Instance.SetNormalMode();
                }
            }
            else
            {
                if (GUILayout.Button("Set GodMode"))
                {
                    HeroMerchant.Instance.SetGodMode();
                }
            }

            // The label shows the current verbose value, and a click flips it.
            if (GUILayout.Button("Display Physics toggle: " + DebugColliders.instance.verbose))
                DebugColliders.instance.verbose = !DebugColliders.instance.verbose;

            if (GUILayout.Button("Display Enemy stats: " + _showDebugEnemyStats))
                _showDebugEnemyStats = !_showDebugEnemyStats;

            // The button is always drawn. Because of the order of the check, a click only acts
            // when a ShopManager exists.
            if (GUILayout.Button("GiveRandomQuest") && ShopManager.Instance)
            {
                Quest quest = QuestManager.GetQuests().GetRandom(max: null);
            }
        }
        else
        {
            GUILayout.Label("Will Instance not found.");
        }

        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }

    /// <summary>
    /// Each button applies one level from 0 to 5 through UpgradeShopTo.
    /// </summary>
    private void DOShopManagerWindow(int windowID)
    {
        if (ShopManager.Instance)
        {
            if (GUILayout.Button("Level 0"))
            {
                UpgradeShopTo(0);
            }
            if (GUILayout.Button("Level 1"))
            {
                UpgradeShopTo(1);
            }
            if (GUILayout.Button("Level 2"))
            {
                UpgradeShopTo(2);
            }
            if (GUILayout.Button("Level 3"))
            {
                UpgradeShopTo(3);
            }
            if (GUILayout.Button("Level 4"))
            {
                UpgradeShopTo(4);
            }
            if (GUILayout.Button("Level 5"))
            {
                UpgradeShopTo(5);
            }
        }
        else
        {
            GUILayout.Label("No Shop Manager Instance");
        }


        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }

    /// <summary>
    /// This applies a shop level to the live ShopManager and then rewrites the townboard save data
    /// to match. For levels 0 to 5 the blacksmith and witch are always available, rival and hawker
    /// from level 1, and banker from level 2.
    /// </summary>
    public static void UpgradeShopTo(int lvl)
    {
        GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
        TownboardSaveInfo currentTownboardSaveInfo = currentGameSlot.townboardSaveInfo;

        ShopManager.Instance.UpgradeShopTo(lvl);

        currentTownboardSaveInfo.UnlockShop(lvl);
        currentTownboardSaveInfo.UpgradeShop(lvl);
        currentTownboardSaveInfo.blacksmithAvailable      = lvl >= 0;
        currentTownboardSaveInfo.witchAvailable           = lvl >= 0;
        currentTownboardSaveInfo.rivalAvailable           = lvl >= 1;
        currentTownboardSaveInfo.hawkerAvailable          = lvl >= 1;
        currentTownboardSaveInfo.bankerAvailable          = lvl >= 2;

        // Furniture unlocks lag one step behind the shop level. Levels 0 and 1 both give 0, level
        // 2 gives 1, and levels 4 and 5 both give 3.
        int lvlToCheck = Mathf.Clamp(lvl - 1, 0, 3);
        currentTownboardSaveInfo.UnlockBed(lvlToCheck);
        currentTownboardSaveInfo.UnlockBedChest(lvlToCheck);
        currentTownboardSaveInfo.UnlockCashMachine(lvlToCheck);
        currentTownboardSaveInfo.UnlockSalesBox(lvlToCheck);
        // culturesDefeated is rebuilt from 1, and each level above 0 ORs in one more bit. For
        // example, level 3 gives 1|2|4|8 = 15. The item discoveries below are only ever added, so
        // lowering the level removes none of them.
        currentGameSlot.culturesDefeated = 1;
        
        int currentGamePlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
        if (lvl > 0)
        {
            currentGameSlot.culturesDefeated |= 2;
            currentGameSlot.maxDungeonLevelVisited[0] = 2;
            // This sets the first dungeon's max visited level to 2 and discovers every Golem item
            // for the current game-plus level. Each later block does the same for the next dungeon
            // index and culture.
            ItemDatabase.GetItems((x) => x.culture == ItemMaster.Culture.Golem, currentGamePlusLevel).ForEach((y) => { CultureManager.Instance.DiscoverItem(y); });
        }
        if (lvl > 1)
        {
            currentGameSlot.culturesDefeated |= 4;
            currentGameSlot.maxDungeonLevelVisited[1] = 2;
            ItemDatabase.GetItems((x) => x.culture == ItemMaster.Culture.Forest, currentGamePlusLevel).ForEach((y) => { CultureManager.Instance.DiscoverItem(y); });
        }
        if (lvl > 2)
        {
            currentGameSlot.culturesDefeated |= 8;
            currentGameSlot.maxDungeonLevelVisited[2] = 2;
            ItemDatabase.GetItems((x) => x.culture == ItemMaster.Culture.Desert, currentGamePlusLevel).ForEach((y) => { CultureManager.Instance.DiscoverItem(y); });
        }
        if (lvl > 3)
        {
            currentGameSlot.culturesDefeated |= 16;
            currentGameSlot.maxDungeonLevelVisited[3] = 2;
            ItemDatabase.GetItems((x) => x.culture == ItemMaster.Culture.Tech, currentGamePlusLevel).ForEach((y) => { CultureManager.Instance.DiscoverItem(y); });
        }

        // The town doors are refreshed from the new culturesDefeated value.
        FindObjectOfType<TownCinematics>().UpdateDoorsByCultureDefeated();
    }

    private void DoFPSWindow(int windowID)
    {
        // The slider shows the live time scale every frame and calls SetGameSpeed only when it is
        // moved, within 0 to 10. The label then shows the result, so 1.5 reads "1.50".
        timeScaleSliderValue = GUILayout.HorizontalSlider(Time.timeScale, 0f, 10f);
        if (timeScaleSliderValue != Time.timeScale)
        {
            GameManager.Instance.SetGameSpeed(timeScaleSliderValue);
        }
        GUILayout.Label("Time scale: " + Time.timeScale.ToString("0.00"));
        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }

    private float timeScaleSliderValue;
    private float soundVolumeSlider;
    private float playlistVolumeSlider;
    private void DoMusicSoundWindow(int windowID)
    {
        if (GUILayout.Button("Toogle mute music"))
        {
            MasterAudio.ToggleMuteAllPlaylists();
        }
        // Each volume slider reads the current value, lets the user edit it, and writes it back.
        // That write happens on every OnGUI call, even when nothing changed.
        playlistVolumeSlider = MasterAudio.PlaylistMasterVolume;
        playlistVolumeSlider = GUILayout.HorizontalSlider(playlistVolumeSlider, 0, 1);
        MasterAudio.PlaylistMasterVolume = playlistVolumeSlider;

        if (GUILayout.Button("Toogle sounds"))
        {
            // This flips the mixer mute, independently of the playlist mute above.
            MasterAudio.MixerMuted = !MasterAudio.MixerMuted;
        }
        soundVolumeSlider = MasterAudio.MasterVolumeLevel;
        soundVolumeSlider = GUILayout.HorizontalSlider(soundVolumeSlider, 0, 1);
        MasterAudio.MasterVolumeLevel = soundVolumeSlider;

        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }

    /// <summary>
    /// The name is looked up for the current game-plus level. An unknown name produces no master
    /// and gives nothing.
    /// </summary>
    public static void GiveItemToWill(string name, bool fullStack)
    {
        ItemMaster master = ItemDatabase.GetItemByName(name, GameManager.Instance.GetCurrentGamePlusLevel());
        GiveItemToWill(master, fullStack);
    }

    public static void GiveItemToWill(ItemMaster master, bool fullStack)
    {
        // This returns before any stack is created when there is no hero.
        if (!HeroMerchant.Instance)
            return;

        if (master != null)
        {
            ItemStack itemStack = ItemStack.Create(master);
            // With fullStack, the quantity is set to the stack's MaxStack. Otherwise it keeps
            // whatever quantity ItemStack.Create gave it.
            if (fullStack)
                itemStack.Quantity = itemStack.MaxStack;

            // When the inventory refuses the stack, it is dropped at the hero's position instead.
            if (!HeroMerchant.Instance.heroMerchantInventory.TryAddItem(itemStack))
            {
                Vector2 willInitialDropPosition = HeroMerchant.Instance.transform.position;
                itemStack.Drop(willInitialDropPosition);
            }
        }

    }

    /// <summary>
    /// The name is looked up with the single-argument overload, without the game-plus level. A
    /// weapon is enchanted only when it enters the inventory; a dropped weapon stays unenchanted.
    /// </summary>
    public static void GiveWeaponToWill(string name, bool fullStack, int level = 1)
    {
        ItemMaster master = ItemDatabase.GetItemByName(name);

        if (master != null)
        {
            ItemStack itemStack = ItemStack.Create(master);
            if (fullStack)
                itemStack.Quantity = itemStack.MaxStack;

            if (HeroMerchant.Instance)
            {
                if (HeroMerchant.Instance.heroMerchantInventory.TryAddItem(itemStack))
                {
                    EnchantmentRecipe recipe = RecipeManager.Instance.GetEnchantmentRecipe(itemStack.master.name, itemStack.master.plusLevel);
                    Equipment equipment = itemStack.GetComponent<Equipment>();
                    if (recipe != null && equipment != null)
                    {
                        recipe.MarkAsSeen();
                        // This applies the recipe level - 1 times, so level 4 enchants three times
                        // and level 1 not at all. The recipe is marked seen before any enchanting.
                        for (int i = 1; i < level; i++)
                        {
                            equipment.EnchantWith(recipe);
                        }
                    }
                }
                else
                {
                    Vector2 willInitialDropPosition = HeroMerchant.Instance.transform.position;
                    itemStack.Drop(willInitialDropPosition);
                }
            }
        }
    }

    private void DOGiveItemWindow(int windowId)
    {
        // The typed name must match an item name exactly, because it is passed straight to the
        // database lookup.
        giveItemName = GUILayout.TextField(giveItemName);
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Give One"))
        {
            GiveItemToWill(giveItemName, false);
        }
        if (GUILayout.Button("Give Full Stack"))
        {
            GiveItemToWill(giveItemName, true);
        }
        GUILayout.EndHorizontal();

        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }

    private void DoStarterWindow(int windowId)
    {
        if (GUILayout.Button("GolemStarterPack"))
        {
            GiveGolemStarterPack();
        }
        if (GUILayout.Button("ForestStarterPack"))
        {
            GiveForestStarterPack();
        }
        if (GUILayout.Button("DesertStarterPack"))
        {
            GiveDesertStarterPack();
        }
        if (GUILayout.Button("TechStarterPack"))
        {
            GiveTechStarterPack();
        }
        if (GUILayout.Button("PirateStarterPack"))
        {
            GivePirateStarterPack();
        }
        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }

    /// <summary>
    /// This gives three full stacks of armour and ten weapons, each enchanted three times through
    /// level 4. Unlike the other packs, it adds no plain weapons after them.
    /// </summary>
    public static void GivePirateStarterPack()
    {
        GiveItemToWill("Iron Boots IV", true);
        GiveItemToWill("Iron Chestplate IV", true);
        GiveItemToWill("Iron Helmet IV", true);
        GiveWeaponToWill("King Sword", true, 4);
        GiveWeaponToWill("Tesla Sword", true, 4);
        GiveWeaponToWill("Fusion Big Sword", true, 4);
        GiveWeaponToWill("Storm Big Sword", true, 4);
        GiveWeaponToWill("Fighter Spear", true, 4);
        GiveWeaponToWill("Lightning Rod Spear", true, 4);
        GiveWeaponToWill("Star Platinum Gloves", true, 4);
        GiveWeaponToWill("Thunder Gloves", true, 4);
        GiveWeaponToWill("Exeter Bow", true, 4);
        GiveWeaponToWill("Lightning Bow", true, 4);
    }

    /// <summary>
    /// This follows the same pattern as the other packs. It then adds plain copies of the Pirate
    /// pack's weapons, so each pack also hands over the next tier's weapons unenchanted.
    /// </summary>
    public static void GiveTechStarterPack()
    {
        GiveItemToWill("Iron Boots IV", true);
        GiveItemToWill("Iron Chestplate IV", true);
        GiveItemToWill("Iron Helmet IV", true);
        GiveWeaponToWill("Commander Sword", true, 4);
        GiveWeaponToWill("Reborn Sword", true, 4);
        GiveWeaponToWill("Vulcan Big Sword", true, 4);
        GiveWeaponToWill("Blaze Big Sword", true, 4);
        GiveWeaponToWill("Monkey Spear", true, 4);
        GiveWeaponToWill("Hell Spear", true, 4);
        GiveWeaponToWill("Captain Gloves", true, 4);
        GiveWeaponToWill("Flame Gloves", true, 4);
        GiveWeaponToWill("Soldier Bow", true, 4);
        GiveWeaponToWill("Flamethrower Bow", true, 4);
        GiveItemToWill("King Sword", true);
        GiveItemToWill("Tesla Sword", true);
        GiveItemToWill("Fusion Big Sword", true);
        GiveItemToWill("Storm Big Sword", true);
        GiveItemToWill("Fighter Spear", true);
        GiveItemToWill("Lightning Rod Spear", true);
        GiveItemToWill("Star Platinum Gloves", true);
        GiveItemToWill("Thunder Gloves", true);
        GiveItemToWill("Exeter Bow", true);
        GiveItemToWill("Lightning Bow", true);

    }
    /// <summary>
    /// This gives tier III armour and enchanted Desert-pack weapons, followed by plain copies of
    /// the Tech pack's weapons.
    /// </summary>
    public static void GiveDesertStarterPack()
    {
        GiveItemToWill("Iron Boots III", true);
        GiveItemToWill("Iron Chestplate III", true);
        GiveItemToWill("Iron Helmet III", true);
        GiveWeaponToWill("Knight Sword", true, 4);
        GiveWeaponToWill("Venom Sword", true, 4);
        GiveWeaponToWill("Wild Big Sword", true, 4);
        GiveWeaponToWill("Toxic Big Sword", true, 4);
        GiveWeaponToWill("Woods Spear", true, 4);
        GiveWeaponToWill("Venom Sting Spear", true, 4);
        GiveWeaponToWill("Forest Spirit Gloves", true, 4);
        GiveWeaponToWill("Venom Twins Gloves", true, 4);
        GiveWeaponToWill("Natural Bow", true, 4);
        GiveWeaponToWill("Poison Bow", true, 4);
        GiveItemToWill("Commander Sword", true);
        GiveItemToWill("Reborn Sword", true);
        GiveItemToWill("Vulcan Big Sword", true);
        GiveItemToWill("Blaze Big Sword", true);
        GiveItemToWill("Monkey Spear", true);
        GiveItemToWill("Hell Spear", true);
        GiveItemToWill("Captain Gloves", true);
        GiveItemToWill("Flame Gloves", true);
        GiveItemToWill("Soldier Bow", true);
        GiveItemToWill("Flamethrower Bow", true);

    }
    /// <summary>
    /// This gives tier II armour and enchanted weapons, followed by plain copies of the Desert
    /// pack's weapons.
    /// </summary>
    public static void GiveForestStarterPack()
    {
        GiveItemToWill("Iron Boots II", true);
        GiveItemToWill("Iron Chestplate II", true);
        GiveItemToWill("Iron Helmet II", true);
        GiveWeaponToWill("Soldier Sword", true, 4);
        GiveWeaponToWill("Buster Big Sword", true, 4);
        GiveWeaponToWill("Rock Big Sword", true, 4);
        GiveWeaponToWill("Warrior Spear", true, 4);
        GiveWeaponToWill("Golem Drill Spear", true, 4);
        GiveWeaponToWill("Fighter Gloves", true, 4);
        GiveWeaponToWill("Rough Gloves", true, 4);
        GiveWeaponToWill("Hunter Bow", true, 4);
        GiveWeaponToWill("Catapult Bow", true, 4);
        GiveItemToWill("Knight Sword", true);
        GiveItemToWill("Venom Sword", true);
        GiveItemToWill("Wild Big Sword", true);
        GiveItemToWill("Toxic Big Sword", true);
        GiveItemToWill("Woods Spear", true);
        GiveItemToWill("Venom Sting Spear", true);
        GiveItemToWill("Forest Spirit Gloves", true);
        GiveItemToWill("Venom Twins Gloves", true);
        GiveItemToWill("Natural Bow", true);
        GiveItemToWill("Poison Bow", true);
       
    }
    /// <summary>
    /// This gives base armour and enchanted training weapons, followed by plain copies of the
    /// Forest pack's weapons.
    /// </summary>
    public static void GiveGolemStarterPack()
    {
        GiveItemToWill("Iron Boots", true);
        GiveItemToWill("Iron Chestplate", true);
        GiveItemToWill("Iron Helmet", true);
        GiveWeaponToWill("Training Sword", true, 4);
        GiveWeaponToWill("Training Big Sword", true, 4);
        GiveWeaponToWill("Training Spear", true, 4);
        GiveWeaponToWill("Golem Drill Spear", true, 4);
        GiveWeaponToWill("Training Gloves", true, 4);
        GiveWeaponToWill("Training Bow", true, 4);
        GiveItemToWill("Soldier Sword", true);
        GiveItemToWill("Buster Big Sword", true);
        GiveItemToWill("Rock Big Sword", true);
        GiveItemToWill("Warrior Spear", true);
        GiveItemToWill("Golem Drill Spear", true);
        GiveItemToWill("Fighter Gloves", true);
        GiveItemToWill("Rough Gloves", true);
        GiveItemToWill("Hunter Bow", true);
        GiveItemToWill("Catapult Bow", true);
    }

    /// <summary>
    /// Each culture window sets this just before drawing its buttons. A click is handled inside
    /// that same callback, so SpawnEnemy(string) reads the culture of the window that was clicked.
    /// </summary>
    static ItemMaster.Culture enemyCulture;
    private Rect golemEnemiesRect, forestEnemiesRect, desertEnemiesRect, techEnemiesRect;
    private Rect testEnemiesRect;

    /// <summary>
    /// This returns before drawing, and also before the drag call, until LoadEnemies has filled the
    /// array. Entries that are null or destroyed are skipped by Unity's object bool check. The
    /// other three culture windows follow the same pattern.
    /// </summary>
    private void DOGolemEnemiesWindow(int windowId)
    {
        if (golemEnemies == null)
            return;
        enemyCulture = ItemMaster.Culture.Golem;
        GUILayout.BeginVertical();
        foreach (GameObject enemy in golemEnemies)
        {
            if (enemy)
            {
                if (GUILayout.Button(enemy.name))
                {
                    SpawnEnemy(enemy.name);
                }
            }
        }
        GUILayout.EndVertical();
        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }

    private void DOForestEnemiesWindow(int windowId)
    {
        if (forestEnemies == null)
            return;
        enemyCulture = ItemMaster.Culture.Forest;
        GUILayout.BeginVertical();

        foreach (GameObject enemy in forestEnemies)
        {
            if (enemy)
            {
                if (GUILayout.Button(enemy.name))
                {
                    SpawnEnemy(enemy.name);
                }
            }
        }
        GUILayout.EndVertical();

        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }

    private void DODesertEnemiesWindow(int windowId)
    {
        if (desertEnemies == null)
            return;
        enemyCulture = ItemMaster.Culture.Desert;
        GUILayout.BeginVertical();

        foreach (GameObject enemy in desertEnemies)
        {
            if (enemy)
            {
                if (GUILayout.Button(enemy.name))
                {
                    SpawnEnemy(enemy.name);
                }
            }
        }
        GUILayout.EndVertical();

        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }
    private void DOTechEnemiesWindow(int windowId)
    {
        if (techEnemies == null)
            return;
        enemyCulture = ItemMaster.Culture.Tech;
        GUILayout.BeginVertical();

        foreach (GameObject enemy in techEnemies)
        {
            if (enemy)
            {
                if (GUILayout.Button(enemy.name))
                {
                    SpawnEnemy(enemy.name);
                }
            }
        }
        GUILayout.EndVertical();

        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }
    /// <summary>
    /// These buttons pass the prefab itself to the spawner instead of looking it up by culture and
    /// name.
    /// </summary>
    private void DOTestEnemiesWindow(int windowId)
    {
        if (testEnemies == null)
            return;
        enemyCulture = ItemMaster.Culture.Developer;
        GUILayout.BeginVertical();

        foreach (GameObject enemy in testEnemies)
        {
            if (enemy)
            {
                if (GUILayout.Button(enemy.name))
                {
                    SpawnEnemyAndRemoveClone(enemy.name, enemy);
                }
            }
        }
        GUILayout.EndVertical();

        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }

    /// <summary>
    /// The prefab is looked up by the static enemyCulture set by the window being drawn, together
    /// with the enemy's name.
    /// </summary>
    public static void SpawnEnemy(string enemyName)
    {
        GameObject prefab = EnemiesPrefabRegister.GetEnemyByName(enemyCulture, enemyName);
        SpawnEnemy(enemyName, prefab);
    }

    /// <summary>
    /// This needs DungeonManager.Instance and a current room. The enemy is placed at the room's
    /// position, linked to the room and added to its enemy list before Init. It is then set to
    /// target the player and parented under the room.
    /// </summary>
    public static void SpawnEnemy(string enemyName, GameObject prefab)
    {
        GameObject newEnemyGameObject = Instantiate(prefab, DungeonManager.Instance.currentDungeonRoom.transform.position, Quaternion.identity);
        Enemy newEnemy = newEnemyGameObject.GetComponent<Enemy>();
        newEnemy.enemyRoom = DungeonManager.Instance.currentDungeonRoom;
        DungeonManager.Instance.currentDungeonRoom.roomEnemies.Add(newEnemy);
        newEnemy.Init(enemyName);
        newEnemy.enemyBehaviour.StartTargetingPlayer();
        newEnemy.transform.parent = newEnemy.enemyRoom.transform;
    }

    public static void SpawnEnemyAndRemoveClone(string enemyName, GameObject prefab)
    {
        GameObject newEnemyGameObject = Instantiate(prefab, DungeonManager.Instance.currentDungeonRoom.transform.position, Quaternion.identity);
        // Instantiate appends "(Clone)" to the name, and the split keeps only the text before the
        // first '('. For example, "Bat(Clone)" becomes "Bat", and any '(' in the prefab's own name
        // is cut there too.
        newEnemyGameObject.name = newEnemyGameObject.name.Split('(')[0];
        Enemy newEnemy = newEnemyGameObject.GetComponent<Enemy>();
        newEnemy.enemyRoom = DungeonManager.Instance.currentDungeonRoom;
        DungeonManager.Instance.currentDungeonRoom.roomEnemies.Add(newEnemy);
        newEnemy.Init(enemyName);
        newEnemy.enemyBehaviour.StartTargetingPlayer();
        newEnemy.transform.parent = newEnemy.enemyRoom.transform;
    }

    /// <summary>
    /// This finds every Enemy under the DungeonManager on each GUI call and places four stat labels
    /// near each one.
    /// </summary>
    private void ShowEnemiesInfo()
    {
        if(_showDebugEnemyStats && DungeonManager.Instance != null)
        {
            var enemies = DungeonManager.Instance.GetComponentsInChildren<Enemy>();
            foreach(Enemy enemy in enemies)
            {
                // The world point is offset 16 units right and 16 down before converting to screen
                // space. The y value is then flipped, because screen points count up from the
                // bottom while GUI rects count down from the top.
                Vector2 pos = Camera.main.WorldToScreenPoint (enemy.transform.position + Vector3.right * 16f + Vector3.up * -16f);
                pos.y = Screen.height - pos.y;

                float offset = 10f;
                Rect rectLabel = new Rect(pos.x, pos.y, 100f, 200f);
                GUI.Label(rectLabel, "Health:" + enemy.enemyStats.CurrentHealth);
                // Each following label is moved 10 pixels lower so the four lines stack.
                rectLabel.position += Vector2.up * offset;
                GUI.Label(rectLabel, "Damage:" + enemy.enemyStats.strength);
                rectLabel.position += Vector2.up * offset;
                GUI.Label(rectLabel, "Defense:" + enemy.enemyStats.defense);
                rectLabel.position += Vector2.up * offset;
                GUI.Label(rectLabel, "Weight:" + enemy.enemyStats.weight);
            }
        }
    }

    private string debugString;
    /// <summary>
    /// This holds the last monitor resolution read by SetScaleFactor.
    /// </summary>
    private Resolution res;


    /// <summary>
    /// Each GUI call issues a new player-count request and binds it to the call result. The label
    /// shows whatever the callback stored last, which is 0 until the first success.
    /// </summary>
    private void DoSteamWindow(int id)
    {
        if (SteamManager.Instance.Initialized)
        {
            GUILayout.Label("Steam Player Name: " + SteamFriends.GetPersonaName());
            if(m_NumberOfCurrentPlayers == null)
            {
                m_NumberOfCurrentPlayers = CallResult<NumberOfCurrentPlayers_t>.Create(OnNumberOfCurrentPlayers);
            }
            SteamAPICall_t ret = SteamUserStats.GetNumberOfCurrentPlayers();
            m_NumberOfCurrentPlayers.Set(ret);

            GUILayout.Label("Number of players playing Moonlighter: " + numberOfCurrentSteamPlayers);
            if(GUILayout.Button("Report of Achievements\n and Stats", GUILayout.Height(50)) && steamAchievementController != null)
                steamAchievementController.DisplaySteamAchievementsAndStatsState();
            
            // The click result is ignored. The button only puts space between the report button
            // and the reset buttons.
            GUILayout.Button("SECURITY\n DISTANCE\n BUTTON");
            
            // The reset goes through the Platform achievements layer, not through the Steam
            // controller found in Start.
            if(GUILayout.Button("Reset Achievements \n and Stats"))
                Platform.Achievements.ResetAchievementsAndStats();
            if (GUILayout.Button("Give all achievements \n except 100%"))
                steamAchievementController.UnlockAllAchievementsBut100();

        }
        else
        {
            GUILayout.Label("Steam is not initialized");
        }
        if (allowDrag)
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }

    CustomSteamAchievementController steamAchievementController;
    /// <summary>
    /// OnEnable runs before Start. If Steam is not initialized yet, DoSteamWindow creates the call
    /// result lazily instead.
    /// </summary>
    private void OnEnable()
    {
        if (SteamManager.Instance.Initialized)
        {
            m_NumberOfCurrentPlayers = CallResult<NumberOfCurrentPlayers_t>.Create(OnNumberOfCurrentPlayers);
        }
    }
    private CallResult<NumberOfCurrentPlayers_t> m_NumberOfCurrentPlayers;
    private int numberOfCurrentSteamPlayers;
    private void OnNumberOfCurrentPlayers(NumberOfCurrentPlayers_t pCallback, bool bIOFailure)
    {
        // The count is taken only when Steam reports success (m_bSuccess == 1) and there was no IO
        // failure. In every other case the count goes back to 0 and an error is logged.
        if(pCallback.m_bSuccess == 1 && !bIOFailure)
        {
            numberOfCurrentSteamPlayers = pCallback.m_cPlayers;
        }
        else
        {
            Debug.Log("There was an error retreiveing the NumberOfCurrentPlayers.");
            numberOfCurrentSteamPlayers = 0;
        }
    }
}
