/*
 * Keeps game statistics in one shared ScriptableObject, reached through the lazily resolved
 * Instance property. Dungeon figures come in pairs: an all-time total and a matching per-run
 * counter, and each Register method bumps the pair for one enemy or chest kind after a shared
 * helper bumps the overall pair. Shop figures are per run only and are kept in parallel lists,
 * running sums and four popularity lists that each item moves between.
 * ResetDungeonThisRunStatistics and ResetShopThisRunStatistics each clear only their own per-run
 * group and leave every all-time total as it is, so callers reset each group separately.
 */
using System.Collections.Generic;
using UnityEngine;
    
/// <summary>
/// As a ScriptableObject this can exist as a project asset or be made at runtime; Instance picks an
/// object of this type that is already loaded before it creates a new one.
/// </summary>
public class HeroStatistics : ScriptableObject 
{
    /// <summary>
    /// Cached result of the first Instance lookup; every later call returns it without searching
    /// again.
    /// </summary>
    static HeroStatistics _instance;
    
    public static HeroStatistics Instance 
    {
        get 
        {
            // Unity overloads == for its objects, so this is also true after the cached object has
            // been destroyed, and the lookup then runs again.
            if (_instance == null) 
            {
                // FindObjectsOfTypeAll returns loaded objects of this type, including assets and
                // hidden objects, not only scene objects.
                HeroStatistics[] resources = Resources.FindObjectsOfTypeAll<HeroStatistics>();
                
                if (resources.Length > 0) 
                {
                    // If several are loaded, the first element of the array wins; the order of
                    // that array isn't defined here.
                    _instance 			= resources[0];
                } 
                else 
                {
                    // This path runs only when no object of this type is loaded, so the new
                    // instance starts with every counter at zero and every list empty.
                    _instance 			= ScriptableObject.CreateInstance<HeroStatistics>();
                    // HideAndDontSave keeps the object out of the hierarchy, out of saved scenes
                    // and out of unused-asset unloading, so it stays alive across scene loads.
                    _instance.hideFlags = HideFlags.HideAndDontSave;
                }
            }
            return _instance;
        }
    }

    // Dungeon Statistics 

	[Header("Total Enemies")] 

	public int totalEnemiesKilled;
	/// <summary>
	/// Header attributes only group fields in the Inspector; they don't change how the fields are
	/// stored or updated.
	/// </summary>
	[Header("- General")] 
	public int totalGolemSlimesKilled;
	public int totalGolemBabySlimeKilled;
	public int totalForestSlimesKilled;
	public int totalForestBabySlimeKilled;
	public int totalDesertSlimesKilled;
	public int totalDesertBabySlimeKilled;
	public int totalTechSlimesKilled;
	public int totalTechBabySlimeKilled;
	public int totalWoodMimicKilled;
	public int totalIronMimicKilled;
	public int totalGoldMimicKilled;
	[Header("- Golem")] 
	public int totalGolemTanglesKilled;
	public int totalGolemHeadsKilled;
	public int totalGolemButlersKilled;
	public int totalGolemSoldiersKilled;
	public int totalFlyingRepairGolemsKilled;
	public int totalGolemKamikazesKilled;
	public int totalGolemHermitsKilled;
	public int totalGolemTurretsKilled;
	public int totalGolemSlimeTrapsKilled;
	public int totalGolemKingsKilled;
	/// <summary>
	/// These fields are private, so Unity doesn't show them in the Inspector or serialize them;
	/// only the matching Register methods change them.
	/// </summary>
	int totalGolemWarriorsKilled;
	int totalGolemWarriorsCorruptedKilled;
	[Header("- Forest")] 
    public int totalVenomousTanglesKilled;
	public int totalSporeBushesKilled;
	public int totalBladeTreeSproutsKilled;
	public int totalWindTreeSproutKilled;
	public int totalForestTanglesKilled;
	public int totalFruitTurretsKilled;
	public int totalSpinningMushroomsKilled;
	public int totalForestLandscaperKilled;
	public int totalForestSeedersKilled;
	public int totalCarnivorousMutaesKilled;
	/// <summary>
	/// Private like the golem warrior totals, so they aren't serialized; RegisterFruitTreeDeath and
	/// RegisterCorruptedFruitTreeDeath increment them.
	/// </summary>
	int totalFruitTreesKilled;
	int totalCorruptedFruitTreesKilled;
	[Header("- Desert")] 
	public int totalBardPuppetsKilled;
	public int totalClothTanglesKilled;
	public int totalNajaKilled;
	public int totalFirePuppetKilled;
	public int totalKatamarisKilled;
	public int totalLavaCatapultsKilled;
	public int totalMagicianPuppetsKilled;
	public int totalMotherGolemsKilled;
	public int totalPatrolGolemsKilled;
	/// <summary>
	/// Private and unserialized; the all-time counts for the enemy whose run counters are
	/// fireRhombusKilledThisRun and fireRhombusCorruptedKilledThisRun.
	/// </summary>
	int totalHexasKilled;
	int totalHexasCorruptedKilled;
	[Header("- Tech")] 
	public int totalDeathGeneratorsKilled;
	public int totalElectricPostsKilled;
	public int totalRechargersKilled;
	public int totalRepairDronesKilled;
	public int totalTeslaTanglesKilled;
	public int totalTechTurretKilled;
	public int totalGraafGeneratorKilled;
	public int totalTeslaBossesKilled;
	public int totalOscillatorsKilled;
	public int totalCorruptedOscillatorsKilled;
	
	/// <summary>
	/// Per-run counters. ResetDungeonThisRunStatistics zeroes every one of them; the all-time
	/// fields above are never zeroed by any method in this class.
	/// </summary>
	[Header("This Run Enemies")] 
	
