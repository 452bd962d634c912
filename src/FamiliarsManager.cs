/*
 * Tracks the current save slot's familiars (which are discovered, which are hatching from eggs and
 * which is equipped) and spawns familiar prefabs into the hero's familiar list. LoadBundle must
 * finish before LoadResources or any spawn method runs, because they all read the bundle that
 * LoadBundle stores in _bundleHandle. Save state lives in GameManager.Instance.currentGameSlot as
 * enum member names stored as strings, which are parsed back to FamiliarBase.Familiars on read.
 * Prefabs are found by the path from GetFamiliarPath, first in the familiars bundle and then in
 * each loaded DLC bundle. GUI slot data is searched in the built-in resources first and then in
 * DLC controllers.
 */
using EvsaLin;
using EvsaLin.Resources;
using EvsaLin.Platforms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Moonlighter.DLC;


public static class FamiliarsManager
{
     /// <summary>
     /// Set by LoadBundle and read by LoadResources, SpawnEquippedFamiliar and AddFamiliar, so it
     /// must be assigned and finished loading before any of them runs.
     /// </summary>
     static BundleHandle _bundleHandle;

    /// <summary>
    /// Egg item names looked up by the integer value of FamiliarBase.Familiars: the entry at index
    /// i is taken as the egg for the enum member whose value is i. GetEggItem,
    /// GetFamiliarFromEggName and GetFamiliarEggNameFromFamiliar all rely on this positional match.
    /// </summary>
    public static readonly string[] eggNames = {
        "EggGolemTurret",
        "EggGolemFlyingRepair", 
        "EggBladeTree", 
        "EggWindTree", 
        "EggDancerPuppet", 
        "EggMotherGolem", 
        "EggRecharger", 
        "EggGraafGenerator", 
        "EggWoodMimic", 
        "EggBabySlimeGolem", 
        "EggBabySlimeForest",
        "EggBabySlimeDesert", 
        "EggBabySlimeTesla",
        "EggSpikeChain",
        "EggGassuit"
    };

    /// <summary>
    /// Built-in GUI slot resources. LoadResources appends to this list and nothing in this class
    /// clears it; DLC resources are never stored here and are fetched from the controllers on each
    /// query.
    /// </summary>
    static List<FamiliarSlotGUIResources> familiarSlotGUIResources = new List<FamiliarSlotGUIResources>();
    
    /// <summary>
    /// Result of GetEggItem: the familiar an enemy's egg yields, the egg's item record, the kills
    /// counted so far and the number of kills required.
    /// </summary>
    [Serializable]
    public struct SpawnEggInfo
    {
        public FamiliarBase.Familiars familiar;
        public ItemMaster eggMaster;
        public int kills;
        public int requirement;
    }

    /// <summary>
    /// Coroutine that starts the asynchronous load of the "familiars" bundle and yields one frame
    /// at a time until the handle stops reporting that it is loading.
    /// </summary>
    public static IEnumerator LoadBundle()
    {
        _bundleHandle = ResourceController.GetBundle("familiars");
        _bundleHandle.LoadBundleAsync();

        while (_bundleHandle.isLoadingBundle)
            yield return null;
    }

    /// <summary>
    /// Returns the loaded familiars.
    /// </summary>
    public static FamiliarBase.Familiars[] GetLoadedFamiliars()
    {
        // Collects slot entries from the built-in resources first and then from the DLC
        // controllers. Duplicates are not removed, so a familiar listed in both places appears
        // twice in the result.
        List<FamiliarSlotGUIResources.SlotResources> allSlotResources = new List<FamiliarSlotGUIResources.SlotResources>();

        // Built in familiars
        foreach(var guiResources in familiarSlotGUIResources)
            allSlotResources.AddRange(guiResources.familiars);

        // DLC familiars
        List<Moonlighter.DLC.IDLCController> dlcControllers = GameManager.Instance.dlcControllers;
        // FindAll keeps only the controllers that implement the familiars interface, so the
        // following `as` cast never produces null.
        List<IDLCControllerFamiliarsManager> result = dlcControllers.FindAll((x) => x is IDLCControllerFamiliarsManager).ConvertAll((x) => x as IDLCControllerFamiliarsManager);
        foreach (var dlcController in result)
        {
            var resources = dlcController.GetGUIResources();
            // A controller that has no GUI resources returns null and contributes nothing.
            if(resources != null)
                allSlotResources.AddRange(resources.familiars);
        }
        
        // Convert to just the familiars.
        return allSlotResources.ConvertAll(x => x.familiar).ToArray();
    }
    
