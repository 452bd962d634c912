/*
 * Spawns the town's citizens for the current time of day and respawns them whenever the day time
 * changes. Start subscribes InitializeAndGenerateCitizens to the time manager and runs it once.
 * Each run first destroys the previous citizens through ResetGenerator, then selects the
 * CitizenLevelList assets allowed by game progress. It fills a weighted pool from their day or
 * night lists and instantiates distinct prefabs at the scene's start points. OnDestroy
 * unsubscribes and destroys whatever is still spawned.
 */
using System.Collections.Generic;
using Moonlighter.DLC.WandererDungeon;
using UnityEngine;
using EvsaLin;
using EvsaLin.Platforms;

using EvsaLin.Languages.I2;
using System;

public class CitizenGenerator : MonoBehaviour
{
    private GameObject pointsContainer;
    private List<GameObject> startCitizenPoints;
    private List<GameObject> safeWalkablePoints;
    /// <summary>
    /// Holds the highest citizensInTown among the eligible lists. ResetGenerator does not clear it,
    /// so across runs it keeps the largest value seen.
    /// </summary>
    private int numberOfCitizensToSapwnInTown;
    private List<GameObject> spawnedCitizens;
    private WeightedList<GameObject> weightedCitizens;
    /// <summary>
    /// Set once the DLC lists have been appended, so later day-time changes do not add them again.
    /// </summary>
    private bool dlcDataLoaded;

    public List<CitizenLevelList> citizenLists;

    public void InitializeAndGenerateCitizens(DayTime currentTime)
    {
        ResetGenerator();


        // DLC citizen lists are merged only after the DLC intro has been played, loading every
        // CitizenLevelList found under the common path in each loaded DLC bundle.
        if (WandererDLCController.Instance && WandererDLCController.Instance.saveInfo.hasPlayedDLCIntro && !dlcDataLoaded)
        {
            var citizensCommonPath = "Town/CitizenList";
            foreach (var dlc in Platform.DLC.GetLoadedDLCs())
            {
                var citizenLists = AssetBundleUtils.LoadAllAssetsContaining<CitizenLevelList>(dlc.bundle, citizensCommonPath);
                foreach (var list in citizenLists)
                {
                    if(list != null)
                        this.citizenLists.Add(list);
                }
            }
            dlcDataLoaded = true;
        }

        var currentGameSlot = GameManager.Instance.currentGameSlot;
        var culture = ItemMaster.Culture.Golem;
        // Advances past each culture whose bit is set in culturesDefeated, stopping at the first
        // undefeated one or at index 7. For example, with Golem and the next culture both
        // defeated, level ends on the culture after them.
        while ((currentGameSlot.culturesDefeated & (1 << (int)culture)) != 0 && (int)culture + 1 <= 7)
        {
            culture++;
        }

        weightedCitizens = new WeightedList<GameObject>();
        var level = (int)culture;
        for (int i = 0; i < citizenLists.Count; i++)
        {
            // Lists above the progress level are skipped and every lower or equal level
            // contributes, so the pool accumulates as the game advances.
            if (citizenLists[i].level > level)
                continue;
            if (citizenLists[i].citizensInTown > numberOfCitizensToSapwnInTown)
                numberOfCitizensToSapwnInTown = citizenLists[i].citizensInTown;

            if (currentTime == DayTime.Day)
            {
                for (int j = 0; j < citizenLists[i].dayList.Count; j++)
                {
                    weightedCitizens.AddItem(citizenLists[i].dayList[j].citizen, citizenLists[i].dayList[j].weigth);
                }
            }
            else
            {
                for (int j = 0; j < citizenLists[i].nightList.Count; j++)
                {
                    weightedCitizens.AddItem(citizenLists[i].nightList[j].citizen, citizenLists[i].nightList[j].weigth);
                }
            }
        }

        // The direct children of each container become the start points and the walkable points.
        pointsContainer = GameObject.Find("Environment/VillageOutdoors/StartCitizenPoints");
        startCitizenPoints = new List<GameObject>();
        foreach (Transform t in pointsContainer.transform)
        {
            startCitizenPoints.Add(t.gameObject);
        }

        pointsContainer = GameObject.Find("Environment/VillageOutdoors/WalkableCitizenPoints");
        safeWalkablePoints = new List<GameObject>();
        foreach (Transform t in pointsContainer.transform)
        {
            safeWalkablePoints.Add(t.gameObject);
        }

        spawnedCitizens = new List<GameObject>();

        int startPoint = 0;
        GameObject currentCitizen = null;
        List<GameObject> citizenPrefabs = new List<GameObject>();
        for (int i = 0; i < numberOfCitizensToSapwnInTown; i++)
        {
            // The predicate excludes prefabs already chosen, so each prefab spawns at most once
            // per run. A null result skips the slot, leaving fewer citizens than the target when
            // the pool runs out.
            currentCitizen = weightedCitizens.GetRandom(x => !citizenPrefabs.Contains(x.item));
            if (currentCitizen)
            {
                citizenPrefabs.Add(currentCitizen);
                var newCitizen = GameObject.Instantiate(currentCitizen);
                spawnedCitizens.Add(newCitizen);

                newCitizen.transform.parent = this.gameObject.transform;
                // Start points are used in order. Once they run out, later citizens reuse a
                // randomly chosen one.
                if (startPoint >= startCitizenPoints.Count)
                {
                    startPoint = Mathf.RoundToInt(UnityEngine.Random.Range(0, startCitizenPoints.Count - 1));
                }

                newCitizen.transform.position = startCitizenPoints[startPoint].transform.position;
                startPoint++;
            }
        }
    }

    public void ResetGenerator()
    {
        if (spawnedCitizens != null)
        {
            foreach (var citizen in spawnedCitizens)
            {
                GameObject.Destroy(citizen);
            }
        }

        spawnedCitizens = null;
        weightedCitizens = null;
    }

    private void Start()
    {
        TimeManagerV2.Instance.OnDayTimeChange += InitializeAndGenerateCitizens;
        InitializeAndGenerateCitizens(TimeManagerV2.Instance.CurrrentDayTime);
    }

    public void OnDestroy()
    {
        // Any exception from unsubscribing is discarded, so ResetGenerator still destroys the
        // spawned citizens.
        try
        {
            TimeManagerV2.Instance.OnDayTimeChange -= InitializeAndGenerateCitizens;
        }
        catch (Exception)
        {
        }
        ResetGenerator();
    }
}

/// <summary>
/// Designer asset describing one progress tier: the level it unlocks at, a target citizen count,
/// and weighted day and night prefab pools.
/// </summary>
[CreateAssetMenu(fileName = "CitizenLevelList", menuName = "Scriptables/CitizenList")]
public class CitizenLevelList : ScriptableObject
{
    /// <summary>
    /// Compared against the index of the first undefeated culture. The list is used when level is
    /// at or below that index.
    /// </summary>
    public int level;
    public int citizensInTown;
    public List<WeightedCitizen> dayList;
    public List<WeightedCitizen> nightList;

    [Serializable]
    public class WeightedCitizen
    {
        public GameObject citizen;
        /// <summary>
        /// Relative weight of this prefab in the weighted pool.
        /// </summary>
        public float weigth;
    }
}