	public int enemiesKilledThisRun;
		
	[Header("- General")] 
	public int golemSlimeKilledThisRun;
	public int golemBabySlimeKilledThisRun;
	public int forestSlimeKilledThisRun;
	public int forestBabySlimeKilledThisRun;
	public int desertSlimeKilledThisRun;
	public int desertBabySlimeKilledThisRun;
	public int techSlimeKilledThisRun;
	public int techBabySlimeKilledThisRun;
	public int woodMimicKilledThisRun;
	public int ironMimicKilledThisRun;
	public int goldMimicKilledThisRun;
	[Header("- Golem")] 
	public int golemTanglesKilledThisRun;
	public int golemHeadsKilledThisRun;
	public int golemButlersKilledThisRun;
	public int golemSoldiersKilledThisRun;
	public int flyingRepairGolemsKilledThisRun;
	public int flyingKamikazesKilledThisRun;
	public int golemKamikazesKilledThisRun;
	public int golemHermitsKilledThisRun;
	public int golemTurretsKilledThisRun;
	public int golemSlimeTrapsKilledThisRun;
	public int golemKingsKilledThisRun;
	public int golemWarriorKilledThisRun;
	public int golemWarriorCorruptedKilledThisRun;
	[Header("- Forest")] 
	public int venomousTanglesKilledThisRun;
	public int sporeBushesKilledThisRun;
	public int bladeTreeSproutsKilledThisRun;
	public int windTreeSproutsKilledThisRun;
	public int forestTanglesKilledThisRun;
	public int fruitTurretsKilledThisRun;
	public int spinningMushroomsKilledThisRun;
	public int carnivorousMutaesKilledThisRun;
	public int forestSeedersKilledThisRun;
	public int forestLandscaperKilledThisRun;
	public int fuitTreesKilledThisRun;
	public int corruptedFuitTreesKilledThisRun;
	[Header("- Desert")] 
	public int bardPuppetsKilledThisRun;
	public int clothTanglesKilledThisRun;
	public int najaKilledThisRun;
	public int firePuppetKilledThisRun;
	public int katamarisKilledThisRun;
	public int lavaCatapultsKilledThisRun;
	public int magicianPuppetsKilledThisRun;
	public int motherGolemsKilledThisRun;
	public int patrolGolemsKilledThisRun;
	public int fireRhombusKilledThisRun;
	public int fireRhombusCorruptedKilledThisRun;
	[Header("- Tech")] 
	public int deathGeneratorsKilledThisRun;
	public int electricPostsKilledThisRun;
	public int rechargersKilledThisRun;
	public int repairDronesKilledThisRun;
	public int teslaTanglesKilledThisRun;
	public int techTurretKilledThisRun;
	public int graafGeneratorKilledThisRun;
	public int teslaBossesKilledThisRun;
	public int oscillatorKilledThisRun;
	public int oscillatorCorruptedKilledThisRun;
	/// <summary>
	/// Apart from gas suits and spike chains, the kinds in this group have only a run counter, so
	/// their kills reach the all-time record only through totalEnemiesKilled.
	/// </summary>
	[Header("- Wanderer DLC")] 
	public int gasSuitsKilledThisRun;
	public int giantSlimesKilledThisRun;
	public int bigSlimesKilledThisRun;
	public int normalSlimesKilledThisRun;
	public int vineFlowersKilledThisRun;
	public int ghostsKilledThisRun;
	public int dimensionalWormsKilledThisRun;
	public int boomerangSkeletonKilledThisRun;
	public int explosiveArmedRobotKilledThisRun;
	public int doubleWeaponSkeletonKilledThisRun;
	public int dimensionalWizardKilledThisRun;
	public int spikeChainsKilledThisRun;
	
	
	/// <summary>
	/// totalChestsOpened goes up once for every typed chest count, so it equals the sum of the five
	/// typed totals as long as only the Register methods change them.
	/// </summary>
	[Header("Total Chests")] 
	public int totalChestsOpened;
	public int totalWoodenChestsOpened;
	public int totalIronChestsOpened;
	public int totalGoldChestsOpened;
	public int totalPurpleChestsOpened;
	public int totalBossChestsOpened;
	

	/// <summary>
	/// Zeroed by ResetDungeonThisRunStatistics together with the enemy run counters.
	/// </summary>
	[Header("This Run Chests")] 
	public int chestsOpenedThisRun;
	public int woodenChestsOpenedThisRun;
	public int ironChestsOpenedThisRun;
	public int goldChestsOpenedThisRun;
	public int purpleChestsOpenedThisRun;
	public int bossChestsOpenedThisRun;
	
	
	/// <summary>
	/// No method here zeroes these counters, and a death recorded here changes no enemy or chest
	/// counter.
	/// </summary>
	[Header("Total Will")] 
	public int totalWillDeaths;
	
	[Header("- General")] 
	public int fallingKilledWill;
	public int babySlimeKilledWill;
	
	[Header("- Golem")] 
	public int tangleKilledWill;
	public int golemHeadsKilledWill;
	public int golemButlersKilledWill;
	public int golemSoldiersKilledWill;
	public int flyingRepairGolemsKilledWill;
	public int golemKamikazesKilledWill;
	public int golemHermitsKilledWill;
	public int golemTurretsKilledWill;
	public int golemSlimeTrapsKilledWill;
	public int golemKingsKilledWill;
	
	[Header("- Forest")] 
	public int venomousTangleKilledWill;
	public int sporeBushesKilledWill;
	public int bladeTreeSproutsKilledWill;
	public int windTreeSproutsKilledWill;
	public int forestTanglesKilledWill;
	public int fruitTurretsKilledWill;
	public int spinningMushroomsKilledWill;