    /// <summary>
    /// Loads all the resources that should be loaded at the start of a game.
    /// </summary>
    public static IEnumerator LoadResources()
    {   
        // Every load request is created before the first yield, so waiting on them one after
        // another ends only once all of them have completed.
        List<YieldInstruction> bundleHandles = new List<YieldInstruction>();

        // Familiars
        UnityEngine.AssetBundleRequest[] resources;
        // If no asset in the bundle contains "GUIResources", a null result becomes an empty array,
        // and both loops below then do nothing.
        resources = AssetBundleUtils.LoadAllAssetAsyncContaining<FamiliarSlotGUIResources>(_bundleHandle.bundle, "GUIResources") ?? new UnityEngine.AssetBundleRequest[0];
        bundleHandles.AddRange(resources);

        // Wait for all the requests to finish.
        foreach (var handle in bundleHandles)
            yield return handle;

        foreach (var resource in resources)
        {
            FamiliarSlotGUIResources slotResources = resource.asset as FamiliarSlotGUIResources;
            // Unity's bool conversion on an Object is false both for a failed `as` cast and for a
            // destroyed asset; such entries are logged and skipped instead of being added.
            if (!slotResources)
            {
                Debug.LogError("Resource is invalid.");
                continue;
            }

            familiarSlotGUIResources.Add(slotResources);
        }
    }

    /// <summary>
    /// Records the familiar's name as discovered, then re-reads the discovered list to grant
    /// achievements. The achievements are requested again on every call, even if they were granted
    /// before.
    /// </summary>
    public static void UnlockFamiliar(FamiliarBase.Familiars familiar)
    {
        GameManager.Instance.currentGameSlot.familiarsDiscovered.AddUnique(familiar.ToString());

        // AddUnique has just put this familiar in the list, so the count is at least 1 and
        // FIRST_COMPANION is requested on every unlock.
        int numUnlockedFamiliars = GetUnlockedFamiliars().Count;

        // Unlock first familiar achievement.
        if (numUnlockedFamiliars >= 1)
        {
            Platform.Achievements.UnlockAchievement("FIRST_COMPANION");
        }

        // Base game familiars. DLC is optional.
        var nonDLCFamiliars = new FamiliarBase.Familiars[] 
        { FamiliarBase.Familiars.DESERT_DANCER_PUPPET, FamiliarBase.Familiars.DESERT_MOTHER_GOLEM, FamiliarBase.Familiars.FOREST_BLADE_TREE, FamiliarBase.Familiars.FOREST_WIND_TREE, FamiliarBase.Familiars.GOLEM_FLYING_REPAIR, FamiliarBase.Familiars.GOLEM_TURRET, FamiliarBase.Familiars.TESLA_GRAAF_GENERATOR, FamiliarBase.Familiars.TESLA_RECHARGER, FamiliarBase.Familiars.WOOD_MIMIC, FamiliarBase.Familiars.BABY_SLIME_DESERT, FamiliarBase.Familiars.BABY_SLIME_FOREST, FamiliarBase.Familiars.BABY_SLIME_GOLEM, FamiliarBase.Familiars.BABY_SLIME_TESLA }.ToList();

        // Counts how many of the 13 base-game familiars listed above are discovered.
        // ALL_COMPANIONS is granted only when the count reaches all 13; for example, 12 of 13
        // grants nothing.
        var numUnlockedFamiliarsFromBase = GetUnlockedFamiliars().FindAll((x) => nonDLCFamiliars.Contains(x)).Count;

        if (numUnlockedFamiliarsFromBase == nonDLCFamiliars.Count)
        {   
            Platform.Achievements.UnlockAchievement("ALL_COMPANIONS");
        }

        // Wanderer familiars. Only feel like it is fair to give players the achievement if they earned the DLC.
        var dlcStatus = Platform.DLC.GetByName("WANDERER_DLC");
        // The Wanderer check runs only when the platform reports the DLC as valid. Without the
        // DLC, GAS_SUIT and SPIKED_CHAIN count toward no achievement.
        if (dlcStatus != null && dlcStatus.IsValid)
        {
            // DLC
            var wandererFamiliars = new FamiliarBase.Familiars[]
            { FamiliarBase.Familiars.SPIKED_CHAIN, FamiliarBase.Familiars.GAS_SUIT }.ToList();

            var numWandererFamiliarsUnlocked = GetUnlockedFamiliars().FindAll((x) => wandererFamiliars.Contains(x)).Count;

            if (numWandererFamiliarsUnlocked == wandererFamiliars.Count)
            {
                Platform.Achievements.UnlockAchievement("A_BIGGER_FAMILY");
            }
        }
    }

