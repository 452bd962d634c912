/*
 * Drives an in-game debug console panel. Awake builds paged item lists and fills each dropdown and
 * grid button with listeners. Enable and Disable move input handling and UI selection between the
 * game and the panel. The public handlers apply cheats through HUDDebug, HeroMerchant, GameManager
 * and FamiliarsManager. Enemy pages load asset bundles in a coroutine and cache them per culture
 * in _bundlePerCulture, and only then fill the spawner grid, so spawning uses the bundle of the
 * page last shown. Stat rows reuse pooled Text objects that Enable takes and Disable returns, so
 * the two calls are meant to alternate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using EvsaLin.Platforms;
using EvsaLin.Resources;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MoonlighterConsoleDebugPanel : MonoBehaviour
{
	/// <summary>
	/// Filled in Awake with one string per save slot, "0" up to count minus one, so a dropdown
	/// index equals the slot index.
	/// </summary>
	List<string> saveGameOptions = new List<string>();
	/// <summary>
	/// Entry 0 here and in the next two lists is a placeholder. Each handler resets its dropdown to
	/// 0 and ignores index 0, so choosing an option acts once and the dropdown goes back to the
	/// prompt.
	/// </summary>
	readonly List<string> shopOptions = new List<string>(new string[]
	{
		"SelectToConfirm",
		"ShopLvl1",
		"ShopLvl2",
		"ShopLvl3",
		"ShopLvl4",
		"ShopLv5"
	});
	readonly List<string> starterPacks = new List<string>(new string[]
	{
		"SelectToConfirm",
		"StarterGolem",
		"StarterForest",
		"StarterDesert",
		"StarterTesla",
		"StarterPirate"
	});
	readonly List<string> teleportTo = new List<string>(
		new[]
		{
			"SelectToConfirm",
			"Golem",
			"Forest",
			"Desert",
			"Tesla",
			"Common",
		}
	);

	/// <summary>
	/// Each name must parse as an ItemMaster.Culture member, because GetCultureByPage passes it to
	/// Enum.Parse. Its position is the page index into enemyPaths and enemyAnimations.
	/// </summary>
	readonly List<string> enemySpawnerTabNames = new List<string>(new[]
	{
		"Golem", "Forest", "Desert", "Tech", "Unknown", "Wanderer"
	});

	/// <summary>
	/// One row per spawner page, in tab order. The last path segment is both the button label and
	/// the key used to find the enemy's animation.
	/// </summary>
	private string[][] enemyPaths = new[]
	{
		new[]
		{
			"Enemies/Golem/BabySlime",
			"Enemies/Golem/BrokenGolemTurret",
			"Enemies/Golem/FlyingKamikazeGolem",
			"Enemies/Golem/FlyingRepairGolem",
			"Enemies/Golem/GolemButler",
			"Enemies/Golem/GolemHead",
			"Enemies/Golem/GolemSoldier",
			"Enemies/Golem/GolemTurret",
			"Enemies/Golem/HermitSlime",
			"Enemies/Golem/KamikazeGolem",
			"Enemies/Golem/Slime",
			"Enemies/Golem/Tangle"
		},
		new[]
		{
			"Enemies/Forest/BladeTreeSprout",
			"Enemies/Forest/ForestBabySlime",
			"Enemies/Forest/ForestLandscaper",
			"Enemies/Forest/ForestSeeder",
			"Enemies/Forest/ForestSlime",
			"Enemies/Forest/ForestTangle",
			"Enemies/Forest/FruitTurret",
			"Enemies/Forest/SpiningMushroom",
			"Enemies/Forest/SporeBush",
			"Enemies/Forest/VenomousTangle",
			"Enemies/Forest/WindTreeSprout"
		},
		new[]
		{
			"Enemies/Desert/BardPuppet",
			"Enemies/Desert/ClothTangle",
			"Enemies/Desert/DesertBabySlime",
			"Enemies/Desert/DesertSlime",
			"Enemies/Desert/FirePuppet",
			"Enemies/Desert/KatamariGolem",
			"Enemies/Desert/LavaCatapultGolem",
			"Enemies/Desert/MagicianPuppet",
			"Enemies/Desert/MotherGolem",
			"Enemies/Desert/PatrolGolem"
		},
		new[]
		{
			"Enemies/Tesla/DeathGenerator",
			"Enemies/Tesla/ElectricPost",
			"Enemies/Tesla/ElectromagneticBall",
			"Enemies/Tesla/GraafGenerator",
			"Enemies/Tesla/Recharger",
			"Enemies/Tesla/RepairDrone",
			"Enemies/Tesla/TechBabySlime",
			"Enemies/Tesla/TechSlime",
			"Enemies/Tesla/TechTurret",
			"Enemies/Tesla/TeslaTangle"
		},
		new[] {"Enemies/Unknown/Wanderer"},
		new[]
		{
			"Enemies/Wanderer/BoomerangSkeleton",
			"Enemies/Wanderer/CorruptDimensionalPolice",
			"Enemies/Wanderer/DimensionalWizard",
			"Enemies/Wanderer/DimensionalWorm",
			"Enemies/Wanderer/DoubleWeaponSkeleton",
			"Enemies/Wanderer/EvilWill",
			"Enemies/Wanderer/ExplosiveArmedRobot",
			"Enemies/Wanderer/GasSuit",
			"Enemies/Wanderer/Ghost",
			"Enemies/Wanderer/GiantSlime",
			"Enemies/Wanderer/NudePuppet",
			"Enemies/Wanderer/PileOfRocks",
			"Enemies/Wanderer/SpikeChain",
			"Enemies/Wanderer/SpikeChainedArmour",
			"Enemies/Wanderer/TechSoldier",
			"Enemies/Wanderer/VineFlower",
			"Enemies/Wanderer/WandererBossPhaseOne",
			"Enemies/Wanderer/WandererBossPhaseTwo"
		}
	};

	/// <summary>
	/// Rows line up with enemyPaths by page, but clips are matched by last segment rather than by
	/// position, so a row may hold extra or reordered entries. Paths containing "Common" load from
	/// the common bundle.
	/// </summary>
	private string[][] enemyAnimations = new[]
	{
		new[]
		{
			"Enemies/Animations/Common/BabySlime",
			"Enemies/Animations/Golem/BrokenGolemTurret",
			"Enemies/Animations/Golem/FlyingKamikazeGolem",
			"Enemies/Animations/Golem/FlyingRepairGolem",
			"Enemies/Animations/Golem/GolemButler",
			"Enemies/Animations/Golem/GolemHead",
			"Enemies/Animations/Golem/GolemSoldier",
			"Enemies/Animations/Golem/GolemTurret",
			"Enemies/Animations/Golem/HermitSlime",
			"Enemies/Animations/Golem/KamikazeGolem",
			"Enemies/Animations/Common/Slime",
			"Enemies/Animations/Golem/Tangle"
		},
		new[]
		{
			"Enemies/Animations/Forest/BladeTreeSprout",
			"Enemies/Animations/Forest/ForestBabySlime",
			"Enemies/Animations/Forest/ForestLandscaper",
			"Enemies/Animations/Forest/ForestSeeder",
			"Enemies/Animations/Forest/ForestSlime",
			"Enemies/Animations/Forest/ForestTangle",
			"Enemies/Animations/Forest/FruitTurret",
			"Enemies/Animations/Forest/SpiningMushroom",
			"Enemies/Animations/Forest/SporeBush",
			"Enemies/Animations/Forest/VenomousTangle",
			"Enemies/Animations/Forest/WindTreeSprout"
		},
		new[]
		{
			"Enemies/Animations/Desert/BardPuppet",
			"Enemies/Animations/Desert/ClothTangle",
			"Enemies/Animations/Desert/DesertBabySlime",
			"Enemies/Animations/Desert/DesertSlime",
			"Enemies/Animations/Desert/FirePuppet",
			"Enemies/Animations/Desert/KatamariGolem",
			"Enemies/Animations/Desert/LavaCatapultGolem",
			"Enemies/Animations/Desert/MagicianPuppet",
			"Enemies/Animations/Desert/MotherGolem",
			"Enemies/Animations/Desert/PatrolGolem"
		},
		new[]
		{
			"Enemies/Animations/Tesla/DeathGenerator",
			"Enemies/Animations/Tesla/ElectricPost",
			"Enemies/Animations/Tesla/ElectromagneticBall",
			"Enemies/Animations/Tesla/GraafGenerator",
			"Enemies/Animations/Tesla/Recharger",
			"Enemies/Animations/Tesla/RepairDrone",
			"Enemies/Animations/Tesla/TechBabySlime",
			"Enemies/Animations/Tesla/TechResultAnimations",
			"Enemies/Animations/Tesla/TechSlime",
			"Enemies/Animations/Tesla/TechTurret",
			"Enemies/Animations/Tesla/TeslaBoss",
			"Enemies/Animations/Tesla/TeslaTangle"
		},
		new[] {"Enemies/Animations/Common/Wanderer"},
		new[]
		{
			"Enemies/Animations/Wanderer/BoomerangSkeleton",
			"Enemies/Animations/Wanderer/CorruptDimensionalPolice",
			"Enemies/Animations/Wanderer/DimensionalWizard",
			"Enemies/Animations/Wanderer/DimensionalWorm",
			"Enemies/Animations/Wanderer/DoubleWeaponSkeleton",
			"Enemies/Animations/Wanderer/EvilWill",
			"Enemies/Animations/Wanderer/ExplosiveArmedRobot",
			"Enemies/Animations/Wanderer/GasSuit",
			"Enemies/Animations/Wanderer/Ghost",
			"Enemies/Animations/Wanderer/GiantSlime",
			"Enemies/Animations/Wanderer/NudePuppet",
			"Enemies/Animations/Wanderer/PileOfRocks",
			"Enemies/Animations/Wanderer/SpikeChain",
			"Enemies/Animations/Wanderer/SpikeChainedArmour",
			"Enemies/Animations/Wanderer/TechSoldier",
			"Enemies/Animations/Wanderer/VineFlower",
			"Enemies/Animations/Wanderer/WandererBossPhaseOne",
			"Enemies/Animations/Wanderer/WandererBossPhaseTwo"
		}
	};

	public GameObject firstSelectedGameObject;

	/// <summary>
	/// The previous selection and the three InControl actions are captured by Enable and written
	/// back by Disable.
	/// </summary>
	private GameObject m_LastSelectedGameObject;
	private GUIActions m_Input;
	private PlayerAction m_LastSubmitAction;
	private PlayerAction m_LastCancelAction;
	private PlayerTwoAxisAction m_LastMoveAction;

	[Header("References")] public Dropdown saveSlotSelector;

	public Dropdown shopSelector;

	public Dropdown starterPackSelector;
	public Dropdown teleportToSelector;

	[Header("Familiars")] public Dropdown currentFamiliarSelector;
	public Dropdown unlockFamiliarSelector;

	[Header("ItemGiver")] public Transform itemGiverHolder;
	public Dropdown itemGiverPageSelector;
	public Toggle itemGiverFullStackCheck;
	/// <summary>
	/// Filled in grid order by GetButtonReferences. A button's position in this list is the index
	/// passed to GiveItem, and the list's count is the item page size.
	/// </summary>
	[Space] public List<GridButtonReferences> itemGiverButtons = new List<GridButtonReferences>();

	[Header("EnemySpawner")] public Transform enemySpawnerHolder;
	public Dropdown enemySpawnerPageSelector;

	[Space] public List<GridButtonReferences> enemySpawnerButtons = new List<GridButtonReferences>();

	[Space] public Transform transformGlobalStatsName;
	public Transform transformGlobalStatsValue;
	public Transform transformLocalStatsName;
	public Transform transformLocalStatsValue;

	/// <summary>
	/// Parallel with itemGiverPagesContent: entry k is the dropdown label for page k, and the other
	/// list holds that page's items.
	/// </summary>
	List<string> itemGiverPageNames;
	List<List<ItemMaster>> itemGiverPagesContent;
	private int itemGiverPage = 0;
	private int enemySpawnerPage = 0;

	/// <summary>
	/// Set from the save slot dropdown. It selects which slot the local stats and the slot-editing
	/// buttons use.
	/// </summary>
	private int currentSelectedGameSlot = 0;

	/// <summary>
	/// Holds the running LoadBundle coroutine, so a newer page selection can stop it before its
	/// callback fills the grid.
	/// </summary>
	private Coroutine _loadCoroutine;
	
	/// <summary>
	/// One grid cell: the button, the image that shows the item sprite or enemy animation, and its
	/// label.
	/// </summary>
	[Serializable]
	public class GridButtonReferences
	{
		public Button button;
		public Image image;
		public Text text;
	}

	private void Awake()
	{
		m_Input = new GUIActions();
		itemGiverPageNames = new List<string>();
		itemGiverPagesContent = new List<List<ItemMaster>>();
		
		// Build item pages
		{
			// Sorted by culture, then by runtime type name, then by item name. The page loop below
			// depends on each culture's items being contiguous.
			var allItems = ItemDatabase.GetItems(null, GameManager.Instance.GetCurrentGamePlusLevel());
			allItems.Sort((x, y) =>
			{
				if (x.culture != y.culture)
				{
					return x.culture.CompareTo(y.culture);
				}

				if (x.GetType() != y.GetType())
				{
					return x.GetType().Name.CompareTo(y.GetType().Name);
				}

				return x.name.CompareTo(y.name);
			});

			int buttonsPerPage = itemGiverButtons.Count;

			int numPagesToCreate = allItems.Count / buttonsPerPage;

			int pageNumber = 1;
			int itemsInPage = 0;
			// Each pass cuts one page of at most buttonsPerPage items from the current culture and
			// advances i past it. Pages never mix two cultures.
			for (int i = 0; i < allItems.Count;)
			{
				var culture = allItems[i].culture;

				itemGiverPageNames.Add($"{culture.ToString()}({pageNumber.ToString()})");

				// FindIndex returns -1 when no later item has a different culture, which means
				// this culture runs to the end of the list. The count then goes negative, and the
				// next branch uses the remaining count instead.
				int cultureEndIndex = allItems.FindIndex(i, x => x.culture != culture);
				int numItemsInCulture = cultureEndIndex - i;

				if (numItemsInCulture < 0)
				{
					numItemsInCulture = allItems.Count - i;
				}

				itemsInPage = Mathf.Min(buttonsPerPage, numItemsInCulture);

				itemGiverPagesContent.Add(allItems.GetRange(i, itemsInPage));

				// Example with 20 buttons and 45 Golem items: the pages are "Golem(1)" with 20
				// items, "Golem(2)" with 20, then "Golem(3)" with 5. On that last page 5 < 20, so
				// the counter resets to 1 for the next culture.
				if (numItemsInCulture >= buttonsPerPage)
				{
					pageNumber++;
				}
				else
				{
					pageNumber = 1;
				}

				i += itemsInPage;
			}
		}

		// MakeSelectorsInteractable
		{
			saveSlotSelector.options.Clear();

			for (int i = 0; i < GameManager.Instance.gameSaveData.gameSlots.Length; i++)
				saveGameOptions.Add(i.ToString());

			saveSlotSelector.AddOptions(saveGameOptions);
			// Because the option text is the slot index, the index the listener receives is used
			// directly as the slot number.
			saveSlotSelector.onValueChanged.AddListener(OnSetCurrentSaveSlot);

			shopSelector.options.Clear();
			shopSelector.AddOptions(shopOptions);
			shopSelector.onValueChanged.AddListener(OnSetShopLvl);

			starterPackSelector.options.Clear();
			starterPackSelector.AddOptions(starterPacks);
			starterPackSelector.onValueChanged.AddListener(OnStartedPackSelected);

			teleportToSelector.options.Clear();
			teleportToSelector.AddOptions(teleportTo);
			teleportToSelector.onValueChanged.AddListener(OnTeleportTo);
			
			currentFamiliarSelector.options.Clear();
			// Options are the enum names in declaration order, then "None". The handlers read the
			// option text back rather than the index.
			currentFamiliarSelector.AddOptions(Enum.GetNames(typeof(FamiliarBase.Familiars)).ToList());
			currentFamiliarSelector.AddOptions(new List<string> {"None"});
			currentFamiliarSelector.onValueChanged.AddListener(OnCurrentFamiliarSelected);
			
			unlockFamiliarSelector.options.Clear();
			unlockFamiliarSelector.AddOptions(Enum.GetNames(typeof(FamiliarBase.Familiars)).ToList());
			// "All" follows "None" here only, so only the unlock handler sees it.
			unlockFamiliarSelector.AddOptions(new List<string> {"None", "All"});
			unlockFamiliarSelector.onValueChanged.AddListener(OnUnlockFamiliarSelected);
			
			itemGiverPageSelector.options.Clear();
			itemGiverPageSelector.AddOptions(itemGiverPageNames);
			itemGiverPageSelector.onValueChanged.AddListener(OnItemGiverPageSelected);

			enemySpawnerPageSelector.options.Clear();
			enemySpawnerPageSelector.AddOptions(enemySpawnerTabNames);
			enemySpawnerPageSelector.onValueChanged.AddListener(OnEnemySpawnerPageSelected);
		}

		// Add button receivers
		{
			for (int i = 0; i < itemGiverButtons.Count; i++)
			{
				// The loop index is copied so each lambda keeps its own value. Capturing i
				// directly would hand every lambda the final loop count.
				int index = i;
				itemGiverButtons[i].button.onClick.AddListener(() => { GiveItem(index); });
			}
			for (int i = 0; i < enemySpawnerButtons.Count; i++)
			{
				int index = i;
				enemySpawnerButtons[i].button.onClick.AddListener(() => { SpawnEnemy(index); });
			}
		}
	}

	private void GiveItem(int index)
	{
		// Buttons beyond the current page's item count show "-" and do nothing when clicked.
		if (index >= itemGiverPagesContent[itemGiverPage].Count)
		{
			return;
		}

		var item = itemGiverPagesContent[itemGiverPage][index];
		HUDDebug.GiveItemToWill(item, itemGiverFullStackCheck.isOn);
	}

	private void SpawnEnemy(int index)
	{
		// Spawning only works inside a dungeon.
		if (!DungeonManager.Instance)
		{
			return;
		}
		if (index >= enemyPaths[enemySpawnerPage].Length)
		{
			return;
		}
		var enemyPath = enemyPaths[enemySpawnerPage][index];

		var culture = GetCultureByPage(enemySpawnerPage);

		AssetBundle bundle;
		// The bundle must already be cached by LoadBundle for this page. If it is missing, for
		// example when the Wanderer DLC is absent, no enemy is spawned.
		if (!_bundlePerCulture.TryGetValue(culture, out bundle) || bundle == null)
		{
			return;
		}
		var enemyPrefab = AssetBundleUtils.LoadAssetContaining<GameObject>(bundle, enemyPath);
		if (enemyPrefab)
		{
			// For example, "Enemies/Forest/SporeBush" gives "SporeBush".
			var enemyName = enemyPath.Split('/').Last();
			HUDDebug.SpawnEnemy(enemyName, enemyPrefab);
		}
	}

	public void Enable()
	{
		gameObject.SetActive(true);

		// The game's GUI and gameplay actions are switched off while the panel's own GUIActions
		// take input, so presses don't reach both.
		GUIManager.Instance.input.Enabled = false;
		InputActionsManager.Instance.actions.Enabled = false;
		m_Input.Enabled = true;

		m_LastSelectedGameObject = EventSystem.current.currentSelectedGameObject;
		if (firstSelectedGameObject)
			EventSystem.current.SetSelectedGameObject(firstSelectedGameObject);

		// The InControl module's submit, cancel and move actions are swapped for the panel's, and
		// the old ones are kept for Disable. Action2 acts as cancel.
		InControlInputModule icim = FindObjectOfType<InControlInputModule>();
		if (icim)
		{
			m_LastSubmitAction = icim.SubmitAction;
			m_LastCancelAction = icim.CancelAction;
			m_LastMoveAction = icim.MoveAction;

			icim.SubmitAction = m_Input.Submit;
			icim.CancelAction = m_Input.Action2;
			icim.MoveAction = m_Input.LeftStick;
		}

		// Both grids are reset to page 0. The handlers are also called directly, because assigning
		// an unchanged value to a dropdown raises no event.
		itemGiverPageSelector.value = 0;
		itemGiverPageSelector.RefreshShownValue();
		OnItemGiverPageSelected(0);

		enemySpawnerPageSelector.value = 0;
		enemySpawnerPageSelector.RefreshShownValue();
		OnEnemySpawnerPageSelected(0);
		
		// Fills the stat columns from the current save data. ReleaseStats in Disable returns those
		// texts.
		InitStats();
	}

	public void Disable()
	{
		gameObject.SetActive(false);

		// Returns the stat texts to the pool, so the next Enable rebuilds them from fresh data.
		ReleaseStats();
		
		GUIManager.Instance.input.Enabled = true;
		InputActionsManager.Instance.actions.Enabled = true;
		m_Input.Enabled = false;

		// Selection goes back to whatever was focused before Enable, if that object still exists.
		if (m_LastSelectedGameObject)
			EventSystem.current.SetSelectedGameObject(m_LastSelectedGameObject);
		m_LastSelectedGameObject = null;

		InControlInputModule icim = FindObjectOfType<InControlInputModule>();
		if (icim)
		{
			icim.SubmitAction = m_LastSubmitAction;
			icim.CancelAction = m_LastCancelAction;
			icim.MoveAction = m_LastMoveAction;
		}
	}

	private void Update()
	{
		if (m_Input.ButtonStart.WasPressed || m_Input.Action2.WasPressed)
		{
			bool closedDropdown = false;
			if (EventSystem.current.currentSelectedGameObject != null)
			{
				var dropdown = EventSystem.current.currentSelectedGameObject.GetComponentInParent<Dropdown>();

				// Unity's Dropdown creates a child named "Dropdown List" while it is open. The
				// first press therefore closes an open list, and only a press with no list open
				// clears consoleDebug.
				if (dropdown && dropdown.transform.Find("Dropdown List"))
				{
					dropdown.Hide();
					closedDropdown = true;
				}
			}

			if (!closedDropdown)
			{
				GameManager.Instance.consoleDebug = false;
			}
		}
	}

	private void OnEnemySpawnerPageSelected(int page)
	{
		// Pages without an animation row are ignored. This also guards the later indexing into
		// enemyPaths and enemyAnimations.
		if (page >= enemyAnimations.Length)
		{
			return;
		}
		
		if (_loadCoroutine != null)
		{
			// Stopping the earlier load keeps its callback from later overwriting the grid with an
			// older page.
			StopCoroutine(_loadCoroutine);
		}

		// The callback captures page, so the grid shows the page whose bundle was just loaded.
		_loadCoroutine = StartCoroutine(LoadBundle(GetCultureByPage(page), () => { SetPageWithBundle(page); }));
	}

	ItemMaster.Culture GetCultureByPage(int page)
	{
		// For example, page 3 gives "Tech", which is ItemMaster.Culture.Tech and maps to bundle
		// "enemies_tesla".
		return (ItemMaster.Culture)Enum.Parse(typeof(ItemMaster.Culture), enemySpawnerTabNames[page]);
	}
	
	static int GetPageByCulture(ItemMaster.Culture culture)
	{
		// Maps a culture back to a page by subtracting one from the enum's underlying value.
		return (int)culture - 1;
	}
	
	/// <summary>
	/// Unknown, Wanderer and any other culture fall through to "enemies_common".
	/// </summary>
	string GetBundleName(ItemMaster.Culture culture)
	{
		switch (culture)
		{
			case ItemMaster.Culture.Golem: return "enemies_golem";
			case ItemMaster.Culture.Forest: return "enemies_forest";
			case ItemMaster.Culture.Desert: return "enemies_desert";
			case ItemMaster.Culture.Tech: return "enemies_tesla";
			default: return "enemies_common";
		}
	}

	/// <summary>
	/// The Merchant key holds the common bundle, and other keys hold the bundle for one culture.
	/// Entries stay across page changes, and each load overwrites its own key.
	/// </summary>
	private Dictionary<ItemMaster.Culture, AssetBundle> _bundlePerCulture = new Dictionary<ItemMaster.Culture, AssetBundle>();

	private IEnumerator LoadBundle(ItemMaster.Culture culture, Action callback)
	{
		// The common bundle is loaded on every page change, because shared clips such as
		// BabySlime, Slime and Wanderer come from it whatever page is shown. The handle is yielded
		// before its bundle is read.
		var commonBundleHandle = ResourceController.GetBundle("enemies_common");
		commonBundleHandle.LoadBundleAsync();
		yield return commonBundleHandle;
		_bundlePerCulture[ItemMaster.Culture.Merchant] = commonBundleHandle.bundle;

		if (culture == ItemMaster.Culture.Wanderer)
		{
			// Wanderer enemies come from the DLC packet's bundle. If no DLC with that name exists,
			// nothing is stored for this culture, and both spawning and animation lookup then find
			// no bundle.
			var dlcPacket = Platform.DLC.GetByName("WANDERER_DLC");
			if (dlcPacket != null)
			{
				_bundlePerCulture[culture] = dlcPacket.bundle;
			}
		}
		else
		{
			var bundleHandle = ResourceController.GetBundle(GetBundleName(culture));
			bundleHandle.LoadBundleAsync();
			yield return bundleHandle;

			_bundlePerCulture[culture] = bundleHandle.bundle;
		}

		// Runs after both loads have completed.
		callback?.Invoke();
	}

	private void SetPageWithBundle(int page)
	{
		enemySpawnerPage = page;

		for (int i = 0; i < enemySpawnerButtons.Count; i++)
		{
			var button = enemySpawnerButtons[i];
				
			// Kills DOTween tweens on the image, so the previous page's looping animation stops
			// before a new one starts or the cell is cleared.
			button.image.DOKill();
			
			if (i < enemyPaths[page].Length)
			{
				var enemyName = enemyPaths[page][i].Split('/').Last();
				// Matched by name. For example, "Enemies/Golem/Slime" finds
				// "Enemies/Animations/Common/Slime".
				var animationPath = enemyAnimations[page].FirstOrDefault(a => a.Split('/').Last() == enemyName);
				var animation = animationPath != null ? GetAnimation(page, animationPath) : null;
				if (animation )
					animation.PlayOnImage(button.image, true).SetLoops(-1);

				button.text.text = enemyName;
			}
			else
			{
				button.image.overrideSprite = null;
				button.text.text = "-";
			}
		}
	}

	SpriteAnimationData GetAnimation(int page, string name)
	{
		if (name.Contains("Common"))
		{
			// Common clips live in the bundle stored under the Merchant key. LoadBundle stores
			// that key before calling the callback that leads here.
			return AssetBundleUtils.LoadAssetContaining<SpriteAnimationData>(_bundlePerCulture[ItemMaster.Culture.Merchant], name); 
		}
		
		AssetBundle bundle;
		// A missing entry leaves bundle null, so the button shows only its label.
		_bundlePerCulture.TryGetValue(GetCultureByPage(page), out bundle);
		if (bundle == null)
		{
			return null;
		}
		return AssetBundleUtils.LoadAssetContaining<SpriteAnimationData>(bundle, name);
	}

	private void OnItemGiverPageSelected(int page)
	{
		// An out-of-range page leaves the current page and buttons unchanged.
		if (page >= itemGiverPagesContent.Count)
		{
			return;
		}
		itemGiverPage = page;

		for (int i = 0; i < itemGiverButtons.Count; i++)
		{
			var button = itemGiverButtons[i];
			if (i < itemGiverPagesContent[page].Count)
			{
				var itemMaster = itemGiverPagesContent[page][i];
				// overrideSprite shows the item icon without replacing the button's base sprite.
				// Empty cells set it back to null.
				button.image.overrideSprite = ItemDatabase.GetSprite(itemMaster);
				button.text.text = itemMaster.name;
			}
			else
			{
				button.image.overrideSprite = null;
				button.text.text = "-";
			}
		}
	}

	private void OnCurrentFamiliarSelected(int index)
	{
		var selectedOption = unlockFamiliarSelector.options[index].text;
		// Any equipped familiar is despawned first, so a newly chosen one does not appear
		// alongside it.
		if (FamiliarsManager.IsThereAFamiliarEquipped())
		{
			FamiliarsManager.DespawnRequestedFamiliar(FamiliarsManager.GetFamiliarInSaveSlot(), true);
		}
		if (selectedOption == "None")
		{
			FamiliarsManager.RemoveEquippedFamiliar();
		}
		else if (Enum.IsDefined(typeof(FamiliarBase.Familiars), selectedOption))
		{
			FamiliarsManager.SetEquippedFamiliar((FamiliarBase.Familiars)Enum.Parse(typeof(FamiliarBase.Familiars), selectedOption));
			FamiliarsManager.SpawnEquippedFamiliar();
			// The new familiar is spawned and then moved to the hero, so it appears beside the
			// player rather than at its default spawn point.
			FamiliarsManager.TeleportFamiliarsToWill();
		}
	}
	
	private void OnUnlockFamiliarSelected(int index)
	{
		var selectedOption = unlockFamiliarSelector.options[index].text;

		if (selectedOption == "None")
		{
			// In this dropdown "None" locks every familiar; it does not just clear a selection.
			FamiliarsManager.LockAllFamiliars();
			
		}
		else if (selectedOption == "All")
		{
			FamiliarsManager.UnlockAllFamiliars();
		}
		else if (Enum.IsDefined(typeof(FamiliarBase.Familiars), selectedOption))
		{
			FamiliarsManager.UnlockFamiliar((FamiliarBase.Familiars)Enum.Parse(typeof(FamiliarBase.Familiars), selectedOption));
		}
	}
	
	public void PlayTrailerScene(int index)
	{
		// For example, index 2 loads "TrailerCinematics/Scene_2" from Resources and instantiates
		// it.
		var scene = Instantiate(Resources.Load($"TrailerCinematics/Scene_{index}") as GameObject);
	}

	public void OnSetCurrentSaveSlot(int saveSlotIndex)
	{
		currentSelectedGameSlot = saveSlotIndex;
	}

	public void OnSetShopLvl(int index)
	{
		// Setting value to 0 raises onValueChanged again with 0, and that nested call returns at
		// the index check. This call then carries on with the original index.
		shopSelector.value = 0;

		if (!ShopManager.Instance || index == 0)
		{
			return;
		}

		// Option k maps to shop level k minus 1, so "ShopLvl1" passes 0.
		HUDDebug.UpgradeShopTo(index - 1);
	}

	public void OnStartedPackSelected(int index)
	{
		starterPackSelector.value = 0;

		if (!HeroMerchant.Instance || index == 0)
		{
			return;
		}

		// The cases follow the starterPacks order, so index 5, "StarterPirate", gives the pirate
		// pack.
		switch (index)
		{
			case 1:
				HUDDebug.GiveGolemStarterPack();
				break;
			case 2:
				HUDDebug.GiveForestStarterPack();
				break;
			case 3:
				HUDDebug.GiveDesertStarterPack();
				break;
			case 4:
				HUDDebug.GiveTechStarterPack();
				break;
			case 5:
				HUDDebug.GivePirateStarterPack();
				break;
		}
	}

	public void OnAddHealth(int health)
	{
		if (!HeroMerchant.Instance)
		{
			return;
		}

		var stat = HeroMerchant.Instance.heroMerchantStats.currentHealth;
		// The obscured value is unwrapped to float, the amount is added, and the result is wrapped
		// again. A negative argument lowers health.
		stat.Value = (ObscuredFloat) ((float) stat.Value + health);
	}

	public void OnTeleportTo(int index)
	{
		teleportToSelector.value = 0;

		if (!HeroMerchant.Instance || index == 0)
		{
			return;
		}

		// Index 5, labelled "Common", loads the Unknown culture's dungeon.
		switch (index)
		{
			case 1:
				HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Golem, false);
				break;
			case 2:
				HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Forest, false);
				break;
			case 3:
				HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Desert, false);
				break;
			case 4:
				HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Tech, false);
				break;
			case 5:
				HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Unknown, false);
				break;
		}
	}

	public void OnAddCoins(int coins)
	{
		if (!HeroMerchant.Instance)
		{
			return;
		}

		HeroMerchant.Instance.addGold(coins);
	}

	public void OnFreeEmblemUse()
	{
		if (!DungeonManager.Instance)
		{
			return;
		}

		// A portal opens at the hero's position, then the current GUI panel is closed.
		GameManager.Instance.OpenPortalInDungeon(HeroMerchant.Instance.transform.position);
		GUIManager.Instance.DisableCurrentPanel();
	}

	public void OnAdditionalPotion()
	{
		// Adds one potion in one of three ways: by raising the equipped stack, by equipping a new
		// stack, or by putting a new stack into the inventory or dropping it on the ground.
		var inv = HeroMerchant.Instance.heroMerchantInventory;
		var item = ItemDatabase.GetItemByName("HP Potion III");
		var equippedItemByType = inv.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Potion);

		// FreeStack > 0 means the equipped potion stack has room, so one is added to it and the
		// stack is written back to the slot.
		if (equippedItemByType && equippedItemByType.FreeStack > 0)
		{
			equippedItemByType.Quantity += 1;
			inv.SetEquippedItemByType(equippedItemByType, HeroMerchantInventory.EquipmentSlot.Potion);
		}
		else if (!equippedItemByType)
		{
			equippedItemByType = ItemStack.Create(item, 1);
			inv.SetEquippedItemByType(equippedItemByType, HeroMerchantInventory.EquipmentSlot.Potion);
		}
		else
		{
			equippedItemByType = ItemStack.Create(item, 1);

			// TryAddItem may absorb the whole stack. A quantity of 0 afterwards means nothing is
			// left, so the empty object is destroyed; any remainder is dropped at the hero.
			if (inv.TryAddItem(equippedItemByType, 0))
			{
				if (equippedItemByType.Quantity == 0)
				{
					Destroy(equippedItemByType.gameObject);
				}
				else
				{
					equippedItemByType.Drop(HeroMerchant.Instance.transform.position, 30f, null);
				}
			}
			else
			{
				equippedItemByType.Drop(HeroMerchant.Instance.transform.position, 30f, null);
			}
		}
	}

	public void OnTeleportToLastRoom()
	{
		if (HeroMerchant.Instance)
		{
			HeroMerchant.Instance.TeleportToFloorEnd();
			GameManager.Instance.consoleDebug = false;
		}
	}

	public void OnSerializeButton()
	{
		GameManager.Instance.SerializeGameSlot();
	}

	public void OnNewSlotButton()
	{
		GameManager.Instance.HardResetSave();
	}

	public void OnFinishGameButton()
	{
		// Writes to the slot chosen in saveSlotSelector, then serializes it.
		GameManager.Instance.gameSaveData.gameSlots[currentSelectedGameSlot].culturesDefeated = 63;
		GameManager.Instance.SerializeGameSlot();
	}

	public void OnFakeContinueButton()
	{
		// Nothing is serialized here. These changes stay in memory until a later save or
		// serialize.
		GameManager.Instance.gameSaveData.gameSlots[currentSelectedGameSlot].playedTutorial = 4;
		GameManager.Instance.gameSaveData.gameSlots[currentSelectedGameSlot].townboardSaveInfo.UnlockBlacksmith();
		GameManager.Instance.gameSaveData.gameSlots[currentSelectedGameSlot].townboardSaveInfo.UnlockWitch();
	}

	public void OnLoadSlotButton()
	{
		GameManager.Instance.PreloadGameSlot();
	}

	public void OnSaveSlotButton()
	{
		GameManager.Instance.SaveAll();
	}

	/// <summary>
	/// Editor context-menu command that rebuilds both button lists from the holder hierarchies.
	/// Each child of a holder is a row, each child of a row is a Button, and the button's first
	/// child carries its Image.
	/// </summary>
	[ContextMenu("GetButtonReferences")]
	private void GetButtonReferences()
	{
		var buttonMatrix = new List<List<Button>>();

		itemGiverButtons.Clear();

		for (int i = 0; i < itemGiverHolder.childCount; i++)
		{
			var matrixRow = new List<Button>();

			var holder = itemGiverHolder.GetChild(i);

			for (int j = 0; j < holder.childCount; j++)
			{
				var button = holder.GetChild(j).GetComponent<Button>();
				var references = new GridButtonReferences()
				{
					button = button,
					image = button.transform.GetChild(0).GetComponent<Image>(),
					text = button.GetComponentInChildren<Text>()
				};
				itemGiverButtons.Add(references);

				matrixRow.Add(button);

				// H Nav
				SwapLeftNavigation(j <= 0 ? null : matrixRow[j - 1], button);

				// V Nav
				if (i > 0)
				{
					// Links up to the same column in the previous row, so that row needs at least
					// j+1 buttons or the indexing throws.
					SwapUpNavigation(buttonMatrix[i - 1][j], button);
				}
			}

			buttonMatrix.Add(matrixRow);
		}

		// Cleared so the enemy grid's first row does not link up into the item grid's last row.
		buttonMatrix.Clear();

		enemySpawnerButtons.Clear();

		for (int i = 0; i < enemySpawnerHolder.childCount; i++)
		{
			var matrixRow = new List<Button>();

			var holder = enemySpawnerHolder.GetChild(i);

			for (int j = 0; j < holder.childCount; j++)
			{
				var button = holder.GetChild(j).GetComponent<Button>();
				var references = new GridButtonReferences()
				{
					button = button,
					image = button.transform.GetChild(0).GetComponent<Image>(),
					text = button.GetComponentInChildren<Text>()
				};
				enemySpawnerButtons.Add(references);

				// Enemy cells are fixed at 64x64, so animation frames of different sizes share one
				// cell size.
				references.image.rectTransform.sizeDelta = new Vector2(64, 64);

				matrixRow.Add(button);

				// H Nav
				SwapLeftNavigation(j <= 0 ? null : matrixRow[j - 1], button);

				// V Nav
				if (i > 0)
				{
					SwapUpNavigation(buttonMatrix[i - 1][j], button);
				}
			}

			buttonMatrix.Add(matrixRow);
		}
	}

	private void SwapLeftNavigation(Button last, Button button)
	{
		if (last)
		{
			// Navigation is a struct returned by value, so it is copied, edited and assigned back.
			// Explicit mode makes Unity use only the links set here.
			var temp = last.navigation;
			temp.mode = Navigation.Mode.Explicit;
			temp.selectOnRight = button;
			last.navigation = temp;
		}

		if (button)
		{
			var temp = button.navigation;
			temp.mode = Navigation.Mode.Explicit;
			// In the first column last is null, so pressing left has no target.
			temp.selectOnLeft = last;
			button.navigation = temp;
		}
	}

	private void SwapUpNavigation(Button last, Button button)
	{
		if (last)
		{
			var temp = last.navigation;
			temp.mode = Navigation.Mode.Explicit;
			temp.selectOnDown = button;
			last.navigation = temp;
		}

		if (button)
		{
			var temp = button.navigation;
			temp.mode = Navigation.Mode.Explicit;
			temp.selectOnUp = last;
			button.navigation = temp;
		}
	}

	void InitStats()
	{
		var scale = Vector3.one;
		
		foreach (var globalStat in GameManager.Instance.gameSaveData.globalAchievementStats)
		{
			var nameText = GetStatInstance();
			nameText.text = globalStat.Key;

			var valueText = GetStatInstance();
			valueText.text = globalStat.Value.ToString();
			
			// SetParent keeps the world transform by default, so the local scale is reset to one
			// after moving the text into the layout column.
			nameText.gameObject.transform.SetParent(transformGlobalStatsName);
			valueText.gameObject.transform.SetParent(transformGlobalStatsValue);
			nameText.gameObject.transform.localScale = scale;
			valueText.gameObject.transform.localScale = scale;
		}
		
		// Same layout as the global stats, filled from the current slot's per-slot stats.
		foreach (var globalStat in GameManager.Instance.gameSaveData.gameSlots[currentSelectedGameSlot].achievements.stats)
		{
			var nameText = GetStatInstance();
			nameText.text = globalStat.Key;

			var valueText = GetStatInstance();
			valueText.text = globalStat.Value.ToString();
			
			nameText.gameObject.transform.SetParent(transformLocalStatsName);
			valueText.gameObject.transform.SetParent(transformLocalStatsValue);
			nameText.gameObject.transform.localScale = scale;
			valueText.gameObject.transform.localScale = scale;
		}

	}

	void ReleaseStats()
	{
		// Every text in use is moved under the inactive pool and marked free, so repeated Enable
		// and Disable cycles reuse objects instead of creating new ones.
		for (var index = 0; index < statInstancesInUse.Count; index++)
		{
			var text = statInstancesInUse[index];
			text.gameObject.transform.SetParent(statsPool);
			statInstancesFree.Add(text);
		}

		statInstancesInUse.Clear();
	}

	private Transform statsPool;
	private List<Text> statInstancesInUse = new List<Text>();
	private List<Text> statInstancesFree = new List<Text>();
	
	Text GetStatInstance()
	{
		// The pool is created lazily as a child of the panel and kept inactive, so parked texts do
		// not render.
		if (!statsPool)
		{
			statsPool = this.gameObject.AddChild("[StatsPool]", true, typeof(RectTransform)).transform;
			statsPool.gameObject.SetActive(false);
		}
		
		Text statItem;
		// A newly created text is first added to the free list, so both branches share the
		// RemoveAt(0) below.
		if (statInstancesFree.Count == 0)
		{
			statItem = AddText(statsPool.AddChild("StatInstance", true, typeof(RectTransform)), TextAnchor.MiddleCenter);
			AddFitter(statItem.gameObject, ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode.PreferredSize);
			statInstancesFree.Add(statItem);
		}
		else
		{
			statItem = statInstancesFree[0];
		}

		statInstancesFree.RemoveAt(0);
		statInstancesInUse.Add(statItem);
		
		return statItem;
	}

	public ContentSizeFitter AddFitter(GameObject go, ContentSizeFitter.FitMode horizontal = ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode vertical = ContentSizeFitter.FitMode.PreferredSize)
	{
		// Both axes are set to PreferredSize, so the text object grows to fit its string.
		var fitter					= go.AddComponent<ContentSizeFitter>();
		fitter.horizontalFit		= ContentSizeFitter.FitMode.PreferredSize; // PreferredSize
		fitter.verticalFit			= ContentSizeFitter.FitMode.PreferredSize;

		return fitter;
	}

	public Text AddText(GameObject go, TextAnchor alignment = TextAnchor.MiddleCenter)
	{
		Text text					= go.AddComponent<Text>();
		text.alignment				= alignment;
		// Uses Unity's built-in Arial font and a dark grey colour, so no font asset has to be
		// assigned.
		text.font					= Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
		text.color					= new Color32(50, 50, 50, 255);

		return text;
	}
}