	/// <summary>
	/// These two all-time kill counts sit under this header only for Inspector layout;
	/// RegisterGasSuitDeath and RegisterSpikeChainDeath increment them.
	/// </summary>
	[Header("- Wanderer")] 
	public int totalGasSuitsKilled;
	public int totalSpikeChainsKilled;

	
	[Header("Total Items")]
	public int totalItemsPicked;
	
	// Shop Statistics
	
	public List<ItemMaster> itemsSoldThisRun = new List<ItemMaster>();
	/// <summary>
	/// Index-aligned with itemsSoldThisRun: element i holds the summed quantity and summed price
	/// for item i. RegisterItemSell and ResetShopThisRunStatistics keep the three lists the same
	/// length.
	/// </summary>
	public List<int> itemsSoldQuantityThisRun = new List<int>();
	public List<int> itemsSoldPriceThisRun = new List<int>();
	
	/// <summary>
	/// May hold the same item more than once, because both RegisterSalesBoxSell overloads append
	/// without checking.
	/// </summary>
	public List<ItemMaster> salesBoxItemsSoldThisRun = new List<ItemMaster>();
	public int totalSalesBoxGoldThisRun;
	
	/// <summary>
	/// Holds each item at most once after RegisterHelperSell runs; totalHelperGoldThisRun is
	/// replaced there, not added to.
	/// </summary>
	public List<ItemMaster> helperItemsSoldThisRun = new List<ItemMaster>();
	public int totalHelperGoldThisRun;

	/// <summary>
	/// Two separate counters; neither method that increments them checks or changes the other.
	/// </summary>
	public int customersThisRun;
	public int customersBoughtThisRun;
	
	
	/// <summary>
	/// Same three-list layout as the sold-item lists, kept aligned by RegisterThiefRobbery.
	/// </summary>
	public List<ItemMaster> robbedItemsThisRun = new List<ItemMaster>();
	public List<int> robbedItemsQuantityThisRun = new List<int>();
	public List<int> robbedItemsPriceThisRun = new List<int>();
	public int thievesThisRun;

	/// <summary>
	/// questRewardItem and questReward hold only the latest reward, while questRewardsThisRun sums
	/// every reward amount of the run.
	/// </summary>
	public ItemMaster questRewardItem;
	public Quest questReward;
	public int questRewardsThisRun;

	/// <summary>
	/// With the Register methods below, an item sits in at most one of these four lists, the one
	/// for its latest popularity change.
	/// </summary>
	public List<ItemMaster> popularityDescendedToLow = new List<ItemMaster>();
	public List<ItemMaster> popularityDescendedToNeutral = new List<ItemMaster>();
	public List<ItemMaster> popularityAscendedToNeutral = new List<ItemMaster>();
	public List<ItemMaster> popularityAscendedToPopular = new List<ItemMaster>();
	
	// Functions
	
	public void ResetDungeonThisRunStatistics ()
	{
		// Only per-run dungeon fields are zeroed here; all-time totals, the Will counters and the
		// shop statistics are left unchanged.
		chestsOpenedThisRun         = 0;
		woodenChestsOpenedThisRun   = 0;
		ironChestsOpenedThisRun     = 0;
		goldChestsOpenedThisRun     = 0;
		purpleChestsOpenedThisRun   = 0;
		bossChestsOpenedThisRun     = 0;
		
		enemiesKilledThisRun        = 0;
		woodMimicKilledThisRun      = 0;
		ironMimicKilledThisRun      = 0;
		goldMimicKilledThisRun      = 0;
		golemSlimeKilledThisRun     = 0;
		golemBabySlimeKilledThisRun = 0;
		forestSlimeKilledThisRun    = 0;
		forestBabySlimeKilledThisRun= 0;
		desertSlimeKilledThisRun    = 0;
		desertBabySlimeKilledThisRun= 0;
		techSlimeKilledThisRun      = 0;
		techBabySlimeKilledThisRun  = 0;
		
		flyingKamikazesKilledThisRun       = 0;
		golemTanglesKilledThisRun          = 0;
		golemHeadsKilledThisRun            = 0;
		golemButlersKilledThisRun          = 0;
		golemSoldiersKilledThisRun         = 0;
		flyingRepairGolemsKilledThisRun    = 0;
		golemKamikazesKilledThisRun        = 0;
		golemHermitsKilledThisRun          = 0;
		golemTurretsKilledThisRun          = 0;
		golemSlimeTrapsKilledThisRun       = 0;
		golemKingsKilledThisRun            = 0;
		
		venomousTanglesKilledThisRun       = 0;
		sporeBushesKilledThisRun 		   = 0;
		bladeTreeSproutsKilledThisRun      = 0;
		windTreeSproutsKilledThisRun       = 0;
		forestTanglesKilledThisRun         = 0;
		fruitTurretsKilledThisRun          = 0;
		spinningMushroomsKilledThisRun     = 0;
		forestSeedersKilledThisRun         = 0;
		forestLandscaperKilledThisRun      = 0;
		carnivorousMutaesKilledThisRun     = 0;
		
		bardPuppetsKilledThisRun           = 0;
		clothTanglesKilledThisRun          = 0;
		najaKilledThisRun                  = 0;
		firePuppetKilledThisRun            = 0;
		katamarisKilledThisRun             = 0;
		lavaCatapultsKilledThisRun         = 0;
		magicianPuppetsKilledThisRun       = 0;
		motherGolemsKilledThisRun          = 0;
		patrolGolemsKilledThisRun          = 0;
		
		deathGeneratorsKilledThisRun       = 0;
		electricPostsKilledThisRun         = 0;
		rechargersKilledThisRun            = 0;
		repairDronesKilledThisRun          = 0;
		teslaTanglesKilledThisRun          = 0;
		techTurretKilledThisRun            = 0;
		graafGeneratorKilledThisRun        = 0;
		teslaBossesKilledThisRun           = 0;
		
		// The boss run counters are zeroed here too, so a new run starts counting them from zero
		// while their all-time totals keep growing.
		golemWarriorKilledThisRun          = 0;
		
		fuitTreesKilledThisRun             = 0;
		fireRhombusKilledThisRun           = 0;
		
		oscillatorKilledThisRun            = 0;
		
		golemWarriorCorruptedKilledThisRun  = 0;
		corruptedFuitTreesKilledThisRun     = 0;
		fireRhombusCorruptedKilledThisRun   = 0;
		oscillatorCorruptedKilledThisRun    = 0;
		

		gasSuitsKilledThisRun               = 0;
		giantSlimesKilledThisRun            = 0;
		bigSlimesKilledThisRun            = 0;
		normalSlimesKilledThisRun           = 0;
		vineFlowersKilledThisRun            = 0;
		ghostsKilledThisRun                 = 0;
		dimensionalWormsKilledThisRun       = 0;
		boomerangSkeletonKilledThisRun      = 0;
		explosiveArmedRobotKilledThisRun    = 0;
		doubleWeaponSkeletonKilledThisRun   = 0;
		dimensionalWizardKilledThisRun      = 0;
		spikeChainsKilledThisRun            = 0;
	}
	