    public static void UnlockAllFamiliars()
    {
        // Unlocks every enum member through UnlockFamiliar, so the achievement checks run once per
        // member, and then requests the two completion achievements directly.
        foreach (FamiliarBase.Familiars familiar in Enum.GetValues(typeof(FamiliarBase.Familiars)))
        {
            UnlockFamiliar(familiar);
        }
        Platform.Achievements.UnlockAchievement("ALL_COMPANIONS");

        var dlcStatus = Platform.DLC.GetByName("WANDERER_DLC");
        if (dlcStatus != null && dlcStatus.IsValid)
        {
            Platform.Achievements.UnlockAchievement("A_BIGGER_FAMILY");
        }
    }

    public static void LockFamiliar(FamiliarBase.Familiars familiar)
    {
        // Changes only the discovered list. An equipped familiar, a hatching egg or a spawned
        // instance of this familiar is left as it is.
        GameManager.Instance.currentGameSlot.familiarsDiscovered.Remove(familiar.ToString());
    }

    public static void LockAllFamiliars()
    {
        // Clears the discovered list only; eggs and the equipped familiar remain in the save slot.
        GameManager.Instance.currentGameSlot.familiarsDiscovered.Clear();
    }

    public static bool IsUnlocked(FamiliarBase.Familiars familiar)
    {
        return (GameManager.Instance.currentGameSlot.familiarsDiscovered.Contains(familiar.ToString()));
    }    

    public static List<FamiliarBase.Familiars> GetUnlockedFamiliars()
    {
        // Enum.Parse here is case-sensitive and throws if any stored name is not a member of
        // FamiliarBase.Familiars, so every entry in familiarsDiscovered must be an exact member
        // name.
        return GameManager.Instance.currentGameSlot.familiarsDiscovered.ConvertAll(x => (FamiliarBase.Familiars)Enum.Parse(typeof(FamiliarBase.Familiars), x));
    }

