using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// What the scenes and prefabs hold beyond what AddComponent makes, built from the game's own
    /// components: the blank engine objects a scene object refers to, and the pieces that several
    /// parts' tests build alike (slot, GUI with its HUD, scene managers, item stack, the hero).
    /// </summary>
    public static class TestScene
    {
        /// <summary>
        /// A new child holding the components, at the end of name: a path ("a/b") of new children.
        /// </summary>
        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            int slash = name.IndexOf('/');
            if (slash >= 0)
            {
                return Child(Child(parent, name.Substring(0, slash)), name.Substring(slash + 1), components);
            }
            var go = new GameObject(name, components);
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }
            return go;
        }

        public static T Child<T>(GameObject parent, string name, params Type[] more) where T : Component
        {
            return Child(parent, name, more).AddComponent<T>();
        }

        public static Sprite Sprite()
        {
            return UnityEngine.Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f), 16f);
        }

        /// <summary>
        /// Gives every unset serialized reference of a scene object to an engine or plug-in object
        /// (game objects, transforms, images, texts, canvases, sprites...) a blank one of its own,
        /// on a child, a sprite animation a frame, and its empty image and sprite lists two images
        /// and a sprite, as its scene or prefab would hold them; the same for its [Serializable]
        /// parts of the game's own.
        /// </summary>
        public static T Wire<T>(T component) where T : Component
        {
            return Wire(component, component.gameObject);
        }

        /// <summary>
        /// Wire for a [Serializable] part of the game's own, its blank objects on children of go.
        /// </summary>
        public static T Wire<T>(T part, GameObject go)
        {
            for (Type type = part.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(part);
                    Type ft = field.FieldType;
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }
                    if (value != null && ft.IsSerializable && !ft.IsPrimitive && !ft.IsEnum && !(value is IEnumerable) && ft.Assembly == typeof(GameManager).Assembly && !typeof(UnityEngine.Object).IsAssignableFrom(ft))
                    {
                        field.SetValue(part, Wire(value, go));
                        continue;
                    }
                    if (value != null && !(value is IList list && list.Count == 0))
                    {
                        continue;
                    }
                    if (ft == typeof(List<Sprite>))
                    {
                        field.SetValue(part, new List<Sprite> { Sprite() });
                    }
                    else if (ft == typeof(List<Image>))
                    {
                        field.SetValue(part, new List<Image>
                        {
                            Child(go, field.Name + "0", typeof(Image)).GetComponent<Image>(),
                            Child(go, field.Name + "1", typeof(Image)).GetComponent<Image>()
                        });
                    }
                    else if (ft == typeof(SpriteAnimationData))
                    {
                        var animation = ScriptableObject.CreateInstance<SpriteAnimationData>();
                        animation.sprites.Add(Sprite());
                        field.SetValue(part, animation);
                    }
                    else if (value != null || ft.Assembly != typeof(GameObject).Assembly)
                    {
                        continue;
                    }
                    else if (ft == typeof(Sprite))
                    {
                        field.SetValue(part, Sprite());
                    }
                    else if (ft == typeof(GameObject))
                    {
                        field.SetValue(part, Child(go, field.Name, typeof(RectTransform)));
                    }
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
                    {
                        var child = Child(go, field.Name, typeof(RectTransform));
                        field.SetValue(part, typeof(Transform).IsAssignableFrom(ft) ? child.transform : child.AddComponent(ft));
                        if (ft == typeof(Canvas))
                        {
                            child.AddComponent<CanvasGroup>();
                        }
                    }
                }
            }
            return part;
        }

        /// <summary>
        /// Adds T on a new inactive child and wires it; the caller activates it once the rest is set.
        /// </summary>
        public static T Wired<T>(GameObject parent, string name) where T : Component
        {
            var go = Child(parent, name, typeof(RectTransform));
            go.SetActive(false);
            return Wire(go.AddComponent<T>());
        }

        /// <summary>
        /// A townsperson's speech bubble as its prefab holds it, on a new child; the component is
        /// added last, so an active bubble wakes with its parts in place.
        /// </summary>
        public static CitizenDialog CitizenDialogBubble(GameObject parent)
        {
            var go = Child(parent, "CitizenDialog", typeof(RectTransform), typeof(CanvasGroup));
            Child(go, "Tail", typeof(Image));
            var background = Child(go, "Background", typeof(Image));
            Child(background, "Portrait", typeof(Image));
            Child(background, "Text", typeof(Text), typeof(CanvasGroup));
            Child(background, "Next", typeof(Image));
            return go.AddComponent<CitizenDialog>();
        }

        /// <summary>
        /// The item stack prefab that ItemStack.Create instantiates.
        /// </summary>
        public static GameObject ItemStackPrefab()
        {
            var go = new GameObject("ItemStack");
            Child(go, "Logic");
            Wire(go.AddComponent<ItemStack>()).pickOnWalk = Child(go, "Pick").AddComponent<PickOnWalk>();
            return go;
        }

        /// <summary>
        /// A new slot as the slot menu starts a new game, made the current one.
        /// </summary>
        public static GameSlot NewSlot(GameManager gm, int index = 0)
        {
            gm.ResetSlot(index);
            gm.currentGameSlot = gm.gameSaveData.gameSlots[index];
            gm.currentGameSlot.gameType = GameSlot.GameType.Normal;
            gm.currentGameSlot.timeLastSave = DateTime.UtcNow;
            return gm.currentGameSlot;
        }

        /// <summary>
        /// The town's scene managers (time, camera, damage indicators) and its prefab register,
        /// holding the item stack.
        /// </summary>
        public static PrefabRegister SceneManagers()
        {
            var scene = new GameObject("SceneManagers");
            var prefabs = scene.AddComponent<PrefabRegister>();
            prefabs.prefabs.Add(ItemStackPrefab());
            Wire(scene.AddComponent<TimeManagerV2>());
            Wire(scene.AddComponent<CameraManager>());
            Wire(scene.AddComponent<QuantitytIndicatorManager>());
            return prefabs;
        }

        /// <summary>
        /// Puts at their paths the prefabs that ShopManager.Init loads for a new slot's level-0 shop,
        /// as the engine's asset database holds them (under an inactive holder: only their copies
        /// wake): "Shop/Shop_Lvl0" (ShopReferences: a showcase of one position with its price
        /// labels, two shop chests of 28, the sales box of 8, a decorative slot, the entrance door,
        /// the cash table and the exit, entrance, camera, bed and cash machine points),
        /// "Shop/Bed_Lvl0" (with Will's and the bed chest's start points), "Shop/Bed_Chest_Lvl0",
        /// "Shop/CashMachine_Lvl0", and the action prompt "Actionable/InstantAction" that the
        /// village door shows.
        /// </summary>
        public static void ShopPrefabs()
        {
            var holder = new GameObject("ShopPrefabs");
            holder.SetActive(false);
            var refs = Child<ShopReferences>(holder, "Shop_Lvl0");
            var shop = refs.gameObject;
            var showcase = Child<Showcase>(shop, "Showcase");
            var position = Wire(new ShowcaseSlot(), showcase.gameObject);
            for (int i = 0; i < 5; i++)
            {
                Child(position.priceLabelsRectParent.gameObject, "Label" + i, typeof(RectTransform)).SetActive(false);
            }
            showcase.itemPositions = new List<ShowcaseSlot> { position };
            refs.shopShowcases.Add(showcase);
            refs.shopChests = new List<Chest> { ShopChest(shop, "Chest1", 28), ShopChest(shop, "Chest2", 28) };
            refs.salesBox = ShopChest(shop, "SalesBox", 8);
            var decoration = Wire(Child<DecorativeSlot>(shop, "DecorativeSlot"));
            decoration.trigger = Child<ActionTrigger>(decoration.gameObject, "Trigger", typeof(BoxCollider2D));
            decoration.depthOrderer = Wire(Child<SpriteDepthOrderRender>(decoration.gameObject, "Base"));
            decoration.spriteDepthOrder = Wire(Child<SpriteDepthOrderRender>(decoration.gameObject, "Selector"));
            refs.shopDecorativeSlots.Add(decoration);
            refs.shopEntranceDoor = Wire(Child<ShopEntranceDoor>(shop, "EntranceDoor"));
            refs.cashTableOrderer = Wire(Child<SpriteDepthOrderRender>(shop, "CashTable"));
            refs.shopExit = Child(shop, "Exit").transform;
            refs.shopEntrancePoint = Child(shop, "EntrancePoint").transform;
            refs.shopCameraPoint = Child(shop, "ShopCameraPoint").transform;
            refs.storageCameraPoint = Child(shop, "StorageCameraPoint").transform;
            refs.bedSpawnPoint = Child(shop, "BedSpawnPoint").transform;
            refs.cashMachineSpawnPoint = Child(shop, "CashMachineSpawnPoint").transform;
            Resources.PutPrefabForTest("Shop/Shop_Lvl0", shop);

            var bed = Child<Bed>(holder, "Bed_Lvl0");
            bed.gameObject.AddComponent<Animator>();
            bed.gameObject.AddComponent<SMAnimatorHandler>();
            Child(bed.gameObject, "WillStartPoint");
            Child(bed.gameObject, "BedChestStartPoint");
            Resources.PutPrefabForTest("Shop/Bed_Lvl0", bed.gameObject);
            Resources.PutPrefabForTest("Shop/Bed_Chest_Lvl0", ShopChest(holder, "Bed_Chest_Lvl0", 12).gameObject);
            var cash = Child<Animator>(holder, "CashMachine_Lvl0");
            Wire(Child<SpriteDepthOrderRender>(cash.gameObject, "Art"));
            Resources.PutPrefabForTest("Shop/CashMachine_Lvl0", cash.gameObject);

            // The prompt: its typer (text and background) and, third, the button's image.
            var prompt = Child(holder, "InstantAction", typeof(RectTransform));
            var typer = Child(prompt, "Typer", typeof(RectTransform), typeof(CanvasGroup));
            Child(typer, "Text", typeof(Text), typeof(CanvasGroup));
            Child(typer, "Background", typeof(RectTransform));
            typer.AddComponent<AutomaticTyper>();
            Child(prompt, "Frame", typeof(RectTransform));
            Child(prompt, "Button", typeof(Image));
            Resources.PutPrefabForTest("Actionable/InstantAction", prompt);
        }

        static Chest ShopChest(GameObject parent, string name, int capacity)
        {
            var chest = Wire(Child<Chest>(parent, name));
            chest.capacity = capacity;
            return chest;
        }

        /// <summary>
        /// What the town scene holds for ShopManager.Init, once ShopPrefabs are put: the ShopManager
        /// with the town's environment (its "VillageOutdoors"), the village entrance door's action
        /// trigger, the visitor generator, and under it the navigation map and the rescued items'
        /// holder. For WhenTownLoads, after the scene managers (its Awake reads the time manager).
        /// </summary>
        public static ShopManager TownShop()
        {
            ShopPrefabs();
            var go = new GameObject("ShopManager");
            Child(go, "RescuedItems");
            Child<PolyNav2D>(go, "PolyNav");
            Child(go, "Environment/VillageOutdoors");
            var shop = go.AddComponent<ShopManager>();
            shop.environment = go.transform.Find("Environment").gameObject;
            shop.villageEntranceDoor = Child<ActionTrigger>(go, "VillageEntranceDoor", typeof(BoxCollider2D));
            shop.visitorGenerator = Child<VisitorGenerator>(go, "Visitors");
            return shop;
        }

        /// <summary>
        /// Builds, once, what the town scene holds as it loads (the stand-in's scenes hold nothing),
        /// in the town, so that it goes with it.
        /// </summary>
        public static void WhenTownLoads(Func<Component> build)
        {
            Action<Scene, LoadSceneMode> handler = null;
            handler = (scene, mode) =>
            {
                if (scene.name == GameManager.TOWN_SCENE)
                {
                    SceneManager.sceneLoaded -= handler;
                    SceneManager.MoveGameObjectToScene(build().gameObject, scene);
                }
            };
            SceneManager.sceneLoaded += handler;
        }

        /// <summary>
        /// The boot's GUIManager (or a new one) given what the scene holds under it: its screen
        /// canvas (sized to the screen, as the engine sizes a root canvas), its art, the dungeon
        /// welcome scroll, the HUD (its counters at zero, its bag info's parts, its minimap's
        /// corrupted room effect); and the item and world GUI canvases.
        /// </summary>
        public static HUDManager Hud()
        {
            var gui = Wire(GUIManager.Instance != null ? GUIManager.Instance : new GameObject("GUI").AddComponent<GUIManager>());
            gui.gameObject.AddComponent<Canvas>();
            gui.GetRectTransform().sizeDelta = new Vector2(Screen.width, Screen.height);
            var scroll = Wired<DungeonWelcomeScroll>(gui.gameObject, "DungeonWelcomeScroll");
            typeof(GUIManager).GetField("dungeonWelcomeScroll", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(gui, scroll);
            var hud = gui.HUDSPanel = Wired<HUDManager>(gui.gameObject, "HUD");
            hud.pendantShortcutHUD = Wire(hud.gameObject.AddComponent<PendantShortcutHUD>());
            hud.wandererFeedback = Wired<WandererFeedback>(hud.gameObject, "WandererFeedback");
            hud.minimap = Wired<MinimapPanel>(hud.gameObject, "Minimap");
            hud.minimap.corruptedRoomEffect.AddComponent<ParticleSystem>();
            hud.goldHUDText.text = hud.slimeCoinsHUDText.text = "0";
            // The bag info's bag (its icon rumbles as a pick lands) and its full-bag sign.
            Child(hud.transformBagInfo.gameObject, "Bag/Icon", typeof(RectTransform));
            Child(hud.transformBagInfo.gameObject, "FullBag", typeof(RectTransform));
            foreach (var part in new Component[] { scroll, hud.wandererFeedback, hud.minimap, hud })
            {
                part.gameObject.SetActive(true);
            }
            new GameObject("ItemCanvas").tag = "ItemCanvas";
            new GameObject("Canvas - GUI", typeof(Canvas));
            return hud;
        }

        /// <summary>
        /// The HUD with Will's health bar and the loading panel, under the boot's GUI.
        /// </summary>
        public static HUDManager HudAndLoadingPanel()
        {
            HUDManager hud = Hud();
            HealthBar(hud);
            GUIManager gui = GUIManager.Instance;
            gui.dungeonLoadingPanel = Wired<DungeonLoadingPanel>(gui.gameObject, "DungeonLoadingPanel");
            gui.dungeonLoadingPanel.gameObject.SetActive(true);
            return hud;
        }

        /// <summary>
        /// A weapon's art prefab as the prefab register holds it: its animator, its sprite on a child.
        /// </summary>
        public static GameObject WeaponArt(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<Animator>();
            Wire(Child<SpriteDepthOrderRender>(go, "Sprite", typeof(SpriteRenderer)));
            return go;
        }

        /// <summary>
        /// Will's health bar under the HUD, its slider with its handle, as the GUI scene holds it.
        /// </summary>
        public static WillHealthBar HealthBar(HUDManager hud)
        {
            var bar = hud.willHealthBar = Wired<WillHealthBar>(hud.gameObject, "WillHealthBar");
            bar.healthslider.handleRect = Child(bar.healthslider.gameObject, "Handle", typeof(RectTransform)).GetComponent<RectTransform>();
            bar.gameObject.SetActive(true);
            return bar;
        }

        /// <summary>
        /// Will's town side: stats and bag (read from the slot if init, as HeroMerchant.Init starts)
        /// and his wishlist; the controller and art are combat's.
        /// </summary>
        public static HeroMerchant TownHero(bool init = true)
        {
            var go = new GameObject("HeroMerchant");
            go.tag = "Player";
            go.SetActive(false);
            var hero = go.AddComponent<HeroMerchant>();
            hero.heroMerchantStats = go.AddComponent<HeroMerchantStats>();
            hero.heroMerchantInventory = Wire(go.AddComponent<HeroMerchantInventory>());
            hero.wishlistManager = new WishlistManager();
            go.SetActive(true);
            if (init)
            {
                hero.heroMerchantStats.Init();
                hero.heroMerchantInventory.Init();
            }
            return hero;
        }

        /// <summary>
        /// Will as his prefab holds him for the dungeon: stats, inventory and controller with their
        /// child objects and art, then (if init) HeroMerchant.Init as the slot load does it.
        /// </summary>
        public static HeroMerchant DungeonHero(bool init = true)
        {
            var go = new GameObject("HeroMerchant");
            go.tag = "Player";
            foreach (string child in new[] { "HeroMerchantArt", "Weapon", "Head", "Body", "Boots" })
            {
                Child(go, child);
            }
            Wire(Child(go, "AbilityGhostEffect").AddComponent<GhostEffect>());
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<Animator>();
            Wire(go.AddComponent<SMAnimatorHandler>());
            Wire(go.AddComponent<HeroMerchantStats>());
            Wire(go.AddComponent<HeroMerchantInventory>());
            var controller = Wire(go.AddComponent<HeroMerchantController>());
            foreach (GameObject area in new[] { controller.leftActionArea, controller.rightActionArea, controller.frontActionArea, controller.backActionArea })
            {
                Wire(area.AddComponent<ActionArea>());
            }
            var hero = Wire(go.AddComponent<HeroMerchant>());
            go.transform.Find("HeroMerchantArt").gameObject.AddComponent<SpriteRenderer>();
            hero.depthOrderer = Wire(go.transform.Find("HeroMerchantArt").gameObject.AddComponent<SpriteDepthOrderRender>());
            hero.willShieldLossAnimation = ScriptableObject.CreateInstance<SpriteAnimationData>();
            hero.willShieldLossWaveAnimation = ScriptableObject.CreateInstance<SpriteAnimationData>();
            if (init)
            {
                hero.Init();
            }
            return hero;
        }
    }
}