	/// <summary>
	/// Private helper that each typed chest method calls first, so the overall and typed counters
	/// rise together.
	/// </summary>
	void RegisterChestOpened()
	{
		totalChestsOpened++;
		chestsOpenedThisRun++;
	}
	
	/// <summary>
	/// Example: one wooden chest then two gold chests give totalChestsOpened 3,
	/// totalWoodenChestsOpened 1 and totalGoldChestsOpened 2, with the same figures in the run
	/// counters.
	/// </summary>
	public void RegisterWoodenChestOpened()
	{
		RegisterChestOpened();
		totalWoodenChestsOpened++;
		woodenChestsOpenedThisRun++;
	}

	public void RegisterIronChestOpened()
	{
		RegisterChestOpened();
		totalIronChestsOpened++;
		ironChestsOpenedThisRun++;
	}

	public void RegisterGoldChestOpened()
	{
		RegisterChestOpened();
		totalGoldChestsOpened++;
		goldChestsOpenedThisRun++;
	}

	public void RegisterPurpleChestOpened()
	{
		RegisterChestOpened();
		totalPurpleChestsOpened++;
		purpleChestsOpenedThisRun++;
	}

	public void RegisterBossChestOpened()
	{
		RegisterChestOpened();
		totalBossChestsOpened++;
		bossChestsOpenedThisRun++;
	}

	/// <summary>
	/// Public base step for every enemy death method below. Calling it alone raises the overall
	/// counts without crediting any enemy kind.
	/// </summary>
	public void RegisterEnemyDeath()
	{
		totalEnemiesKilled++;
		enemiesKilledThisRun++;
	}
	
	/// <summary>
	/// Each method of this form first raises the overall pair through RegisterEnemyDeath, then its
	/// own run counter and all-time total.
	/// </summary>
	public void RegisterGolemSlimeDeath()
	{
		RegisterEnemyDeath();
		golemSlimeKilledThisRun++;
		totalGolemSlimesKilled++;
	}

	public void RegisterGolemBabySlimeDeath()
	{
		RegisterEnemyDeath();
		golemBabySlimeKilledThisRun++;
		totalGolemBabySlimeKilled++;
	}

	public void RegisterForestSlimeDeath()
	{
		RegisterEnemyDeath();
		forestSlimeKilledThisRun++;
		totalForestSlimesKilled++;
	}

	public void RegisterForestBabySlimeDeath()
	{
		RegisterEnemyDeath();
		forestBabySlimeKilledThisRun++;
		totalForestBabySlimeKilled++;
	}

	public void RegisterDesertSlimeDeath()
	{
		RegisterEnemyDeath();
		desertSlimeKilledThisRun++;
		totalDesertSlimesKilled++;
	}

	public void RegisterDesertBabySlimeDeath()
	{
		RegisterEnemyDeath();
		desertBabySlimeKilledThisRun++;
		totalDesertBabySlimeKilled++;
	}

	public void RegisterTechSlimeDeath()
	{
		RegisterEnemyDeath();
		techSlimeKilledThisRun++;
		totalTechSlimesKilled++;
	}

	public void RegisterTechBabySlimeDeath()
	{
		RegisterEnemyDeath();
		techBabySlimeKilledThisRun++;
		totalTechBabySlimeKilled++;
	}

	public void RegisterWoodMimicDeath()
	{
		RegisterEnemyDeath();
		woodMimicKilledThisRun++;
		totalWoodMimicKilled++;
	}

	public void RegisterIronMimicDeath()
	{
		RegisterEnemyDeath();
		ironMimicKilledThisRun++;
		totalIronMimicKilled++;
	}

	public void RegisterGoldMimicDeath()
	{
		RegisterEnemyDeath();
		goldMimicKilledThisRun++;
		totalGoldMimicKilled++;
	}

	public void RegisterGolemTangleDeath()
	{
		RegisterEnemyDeath();
		golemTanglesKilledThisRun++;
		totalGolemTanglesKilled++;
	}

	/// <summary>
	/// Only the overall counters and the run counter rise, because this enemy has no all-time
	/// field.
	/// </summary>
	public void RegisterFlyingKamikazeDeath()
	{
		RegisterEnemyDeath();
		flyingKamikazesKilledThisRun++;
	}

	public void RegisterGolemHeadDeath()
	{
		RegisterEnemyDeath();
		golemHeadsKilledThisRun++;
		totalGolemHeadsKilled++;
	}