    /// <summary>
    /// Maps an enemy name to the familiar its egg hatches, that enemy type's kill total from
    /// HeroStatistics, and the kill requirement from Constants. It returns false with a default
    /// spawnEggInfo when the name is null or matches no case.
    /// </summary>
    public static bool GetEggItem(string name, out SpawnEggInfo spawnEggInfo)
    {
        spawnEggInfo = new SpawnEggInfo();

        if (name == null)
            return false;

        switch (name)
        {
            case "GolemTurret":
                spawnEggInfo.familiar = FamiliarBase.Familiars.GOLEM_TURRET;
                spawnEggInfo.kills = HeroStatistics.Instance.totalGolemTurretsKilled;
                // requirement starts at 0 in the new struct, so `+=` simply sets it to the
                // constant.
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredKills");
                break;
            case "FlyingRepairGolem":
                spawnEggInfo.familiar = FamiliarBase.Familiars.GOLEM_FLYING_REPAIR;
                spawnEggInfo.kills = HeroStatistics.Instance.totalFlyingRepairGolemsKilled;
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredKills");
                break;
            case "WindTreeSprout":
                spawnEggInfo.familiar = FamiliarBase.Familiars.FOREST_WIND_TREE;
                spawnEggInfo.kills = HeroStatistics.Instance.totalWindTreeSproutKilled;
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredKills");
                break;
            case "BladeTreeSprout":
                spawnEggInfo.familiar = FamiliarBase.Familiars.FOREST_BLADE_TREE;
                spawnEggInfo.kills = HeroStatistics.Instance.totalBladeTreeSproutsKilled;
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredKills");
                break;
            case "MotherGolem":
                spawnEggInfo.familiar = FamiliarBase.Familiars.DESERT_MOTHER_GOLEM;
                spawnEggInfo.kills = HeroStatistics.Instance.totalMotherGolemsKilled;
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredKills");
                break;
            case "BardPuppet":
                spawnEggInfo.familiar = FamiliarBase.Familiars.DESERT_DANCER_PUPPET;
                spawnEggInfo.kills = HeroStatistics.Instance.totalBardPuppetsKilled;
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredKills");
                break;
            case "GraafGenerator":
                spawnEggInfo.familiar = FamiliarBase.Familiars.TESLA_GRAAF_GENERATOR;
                spawnEggInfo.kills = HeroStatistics.Instance.totalGraafGeneratorKilled;
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredKills");
                break;
            case "Recharger":
                spawnEggInfo.familiar = FamiliarBase.Familiars.TESLA_RECHARGER;
                spawnEggInfo.kills = HeroStatistics.Instance.totalRechargersKilled;
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredKills");
                break;
            // All twelve mimic chest variants give the same WOOD_MIMIC egg.
            case "GolemMimicWoodChest":
            case "GolemMimicIronChest":
            case "GolemMimicGoldChest":
            case "ForestMimicWoodChest":
            case "ForestMimicIronChest":
            case "ForestMimicGoldChest":
            case "DesertMimicWoodChest":
            case "DesertMimicIronChest":
            case "DesertMimicGoldChest":
            case "TechMimicWoodChest":
            case "TechMimicIronChest":
            case "TechMimicGoldChest":
                spawnEggInfo.familiar = FamiliarBase.Familiars.WOOD_MIMIC;
                // Mimic kills are summed across wood, iron and gold kinds and checked against the
                // separate mimic constant. For example, 2 wood + 1 iron + 0 gold gives kills = 3.
                spawnEggInfo.kills = HeroStatistics.Instance.totalWoodMimicKilled;
                spawnEggInfo.kills += HeroStatistics.Instance.totalIronMimicKilled;
                spawnEggInfo.kills += HeroStatistics.Instance.totalGoldMimicKilled;
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredMimicKills");
                break;
            case "GasSuit":
                spawnEggInfo.familiar = FamiliarBase.Familiars.GAS_SUIT;
                spawnEggInfo.kills = HeroStatistics.Instance.totalGasSuitsKilled;
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredKills");
                break;
            case "SpikeChainedArmour":
                spawnEggInfo.familiar = FamiliarBase.Familiars.SPIKED_CHAIN;
                spawnEggInfo.kills = HeroStatistics.Instance.totalSpikeChainsKilled;
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredKills");
                break;
            case "BabySlime":
                spawnEggInfo.familiar = FamiliarBase.Familiars.BABY_SLIME_GOLEM;
                spawnEggInfo.kills = HeroStatistics.Instance.totalGolemBabySlimeKilled;
                // The four baby slime cases use familiarRequiredSlimeKills instead of the general
                // familiarRequiredKills.
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredSlimeKills");
                break;
            case "ForestBabySlime":
                spawnEggInfo.familiar = FamiliarBase.Familiars.BABY_SLIME_FOREST;
                spawnEggInfo.kills = HeroStatistics.Instance.totalForestBabySlimeKilled;
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredSlimeKills");
                break;
            case "DesertBabySlime":
                spawnEggInfo.familiar = FamiliarBase.Familiars.BABY_SLIME_DESERT;
                spawnEggInfo.kills = HeroStatistics.Instance.totalDesertBabySlimeKilled;
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredSlimeKills");
                break;                
            case "TechBabySlime":
                spawnEggInfo.familiar = FamiliarBase.Familiars.BABY_SLIME_TESLA;
                spawnEggInfo.kills = HeroStatistics.Instance.totalTechBabySlimeKilled;
                spawnEggInfo.requirement += Constants.GetInt("familiarRequiredSlimeKills");
                break;
            default:
                return false;
        }

        // Uses the familiar's enum value as an index into eggNames to find the egg item; this runs
        // only on the success path, after a case has set familiar.
        spawnEggInfo.eggMaster = ItemDatabase.GetItemByName(eggNames[(int)spawnEggInfo.familiar]);

        return true;
    }