	public void RegisterGolemButlerDeath()
	{
		RegisterEnemyDeath();
		golemButlersKilledThisRun++;
		totalGolemButlersKilled++;
	}

	public void RegisterGolemSoldierDeath()
	{
		RegisterEnemyDeath();
		golemSoldiersKilledThisRun++;
		totalGolemSoldiersKilled++;
	}

	public void RegisterFlyingRepairGolemDeath()
	{
		RegisterEnemyDeath();
		flyingRepairGolemsKilledThisRun++;
		totalFlyingRepairGolemsKilled++;
	}

	public void RegisterGolemKamikazeDeath()
	{
		RegisterEnemyDeath();
		golemKamikazesKilledThisRun++;
		totalGolemKamikazesKilled++;
	}

	public void RegisterGolemHermitDeath()
	{
		RegisterEnemyDeath();
		golemHermitsKilledThisRun++;
		totalGolemHermitsKilled++;
	}

	public void RegisterGolemTurretDeath()
	{
		RegisterEnemyDeath();
		golemTurretsKilledThisRun++;
		totalGolemTurretsKilled++;
	}

	public void RegisterGolemSlimeTrapDeath()
	{
		RegisterEnemyDeath();
		golemSlimeTrapsKilledThisRun++;
		totalGolemSlimeTrapsKilled++;
	}

	public void RegisterGolemKingDeath()
	{
		RegisterEnemyDeath();
		golemKingsKilledThisRun++;
		totalGolemKingsKilled++;
	}

	/// <summary>
	/// totalGolemWarriorsKilled is private, so this method is the only way the all-time count
	/// changes.
	/// </summary>
	public void RegisterGolemWarriorDeath()
	{
		RegisterEnemyDeath();
		golemWarriorKilledThisRun++;
		totalGolemWarriorsKilled++;
		// Besides the local counters, adds 1, as a float, to a named stat in the platform
		// achievements system on every kill.
		EvsaLin.Platforms.Platform.Achievements.AddToStatValue("GOLEM_WARRIOR_DEFEATS_NUM", 1f);
	}

	public void RegisterGolemWarriorCorruptedDeath()
	{
		RegisterEnemyDeath();
		golemWarriorCorruptedKilledThisRun++;
		totalGolemWarriorsCorruptedKilled++;
		// Same pattern as the uncorrupted warrior, but with a separate local counter and a
		// separate platform stat.
		EvsaLin.Platforms.Platform.Achievements.AddToStatValue("CORRUPTED_GOLEM_WARRIOR_DEFEATS_NUM", 1f);
	}

	public void RegisterVenomousTangleDeath()
	{
		RegisterEnemyDeath();
		venomousTanglesKilledThisRun++;
		totalVenomousTanglesKilled++;
	}

	public void RegisterSporeBushDeath()
	{
		RegisterEnemyDeath();
		sporeBushesKilledThisRun++;
		totalSporeBushesKilled++;
	}

	public void RegisterBladeTreeSproutDeath()
	{
		RegisterEnemyDeath();
		bladeTreeSproutsKilledThisRun++;
		totalBladeTreeSproutsKilled++;
	}

	public void RegisterWindTreeSproutDeath()
	{
		RegisterEnemyDeath();
		windTreeSproutsKilledThisRun++;
		totalWindTreeSproutKilled++;
	}

	public void RegisterForestTangleDeath()
	{
		RegisterEnemyDeath();
		forestTanglesKilledThisRun++;
		totalForestTanglesKilled++;
	}

	public void RegisterFruitTurretDeath()
	{
		RegisterEnemyDeath();
		fruitTurretsKilledThisRun++;
		totalFruitTurretsKilled++;
	}

	public void RegisterSpinningMushroomDeath()
	{
		RegisterEnemyDeath();
		spinningMushroomsKilledThisRun++;
		totalSpinningMushroomsKilled++;
	}

	public void RegisterForestSeederDeath()
	{
		RegisterEnemyDeath();
		forestSeedersKilledThisRun++;
		totalForestSeedersKilled++;
	}

	public void RegisterForestLandscaperDeath()
	{
		RegisterEnemyDeath();
		forestLandscaperKilledThisRun++;
		totalForestLandscaperKilled++;
	}

	public void RegisterCarnivorousMutaeDeath()
	{
		RegisterEnemyDeath();
		carnivorousMutaesKilledThisRun++;
		totalCarnivorousMutaesKilled++;
	}

	/// <summary>
	/// The run counter here is fuitTreesKilledThisRun, spelled as declared, and it pairs with the
	/// private totalFruitTreesKilled.
	/// </summary>
	public void RegisterFruitTreeDeath()
	{
		RegisterEnemyDeath();
		fuitTreesKilledThisRun++;
		totalFruitTreesKilled++;
		// Each fruit tree kill also adds 1 to a platform stat, as the warrior deaths do.
		EvsaLin.Platforms.Platform.Achievements.AddToStatValue("MAVU_TREE_DEFEATS_NUM", 1f);
	}

	public void RegisterCorruptedFruitTreeDeath()
	{
		RegisterEnemyDeath();
		corruptedFuitTreesKilledThisRun++;
		totalCorruptedFruitTreesKilled++;
		EvsaLin.Platforms.Platform.Achievements.AddToStatValue("CORRUPTED_MAVU_TREE_DEFEATS_NUM", 1f);
	}
	
	// Will Deaths 

	public void RegisterWillDeathByTangle()
	{
		// Each Will death method raises totalWillDeaths and one cause counter by one; example: two
		// tangle deaths and one golem head death give totalWillDeaths 3, tangleKilledWill 2 and
		// golemHeadsKilledWill 1.
		totalWillDeaths++;
		tangleKilledWill++;
	}

	public void RegisterWillDeathByGolemHead()
	{
		totalWillDeaths++;
		golemHeadsKilledWill++;
	}

	public void RegisterWillDeathByGolemButler()
	{
		totalWillDeaths++;
		golemButlersKilledWill++;
	}

	public void RegisterWillDeathByGolemSoldier()
	{
		totalWillDeaths++;
		golemSoldiersKilledWill++;
	}

	public void RegisterWillDeathByFlyingRepairGolem()
	{
		totalWillDeaths++;
		flyingRepairGolemsKilledWill++;
	}

	public void RegisterWillDeathByGolemKamikaze()
	{
		totalWillDeaths++;
		golemKamikazesKilledWill++;
	}

	public void RegisterWillDeathByGolemHermit()
	{
		totalWillDeaths++;
		golemHermitsKilledWill++;
	}

	public void RegisterWillDeathByGolemTurret()
	{
		totalWillDeaths++;
		golemTurretsKilledWill++;
	}

	public void RegisterWillDeathByGolemSlimeTrap()
	{
		totalWillDeaths++;
		golemSlimeTrapsKilledWill++;
	}

	public void RegisterWillDeathByVenomousTangle()
	{
		totalWillDeaths++;
		venomousTangleKilledWill++;
	}

	public void RegisterWillDeathBySporeBush()
	{
		totalWillDeaths++;
		sporeBushesKilledWill++;
	}

	public void RegisterWillDeathByBladeTreeSprout()
	{
		totalWillDeaths++;
		bladeTreeSproutsKilledWill++;
	}

	public void RegisterWillDeathByWindTreeSprout()
	{
		totalWillDeaths++;
		windTreeSproutsKilledWill++;
	}

	public void RegisterWillDeathByForestTangle()
	{
		totalWillDeaths++;
		forestTanglesKilledWill++;
	}

	public void RegisterWillDeathByFruitTurret()
	{
		totalWillDeaths++;
		fruitTurretsKilledWill++;
	}

	public void RegisterWillDeathBySpinningMushroom()
	{
		totalWillDeaths++;
		spinningMushroomsKilledWill++;
	}
	
	public void RegisterForestSeedersDeath()
	{
		RegisterEnemyDeath();
		forestSeedersKilledThisRun++;
	}

    public void RegisterBardPuppetsDeath()
	{
		RegisterEnemyDeath();
		bardPuppetsKilledThisRun++;
		totalBardPuppetsKilled++;
	}

    public void RegisterClothTanglesDeath()
	{
		RegisterEnemyDeath();
		clothTanglesKilledThisRun++;
		totalClothTanglesKilled++;
	}

    public void RegisterNajaDeath()
	{
		RegisterEnemyDeath();
		najaKilledThisRun++;
		totalNajaKilled++;
	}

    public void RegisterFirePuppetDeath()
	{
		RegisterEnemyDeath();
		firePuppetKilledThisRun++;
		totalFirePuppetKilled++;
	}

    public void RegisterKatamarisDeath()
	{
		RegisterEnemyDeath();
		katamarisKilledThisRun++;
		totalKatamarisKilled++;
	}

    public void RegisterLavaCatapultsDeath()
	{
		RegisterEnemyDeath();
		lavaCatapultsKilledThisRun++;
		totalLavaCatapultsKilled++;
	}

    public void RegisterMagicianPuppetsDeath()
	{
		RegisterEnemyDeath();
		magicianPuppetsKilledThisRun++;
		totalMagicianPuppetsKilled++;
	}

    public void RegisterMotherGolemsDeath()
	{
		RegisterEnemyDeath();
		motherGolemsKilledThisRun++;
		totalMotherGolemsKilled++;
	}

    public void RegisterPatrolGolemsDeath()
	{
		RegisterEnemyDeath();
		patrolGolemsKilledThisRun++;
		totalPatrolGolemsKilled++;
	}

    /// <summary>
    /// The run counter fireRhombusKilledThisRun and the private total totalHexasKilled count the
    /// same kills under different names.
    /// </summary>
    public void RegisterHexaDeath()
	{
		RegisterEnemyDeath();
		fireRhombusKilledThisRun++;
		totalHexasKilled++;
		EvsaLin.Platforms.Platform.Achievements.AddToStatValue("HEXA_DEFEATS_NUM", 1f);
	}

    public void RegisterHexaCorruptedDeath()
	{
		RegisterEnemyDeath();
		// Counts into fireRhombusCorruptedKilledThisRun and the private totalHexasCorruptedKilled,
		// then adds 1 to its own platform stat.
		fireRhombusCorruptedKilledThisRun++;
		totalHexasCorruptedKilled++;
		EvsaLin.Platforms.Platform.Achievements.AddToStatValue("CORRUPTED_HEXA_DEFEATS_NUM", 1f);
	}
	
    public void RegisterDeathGeneratorsDeath()
	{
		RegisterEnemyDeath();
		deathGeneratorsKilledThisRun++;
		totalDeathGeneratorsKilled++;
	}

    public void RegisterElectricPostsDeath()
	{
		RegisterEnemyDeath();
		electricPostsKilledThisRun++;
		totalElectricPostsKilled++;
	}

    public void RegisterRechargersDeath()
	{
		RegisterEnemyDeath();
		rechargersKilledThisRun++;
		totalRechargersKilled++;
	}

    public void RegisterRepairDronesDeath()
	{
		RegisterEnemyDeath();
		repairDronesKilledThisRun++;
		totalRepairDronesKilled++;
	}

    public void RegisterTelsaTanglesDeath()
	{
		RegisterEnemyDeath();
		teslaTanglesKilledThisRun++;
		totalTeslaTanglesKilled++;
	}