    /// <summary>
    /// Adds an egg record due on the current total day plus familiarHatchingDays; for example, day
    /// 10 with 3 hatching days is due on day 13, together with the current time of day. It does not
    /// check for an existing egg. CanHatchEgg is the check that combines the unlocked and hatching
    /// states.
    /// </summary>
    public static void StartHatching(FamiliarBase.Familiars familiar)
    {
        int hatchingDays = Constants.GetInt("familiarHatchingDays");

        FamiliarEggSaveInfo hatchingInfo = new FamiliarEggSaveInfo(familiar, MoonlighterCalendar.TotalDays + hatchingDays, TimeManagerV2.Instance.CurrrentDayTime);
        GameManager.Instance.currentGameSlot.familiarEggs.Add(hatchingInfo);
    }

    public static void FinishHatching(FamiliarBase.Familiars familiar)
    {
        // Removes every egg record for this familiar before unlocking it, so IsHatching becomes
        // false and IsUnlocked becomes true in a single step.
        GameManager.Instance.currentGameSlot.familiarEggs.RemoveAll((x) => x.familiar == familiar);
        UnlockFamiliar(familiar);
    }

    public static bool CanHatchEgg(FamiliarBase.Familiars familiar)
    {
        // Hatching is allowed only when the familiar is neither discovered yet nor already in the
        // egg list.
        return !IsUnlocked(familiar) && !IsHatching(familiar);
    }

    public static bool IsHatching(FamiliarBase.Familiars familiar)
    {
        return GameManager.Instance.currentGameSlot.familiarEggs.Exists((x) => x.familiar == familiar);
    }

    public static int GetTotalHatchingCycles(FamiliarBase.Familiars familiar)
    {
        // Counts two cycles per hatching day; for example, 3 days give 6 cycles. The value is the
        // same for every familiar.
        return Constants.GetInt("familiarHatchingDays") * 2;
    }

    public static int GetTotalHatchingDays(FamiliarBase.Familiars familiar)
    {
        return Constants.GetInt("familiarHatchingDays");
    }

    public static int GetRemainingHatchCycles(FamiliarBase.Familiars familiar)
    {
        // Finds the first egg record for this familiar. The remaining count comes from the record
        // itself, and -1 means no egg is hatching.
        var hatchingInfo = GameManager.Instance.currentGameSlot.familiarEggs.Find((x) => x.familiar == familiar);

        if (hatchingInfo != null)
            return hatchingInfo.GetRemainingHatchingCycles();

        return -1;
    }

    public static FamiliarBase.Familiars GetFamiliarFromEggName(string eggName)
    {
        List<String> eggNamesList = new List<string>(eggNames);

        // FindIndex returns -1 for an unknown name. Enum.IsDefined then rejects it, as it also
        // rejects any index with no matching member, and the method falls back to GOLEM_TURRET
        // instead of throwing.
        int familiarIndex = eggNamesList.FindIndex((x) => x == eggName);

        if (Enum.IsDefined(typeof(FamiliarBase.Familiars), familiarIndex))
            return (FamiliarBase.Familiars)familiarIndex;

        return FamiliarBase.Familiars.GOLEM_TURRET;
    }

    public static string GetFamiliarEggNameFromFamiliar(FamiliarBase.Familiars familiar)
    {
        List<String> eggNamesList = new List<string>(eggNames);

        // The list indexer throws ArgumentOutOfRangeException if the enum value is negative or not
        // below the 15 entries in eggNames.
        return eggNamesList[(int)familiar];
    }

    public static void SetEquippedFamiliar(FamiliarBase.Familiars familiar)
    {
        // Stores the enum name as text. IsEquipped and SpawnEquippedFamiliar compare against this
        // exact spelling.
        GameManager.Instance.currentGameSlot.equippedFamiliar = familiar.ToString();
    }

    public static FamiliarBase.Familiars GetFamiliarInSaveSlot()
    {
        // Parses case-insensitively, unlike IsEquipped and SpawnEquippedFamiliar. Enum.Parse
        // throws when the stored text names no member, and IsThereAFamiliarEquipped is the check
        // for whether any name is stored.
        return (FamiliarBase.Familiars)Enum.Parse(typeof(FamiliarBase.Familiars), GameManager.Instance.currentGameSlot.equippedFamiliar, true);
    }