    /// <summary>
    /// This method updates the techTurret fields, not fields with Tesla in their name.
    /// </summary>
    public void RegisterTeslaTurretDeath()
	{
		RegisterEnemyDeath();
		techTurretKilledThisRun++;
		totalTechTurretKilled++;
	}

    public void RegisterGraafGeneratorDeath()
	{
		RegisterEnemyDeath();
		graafGeneratorKilledThisRun++;
		totalGraafGeneratorKilled++;
	}

    public void RegisterTeslaBossesDeath()
	{
		RegisterEnemyDeath();
		teslaBossesKilledThisRun++;
		totalTeslaBossesKilled++;
	}

    public void RegisterOscillatorDeath()
	{
		RegisterEnemyDeath();
		oscillatorKilledThisRun++;
		totalOscillatorsKilled++;
		
		// Runs after the local counters rise, so the local counts change even when the platform
		// call itself does nothing.
		EvsaLin.Platforms.Platform.Achievements.AddToStatValue("OSCILLATOR_DEFEATS_NUM", 1f);
	}

    public void RegisterOscillatorCorruptedDeath()
	{
		RegisterEnemyDeath();
		oscillatorCorruptedKilledThisRun++;
		totalCorruptedOscillatorsKilled++;
		
		EvsaLin.Platforms.Platform.Achievements.AddToStatValue("CORRUPTED_OSCILLATOR_DEFEATS_NUM", 1f);
	}
	/////////Wanderer DLC///////
    public void RegisterGasSuitDeath()
	{
		// One of only two methods in this group that also raise an all-time kind total, here
		// totalGasSuitsKilled.
		RegisterEnemyDeath();
		totalGasSuitsKilled++;
		gasSuitsKilledThisRun++;
	}

    /// <summary>
    /// Only RegisterEnemyDeath and the run counter change; the kill survives the next dungeon reset
    /// only inside totalEnemiesKilled.
    /// </summary>
    public void RegisterGiantSlimeDeath()
	{
		RegisterEnemyDeath();
		giantSlimesKilledThisRun++;
	}

    public void RegisterBigSlimeDeath()
	{
		RegisterEnemyDeath();
		bigSlimesKilledThisRun++;
	}

    public void RegisterNormalSlimeDeath()
	{
		RegisterEnemyDeath();
		normalSlimesKilledThisRun++;
	}

    public void RegisterVineFlowerDeath()
	{
		RegisterEnemyDeath();
		vineFlowersKilledThisRun++;
	}

    public void RegisterGhostDeath()
	{
		RegisterEnemyDeath();
		ghostsKilledThisRun++;
	}

    public void RegisterDimensionalWormDeath()
	{
		RegisterEnemyDeath();
		dimensionalWormsKilledThisRun++;
	}

    /// <summary>
    /// Counts a kill even though the method name lacks the Death suffix used elsewhere;
    /// RegisterExplosiveArmedRobot below does the same.
    /// </summary>
    public void RegisterBoomerangSkeleton()
	{
		RegisterEnemyDeath();
		boomerangSkeletonKilledThisRun++;
	}

    public void RegisterExplosiveArmedRobot()
	{
		RegisterEnemyDeath();
		explosiveArmedRobotKilledThisRun++;
	}

    public void RegisterDoubleWeaponSkeletonDeath()
	{
		RegisterEnemyDeath();
		doubleWeaponSkeletonKilledThisRun++;
	}

    public void RegisterDimensionalWizardDeath()
	{
		RegisterEnemyDeath();
		dimensionalWizardKilledThisRun++;
	}

    public void RegisterSpikeChainDeath()
	{
		RegisterEnemyDeath();
		// Raises totalSpikeChainsKilled, declared under the Wanderer header of the Will section,
		// along with the run counter.
		totalSpikeChainsKilled++;
		spikeChainsKilledThisRun++;
		
	}
    /////////Wanderer DLC///////

    // Shop Functions

    public void ResetShopThisRunStatistics ()
	{
		// Every shop field is cleared here, including the parallel lists, the gold sums and the
		// quest reward fields; the dungeon counters are untouched.
		itemsSoldThisRun.Clear();
		itemsSoldQuantityThisRun.Clear();
		itemsSoldPriceThisRun.Clear();

		salesBoxItemsSoldThisRun.Clear();
		totalSalesBoxGoldThisRun = 0;
		
		helperItemsSoldThisRun.Clear();
		totalHelperGoldThisRun = 0;
		
		customersThisRun = 0;
		customersBoughtThisRun = 0;
		
		robbedItemsThisRun.Clear();
		robbedItemsQuantityThisRun.Clear();
		robbedItemsPriceThisRun.Clear();
		thievesThisRun = 0;
		
		// The quest and item are set back to null here, so after a reset they stay null until
		// RegisterQuestReward runs again.
		questRewardItem = null;
		questReward = null;
		questRewardsThisRun = 0;
		
		popularityDescendedToLow.Clear();
		popularityDescendedToNeutral.Clear();
		popularityAscendedToNeutral.Clear();
		popularityAscendedToPopular.Clear();

	}
	
	public void RegisterItemSell (ItemMaster master, int quantity, int price)
	{
		// Looks for an earlier entry for the same item with ==, so repeat sales of one item share
		// one slot in the three lists.
		int index = itemsSoldThisRun.FindIndex(x => x == master);
		
		if (index != -1) 
		{
			// Both values are added, so the price list holds the sum of every price passed.
			// Example: item A sold with quantity 2 and price 30, then quantity 1 and price 15,
			// leaves quantity 3 and price 45 at A's index.
			itemsSoldQuantityThisRun[index] += quantity;
			itemsSoldPriceThisRun[index] += price;
		}
		else
		{
			// The three Adds must stay together so the lists keep the same length and matching
			// indices.
			itemsSoldThisRun.Add(master);
			itemsSoldQuantityThisRun.Add(quantity);
			itemsSoldPriceThisRun.Add(price);
		}
	}
	