    public static void RemoveEquippedFamiliar()
    {
        // Writes string.Empty, the value IsThereAFamiliarEquipped tests against.
        GameManager.Instance.currentGameSlot.equippedFamiliar = string.Empty;
    }

    public static bool IsEquipped(FamiliarBase.Familiars familiar)
    {       
        // Plain case-sensitive string comparison with the stored name.
        return (familiar.ToString() == GameManager.Instance.currentGameSlot.equippedFamiliar);
    }

    /// <summary>
    /// Spawns the saved familiar only if its stored name is an exact enum member, a HeroMerchant
    /// exists, and the hero has no familiars yet. Because of that last condition, repeated calls
    /// add at most one familiar.
    /// </summary>
    public static void SpawnEquippedFamiliar()
    {
        // Check equipped familiar in save data
        string familiar = GameManager.Instance.currentGameSlot.equippedFamiliar;
        // Enum.IsDefined with a string is case-sensitive, so a name stored in a different case is
        // skipped here without any error.
        if(Enum.IsDefined(typeof(FamiliarBase.Familiars), familiar))
        {           
            // Spawn the chosen familiar once we enter a new dungeon area.
            if(HeroMerchant.Instance != null)
            {
                if(HeroMerchant.Instance.familiars == null || HeroMerchant.Instance.familiars.Count == 0)
                {
                    FamiliarBase.Familiars familiarEnum = (FamiliarBase.Familiars)Enum.Parse(typeof(FamiliarBase.Familiars), familiar);

                    // Looks in the base familiars bundle first, using the asset path built by
                    // GetFamiliarPath.
                    GameObject familiarObject = AssetBundleUtils.LoadAssetContaining<GameObject>(_bundleHandle.bundle, GetFamiliarPath(familiarEnum));

                    if (!familiarObject)
                    {
                        DLCHandle[] loadedDLCs = Platform.DLC.GetLoadedDLCs();
                        // Searches the loaded DLC bundles in order and stops at the first one that
                        // yields the prefab.
                        for (int i = 0; i < loadedDLCs.Length && !familiarObject; i++)
                        {
                            familiarObject = AssetBundleUtils.LoadAssetContaining<GameObject>(loadedDLCs[i].bundle, GetFamiliarPath(familiarEnum));
                        }
                    }

                    if(familiarObject != null)
                    {
                        if(HeroMerchant.Instance.familiars == null)
                            HeroMerchant.Instance.familiars = new List<FamiliarBase>();

                        HeroMerchant.Instance.familiars.Add(GameObject.Instantiate(familiarObject).GetComponent<FamiliarBase>());
                        // Init runs on the last element, which is the instance just added, after
                        // it is already in the hero's list.
                        HeroMerchant.Instance.familiars[HeroMerchant.Instance.familiars.Count - 1].Init();
                    }
                    else
                        Debug.LogError("Couldn't find familiar named: " + familiar);
                }
            }
        }
    }



    /// <summary>
    /// Instantiates a familiar of the given type and adds it to the hero's list, then returns the
    /// new component, or null on any failure. Unlike SpawnEquippedFamiliar, it does not check for
    /// existing familiars, so repeated calls add more instances.
    /// </summary>
    public static FamiliarBase AddFamiliar(FamiliarBase.Familiars familiarType)
    {
        // WOOD_MIMIC is refused with an error and null.
        if(familiarType == FamiliarBase.Familiars.WOOD_MIMIC)
        {
            Debug.LogError("Tried to spawn a mimic using FamiliarsManager.AddFamiliar -  to spawn a mimic use familiars panel flow");
            return null;
        }

      
        // Spawn the chosen familiar once we enter a new dungeon area.
        if (Enum.IsDefined(typeof(FamiliarBase.Familiars), familiarType) && HeroMerchant.Instance != null)
        {
            GameObject familiarObject = AssetBundleUtils.LoadAssetContaining<GameObject>(_bundleHandle.bundle, GetFamiliarPath(familiarType));

            if (!familiarObject)
            {
                DLCHandle[] loadedDLCs = Platform.DLC.GetLoadedDLCs();
                for (int i = 0; i < loadedDLCs.Length && !familiarObject; i++)
                {
                    familiarObject = AssetBundleUtils.LoadAssetContaining<GameObject>(loadedDLCs[i].bundle, GetFamiliarPath(familiarType));
                }
            }

            if (familiarObject != null)
            {
                if (HeroMerchant.Instance.familiars == null)
                    HeroMerchant.Instance.familiars = new List<FamiliarBase>();

                // The instance is kept in retVal so that the same component that was added and
                // initialized is the one returned.
                var retVal = GameObject.Instantiate(familiarObject).GetComponent<FamiliarBase>();

                HeroMerchant.Instance.familiars.Add(retVal);
                HeroMerchant.Instance.familiars[HeroMerchant.Instance.familiars.Count - 1].Init();

                return retVal;
            }
            else
                Debug.LogError("Couldn't find familiar of type: " + familiarType);
        }

        return null;
    }

    /// <summary>
    /// Despawns and removes only the first spawned familiar of the given type; nothing happens if
    /// none matches or the hero or its list is missing.
    /// </summary>
    public static void DespawnRequestedFamiliar(FamiliarBase.Familiars familiarType, bool showTeleportParticles = false)
    {
        if (HeroMerchant.Instance != null && HeroMerchant.Instance.familiars != null)
        {
            var familiars = HeroMerchant.Instance.familiars;
            var numFamiliars = familiars.Count;

            for(int i = 0; i < numFamiliars; i++)
            {
                if (familiars[i].familiar == familiarType)
                {
                    familiars[i].DespawnNow(showTeleportParticles);
                    // Returning right after Remove keeps the loop from indexing past the list that
                    // Remove has just shortened.
                    HeroMerchant.Instance.familiars.Remove(familiars[i]);
                    return;
                }
            }
        }
    }

   

    /// <summary>
    /// Returns the GUI info for a given familiar.
    /// </summary>
    public static FamiliarSlotGUIResources.SlotResources GetFamiliarGUIInfo(FamiliarBase.Familiars familiar)
    {
        // The search stops at the first built-in resource set that lists the familiar, and DLC
        // controllers are queried only when none does. The result is null if no source lists it.
        FamiliarSlotGUIResources.SlotResources slotGUIInfo = null;
        for (int i = 0; i < familiarSlotGUIResources.Count && slotGUIInfo == null; i++)
            slotGUIInfo = familiarSlotGUIResources[i].familiars.Find(x => (x.familiar == familiar));

        // Check DLC's too
        if(slotGUIInfo == null)
        {
            List<Moonlighter.DLC.IDLCController> dlcControllers = GameManager.Instance.dlcControllers;
            List<IDLCControllerFamiliarsManager> result = dlcControllers.FindAll((x) => x is IDLCControllerFamiliarsManager).ConvertAll((x) => x as IDLCControllerFamiliarsManager);
            // The first controller whose resources contain the familiar wins; later controllers
            // are skipped once a match is found.
            foreach (var familiarManager in result)
            {
                if (slotGUIInfo != null)
                    break;
                var familiarResources = familiarManager.GetGUIResources();
                if(familiarResources != null)
                    slotGUIInfo = familiarResources.familiars.Find((x) => x.familiar == familiar);
            }
        }

        return slotGUIInfo;
    }

    /// <summary>
    /// Shows or hides the GameObject of every spawned familiar; the list itself is left unchanged.
    /// </summary>
    public static void ActivateFamiliars(bool active)
    {
        if (HeroMerchant.Instance != null && HeroMerchant.Instance.familiars != null)
        {
            var familiars = HeroMerchant.Instance.familiars;
            var numFamiliars = familiars.Count;
            for (int i = 0; i < numFamiliars; i++)
            {
               familiars[i].gameObject.SetActive(active);
            }
        }
    }

    /// <summary>
    /// Calls TeleportInFrontOfWill with both flags set on every spawned familiar.
    /// </summary>
    public static void TeleportFamiliarsToWill()
    {
        if (HeroMerchant.Instance != null && HeroMerchant.Instance.familiars != null)
        {
            var familiars = HeroMerchant.Instance.familiars;
            var numFamiliars = familiars.Count;
            for (int i = 0; i < numFamiliars; i++)
            {
                familiars[i].TeleportInFrontOfWill(true, true);
            }
        }
    }