	/// <summary>
	/// Appends one item and adds its gold to the run sum; a repeated item gets a new entry rather
	/// than a merged one.
	/// </summary>
	public void RegisterSalesBoxSell (ItemMaster master, int gold)
	{
		salesBoxItemsSoldThisRun.Add(master);
		totalSalesBoxGoldThisRun += gold;
	}
	
	/// <summary>
	/// List overload: appends every element in order and adds the gold once for the whole batch.
	/// </summary>
	public void RegisterSalesBoxSell (List<ItemMaster> master, int gold)
	{
		salesBoxItemsSoldThisRun.AddRange(master);
		totalSalesBoxGoldThisRun += gold;
	}
	
	public void RegisterHelperSell (List<ItemMaster> master, int gold)
	{
		// Example of the pass below: stored [A, B] plus a batch [A, C] gives [A, B, A, C];
		// scanning from the end keeps C, the second A and B, then drops the first A because its
		// last index is 2, not 0, which leaves [B, A, C].
		helperItemsSoldThisRun.AddRange(master);
		// The loop keeps only the last copy of each item. Whatever it leaves, the gold below replaces
		// the stored total rather than adding to it, so callers pass the helper's gold for the whole
		// run so far, not the amount for this batch.
		for (int i = helperItemsSoldThisRun.Count - 1; i >= 0; i--) // to eliminate sale doublings
			if (helperItemsSoldThisRun.LastIndexOf(helperItemsSoldThisRun[i]) != i) helperItemsSoldThisRun.RemoveAt(i);
		totalHelperGoldThisRun = gold;
	}
		
	
	/// <summary>
	/// Raised once per customer who enters.
	/// </summary>
	public void RegisterCustomerEnter ()
	{
		customersThisRun++;
	}
	
	/// <summary>
	/// Raised separately from RegisterCustomerEnter, so the ratio of the two counts depends on
	/// callers pairing the two calls.
	/// </summary>
	public void RegisterCustomerBuy ()
	{
		customersBoughtThisRun++;
	}
	
	public void RegisterThiefRobbery (ItemMaster master, int quantity, int price)
	{
		// Same merge-or-append logic as RegisterItemSell, applied to the robbed-item lists.
		int index = robbedItemsThisRun.FindIndex(x => x == master);
		
		if (index != -1) 
		{
			// Sums for an item robbed before; example: quantity 1 at price 20, then quantity 2 at
			// price 40, leaves quantity 3 and price 60.
			robbedItemsQuantityThisRun[index] += quantity;
			robbedItemsPriceThisRun[index] += price;
		}
		else
		{
			robbedItemsThisRun.Add(master);
			robbedItemsQuantityThisRun.Add(quantity);
			robbedItemsPriceThisRun.Add(price);
		}
	}

	/// <summary>
	/// Counts thieves apart from robbed items, so a thief who takes nothing can still be counted.
	/// </summary>
	public void RegisterThief ()
	{
		thievesThisRun++;
	}
	
	/// <summary>
	/// The quest and item are overwritten while the reward is summed; example: rewards of 50 then
	/// 30 leave questRewardsThisRun 80 and point questReward at the second quest.
	/// </summary>
	public void RegisterQuestReward (Quest quest, ItemMaster item, int reward)
	{
		questReward = quest;
		questRewardItem = item;
		questRewardsThisRun += reward;
	}
	
	public void RegisterPopulatityDescendedToLow (ItemMaster master)
	{
		// The Contains check stops the same item from being listed twice in one list.
		if (popularityDescendedToLow.Contains(master) == false) 
		{
			popularityDescendedToLow.Add(master);
		}
		// Removing the item from the other three lists keeps it in only one popularity list;
		// List.Remove does nothing when the item is absent.
		popularityDescendedToNeutral.Remove(master);
		popularityAscendedToNeutral.Remove(master);
		popularityAscendedToPopular.Remove(master);
	}
	
	/// <summary>
	/// Same move as the method above, with the neutral-from-above list as the target; example: an
	/// item first marked low and then this ends up only in popularityDescendedToNeutral.
	/// </summary>
	public void RegisterPopularityDescendedToNeutral (ItemMaster master)
	{
		if (popularityDescendedToNeutral.Contains(master) == false) 
		{
			popularityDescendedToNeutral.Add(master);
		}
		popularityDescendedToLow.Remove(master);
		popularityAscendedToNeutral.Remove(master);
		popularityAscendedToPopular.Remove(master);
	}
	
	public void RegisterPopularityAscendedToNeutral (ItemMaster master)
	{
		// Adds to the list for rising to neutral, unless the item is already there.
		if (popularityAscendedToNeutral.Contains(master) == false) 
		{
			popularityAscendedToNeutral.Add(master);
		}
		// An item that fell to low earlier and now rises to neutral leaves
		// popularityDescendedToLow here.
		popularityDescendedToLow.Remove(master);
		popularityDescendedToNeutral.Remove(master);
		popularityAscendedToPopular.Remove(master);
	}
	
	public void RegisterPopularityAscendedToPopular (ItemMaster master)
	{
		// Adds to the popular list, unless the item is already there.
		if (popularityAscendedToPopular.Contains(master) == false) 
		{
			popularityAscendedToPopular.Add(master);
		}
		// Clears the item from the three other lists, so only its latest change in the run stays
		// recorded.
		popularityDescendedToLow.Remove(master);
		popularityDescendedToNeutral.Remove(master);
		popularityAscendedToNeutral.Remove(master);
	}
	
}