    /// <summary>
    /// Moves every spawned familiar to the same position and passes both particle flags through
    /// unchanged.
    /// </summary>
    public static void TeleportFamiliarsTo(Vector3 position, bool showPreTeleportParticles = true, bool showPostTeleportParticles = true)
    {
        if (HeroMerchant.Instance != null && HeroMerchant.Instance.familiars != null)
        {
            var familiars = HeroMerchant.Instance.familiars;
            var numFamiliars = familiars.Count;
            for (int i = 0; i < numFamiliars; i++)
            {
                familiars[i].TeleportTo(position, showPreTeleportParticles, showPostTeleportParticles);
            }
        }
    }

    /// <summary>
    /// Builds the asset path that AddFamiliar and SpawnEquippedFamiliar search for in the bundles;
    /// for example, GAS_SUIT gives "Familiars/GasSuitFamiliar". An enum member with no case here
    /// gets only the "Familiars/" prefix.
    /// </summary>
    public static string GetFamiliarPath(FamiliarBase.Familiars familiar)
    {
        string path = "Familiars/";


        switch (familiar)
        {
            case FamiliarBase.Familiars.GOLEM_TURRET:
                path += "GolemTurretFamiliar";
                break;
            case FamiliarBase.Familiars.GOLEM_FLYING_REPAIR:
                path += "FlyingRepairGolemFamiliar";
                break;
            case FamiliarBase.Familiars.FOREST_BLADE_TREE:
                path += "BladeTreeSproutFamiliar";
                break;
            case FamiliarBase.Familiars.FOREST_WIND_TREE:
                path += "WindTreeSproutFamiliar";
                break;
            case FamiliarBase.Familiars.DESERT_DANCER_PUPPET:
                path += "DancerPuppetFamiliar";
                break;
            case FamiliarBase.Familiars.DESERT_MOTHER_GOLEM:
                path += "MotherGolemFamiliar";
                break;
            case FamiliarBase.Familiars.TESLA_RECHARGER:
                path += "RechargerFamiliar";
                break;
            case FamiliarBase.Familiars.TESLA_GRAAF_GENERATOR:
                path += "GraafGeneratorFamiliar";
                break;
            case FamiliarBase.Familiars.WOOD_MIMIC:
                path += "WoodMimicFamiliar";
                break;
            case FamiliarBase.Familiars.BABY_SLIME_GOLEM:
                path += "BabySlimeGolemFamiliar";
                break;
            case FamiliarBase.Familiars.BABY_SLIME_FOREST:
                path += "BabySlimeForestFamiliar";
                break;
            case FamiliarBase.Familiars.BABY_SLIME_DESERT:
                path += "BabySlimeDesertFamiliar";
                break;
            case FamiliarBase.Familiars.BABY_SLIME_TESLA:
                path += "BabySlimeTeslaFamiliar";
                break;
            case FamiliarBase.Familiars.GAS_SUIT:
                path += "GasSuitFamiliar";
                break;
            case FamiliarBase.Familiars.SPIKED_CHAIN:
                path += "SpikeChainFamiliar";
                break;
        }

        return path;
    }

    /// <summary>
    /// Returns the first spawned familiar of the given type, or null. This method requires
    /// HeroMerchant.Instance to exist because it reads the list without a null check on the
    /// instance.
    /// </summary>
    public static FamiliarBase GetFamiliarOfType(FamiliarBase.Familiars familiarType)
    {
        if(HeroMerchant.Instance.familiars != null)
        {
            int numFamiliars = HeroMerchant.Instance.familiars.Count;
            FamiliarBase famToSend = null;

            for(int i = 0; i < numFamiliars; ++i)
            {
                famToSend = HeroMerchant.Instance.familiars[i];
                if(famToSend.familiar == familiarType)
                {
                    return famToSend;
                }
            }
        }
        
        return null;
    }

    public static bool IsThereAFamiliarEquipped()
    {
        // True for any stored value other than string.Empty, which is what RemoveEquippedFamiliar
        // writes.
        if(GameManager.Instance.currentGameSlot.equippedFamiliar != string.Empty)
        {
            return true;
        }

        return false;
    }
}
