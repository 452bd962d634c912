/*
 * Picks the active season from configured day/month ranges and keeps it in a static. In Start it
 * loads a shared asset bundle, fills empty child slots under configured parents with the season's
 * variant of each base prefab, and gives the configured birds random animator overrides and
 * controllers. Prefab lookup tries season paths, DLC overrides and finally the default path. Bird
 * choice follows a JSON spawn table stored in the bundle. A pending-operation counter, shared by
 * Start and the DLC respawn coroutine, backs the Finished flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvsaLin.Resources;
using Moonlighter.DLC;
using UnityEngine;

namespace SeasonalBehaviours
{
    public class SeasonManager : MonoBehaviour
    {
        /// <summary>
        /// Static, so every component reads the value set by the most recent Awake; it stays
        /// Default until one runs.
        /// </summary>
        private static Seasons currentSeason;
        private static SeasonManager instance;
        [Header("DEFAULT DOES NOT NEED SEASON")]
        [Header("Format dd/mm")]
        public SeasonInfoHolder[] seasons;
        [Header("")]
        [Header("Gameobjects to modify - inside a parent gameobject")]
        [Header("Put the name of the base prefab: village_tree : OK | village_tree_halloween : X")]
        [Header("Use only specific season name in case that object only apperas in that season")]
        public GameobjectPrefabsPair[] objectsToChange;
        public BirdBehaviourPair[] birdsToChange;

        /// <summary>
        /// Count of running spawn coroutines; Start and SpawnDLCSeasonalObjects each raise it on
        /// entry and lower it at the end.
        /// </summary>
        int _operations = 0;

        [HideInInspector]
        public bool Finished
        {
            // Stays false before Start begins, so the initial zero count is not read as done.
            get { return _startLoading && _operations == 0; }
        }

        bool _startLoading = false;

        public static Seasons CurrentSeason
        {
            get { return currentSeason; }
        }

        public static SeasonManager Instance
        {
            get { return instance; }
        }

        void Awake()
        {
            // A second instance removes only this component, not its GameObject, yet still
            // recomputes the shared season below.
            if (instance == null)
            {
                instance = this;
            }
            else if(instance != this)
            {
                Destroy(this);
            }

            currentSeason = Seasons.Default;
            currentSeason = GetCurrentSeason();
            Debug.Log("SEASON IS: " + currentSeason);
             
        }

        void OnDestroy()
        {
            // Unity's Unload(true) also unloads every asset loaded from the bundle, not just the
            // bundle file.
            if(_handle != null)
            {
                if(_handle.bundle)
                {
                    _handle.bundle.Unload(true);
                }
            }
        }

        private Seasons GetCurrentSeason()
        {
            Seasons returnSeason = Seasons.Default;

            DateTime iteratorTime, startTime, endTime, currentDate;
            int day, month;
            SeasonInfoHolder info;

            // Only month and day matter: today and every range are placed in the leap year 2000,
            // so 29/02 parses and years are ignored.
            currentDate = new DateTime(2000, DateTime.Now.Month, DateTime.Now.Day);

            var ci = new System.Globalization.CultureInfo("es-ES");

            // Ranges are tested in array order and the first containing today wins, matching only
            // when start <= today <= end inside that one year. Entries with two parts missing,
            // unparseable numbers or values of zero or less are skipped; no match leaves Default.
            for (int i = 0; i < seasons.Length; i++)
            {
                info = seasons[i];

                var dateArray = info.startTime.Split('/');
                var endDateArray = info.endTime.Split('/');


                if(dateArray.Length == 2 &&
                    endDateArray.Length == 2 &&
                    int.TryParse(dateArray[0], out day) &&
                    int.TryParse(dateArray[1], out month) &&
                    int.TryParse(endDateArray[0], out int endDay) &&
                    int.TryParse(endDateArray[1], out int endMonth) &&
                    (day > 0 && month > 0 && endDay > 0 && endMonth > 0))
                {
                    // A day or month outside the calendar, such as 31/02 or 10/13, passes the
                    // checks above and makes the DateTime constructor throw
                    // ArgumentOutOfRangeException.
                    iteratorTime = new DateTime(2000, month, day);
                    endTime = new DateTime(2000, endMonth, endDay);

                    // Both ends are inclusive: with "31/10" to "02/11", dates 31 October through 2
                    // November return that entry's season.
                    if (currentDate.CompareTo(iteratorTime) >= 0 &&
                        currentDate.CompareTo(endTime) <= 0)
                    {
                        returnSeason = info.season;
                        break;
                    }
                }
            }

            return returnSeason;
        }

        EvsaLin.Resources.BundleHandle _handle;


        protected virtual IEnumerator Start()
        {
            // Set before any yield so Finished stays false from here until the counter returns to
            // zero.
            _startLoading = true;
            _operations++;
            _handle = ResourceController.GetBundle("seasonal_items");
            _handle.LoadBundleAsync();
            yield return _handle;

            // Keeps only DLC controllers that implement the seasonal spawner interface and report
            // objects to spawn; GetFromBundle asks them for override assets.
            var dlcSeasonalSpawners = GameManager.Instance.dlcControllers.FindAll(x => x is IDLCControllerSeasonalSpawner).ConvertAll<IDLCControllerSeasonalSpawner>(x => x as IDLCControllerSeasonalSpawner).FindAll(x => x.HasToSpawnSeasonalObjects()).ToArray();

            // Objects are placed first and birds second, both from the loaded bundle, which is
            // released only after both are done.
            yield return StartCoroutine(SpawnSeasonalObjects(_handle, dlcSeasonalSpawners));
            SpawnBirds(_handle);

            _handle.UnloadBundle(false);

            _operations--;
        }

        /// <summary>
        /// Fills only empty slots. Each direct child of an entry's parent that has no children gets
        /// one instance of the resolved prefab, one per frame. Occupied slots keep their object,
        /// and an entry whose prefab resolves to nothing is skipped.
        /// </summary>
        protected IEnumerator SpawnSeasonalObjects(BundleHandle handle, IDLCControllerSeasonalSpawner[] dlcSeasonalSpawners)
        {
            //Spawn seasonal items
            foreach (GameobjectPrefabsPair entry in objectsToChange)
            {
                GameObject currentSeasonPrefab = GetFromBundle<GameObject>(handle, dlcSeasonalSpawners, entry.basePrefabName);
                if (currentSeasonPrefab)
                {
                    foreach (Transform t in entry.parentOfObjectsToChange.transform)
                    {
                        if (t.childCount == 0)
                        {
                            Instantiate(currentSeasonPrefab, t);
                            yield return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-skins every slot from one DLC bundle. Each direct child loses its first child, if
        /// any, and receives the DLC prefab, one per frame. Destroy is deferred to the end of the
        /// frame, and a slot with several children keeps the rest.
        /// </summary>
        public IEnumerator SpawnDLCSeasonalObjects(EvsaLin.Platforms.DLCHandle dlc)
        {
            _operations++;
            //Spawn seasonal items
            foreach (GameobjectPrefabsPair entry in objectsToChange)
            {
                GameObject currentSeasonPrefab = GetFromDLC<GameObject>(dlc, entry.basePrefabName);
                if (currentSeasonPrefab)
                {
                    foreach (Transform t in entry.parentOfObjectsToChange.transform)
                    {
                        if (t.childCount > 0)
                        {
                            Destroy(t.GetChild(0).gameObject);
                        }

                        Instantiate(currentSeasonPrefab, t);
                        yield return null;
                    }
                }
            }
            _operations--;
        }

        protected virtual void SpawnBirds(BundleHandle handle)
        {
            // The spawn table is read only from "<season>/Birds/"; "/Default/Birds/" serves as a
            // per-bird fallback for override controllers alone.
            string birdPath = GetBirdsPath(currentSeason);
            string defaultBirdPath = GetBirdsPath(Seasons.Default);

            BirdSpawnInfo birdSpawnInfo = new BirdSpawnInfo();

            var jsonInfo = handle.LoadAssetContaining<TextAsset>(birdPath + "spawnInfo.json");

            JsonUtility.FromJsonOverwrite(jsonInfo.text, birdSpawnInfo);

            // Descending by min, so the entries with the highest remaining min sit at the front,
            // where the draw below picks.
            Array.Sort(birdSpawnInfo.entries, (x, y) => y.min.CompareTo(x.min));

            //Get the posible new birds
            AnimatorOverrideController[] controllers = new AnimatorOverrideController[birdSpawnInfo.entries.Length];

            // Unity objects convert to bool as "exists"; this ends true if any override loaded,
            // and otherwise no bird is touched.
            bool load = false;
            for (int i = 0; i < controllers.Length; i++)
            {
                 controllers[i] = handle.LoadAssetContaining<AnimatorOverrideController>(birdPath + birdSpawnInfo.entries[i].name);
                if (!controllers[i])
                {
                    controllers[i] = handle.LoadAssetContaining<AnimatorOverrideController>(defaultBirdPath + birdSpawnInfo.entries[i].name);
                }

                load |= controllers[i];
            }

            //Change them
            if (load)
            {
                for (int j = 0; j < birdsToChange.Length; j++)
                {
                    // Counts the leading entries tied at the top min, or uses the whole length
                    // when all tie. With mins {2,1,1}, only index 0 can be drawn; its min drops to
                    // 1, and after resorting the next bird draws from all three.
                    int posibilities = Array.FindIndex(birdSpawnInfo.entries, x => x.min != birdSpawnInfo.entries[0].min);

                    if (posibilities == -1)
                    {
                        posibilities = birdSpawnInfo.entries.Length;
                    }

                    int chosenIndex = UnityEngine.Random.Range(0, posibilities);

                    // Lowering the drawn min, clamped at zero, makes higher-min entries come up
                    // first until all tie.
                    birdSpawnInfo.entries[chosenIndex].min = Mathf.Max(birdSpawnInfo.entries[chosenIndex].min - 1, 0);

                    if(controllers[chosenIndex])
                    {
                        IBirdController birdController = AddBirdController(birdsToChange[j].birdBehaviour, birdSpawnInfo.entries[chosenIndex].controller);

                        if(birdController != null)
                        {
                            birdsToChange[j].birdBehaviour.Init(controllers[chosenIndex], birdController);
                        }
                    }
                    else
                    {
                        // With no controller for the drawn entry, the same bird is drawn again;
                        // that entry's min was already lowered and the array is resorted first.
                        j--;
                    }

                    //Reorder the array
                    Array.Sort(birdSpawnInfo.entries, (x, y) => y.min.CompareTo(x.min));
                }
            }
        }

        protected virtual IBirdController AddBirdController(BirdBehaviour birdBehaviour, string controllerClassName)
        {
            // Type.GetType resolves a plain name only in the calling assembly and mscorlib. Empty,
            // unresolved or non-IBirdController names fall back to a BirdController component.
            if (!String.IsNullOrEmpty(controllerClassName))
            {
                var type = Type.GetType(controllerClassName);

                if (type != null && typeof(IBirdController).IsAssignableFrom(type))
                {
                    return birdBehaviour.gameObject.AddComponent(type) as IBirdController;
                }
            }

            return birdBehaviour.gameObject.AddComponent<BirdController>();
        }

        /// <summary>
        /// Searches a single DLC bundle. In the Default season it tries "/Default/&lt;name&gt;" and
        /// then "/NewDecorations/&lt;name&gt;". In other seasons only the fallback lookup of the
        /// season path runs, and only with loadDefaultOnFail. Null means no replacement.
        /// </summary>
        private T GetFromDLC<T>(EvsaLin.Platforms.DLCHandle dlc, string basePrefabName, bool loadDefaultOnFail = true) where T : UnityEngine.Object
        {
            T currentSeasonPrefab = null;
            //Check for unlockables
            string dataPath = GetPath(currentSeason);
            string finalPath = dataPath + basePrefabName;

            string baseDataPath = GetPath(Seasons.Default);
            string basePrefabPath = baseDataPath + basePrefabName;

            string prefabsDecorationFolder = "/NewDecorations/";
            string prefabsFolderPath = prefabsDecorationFolder + basePrefabName;

            if (currentSeason == Seasons.Default)
            {
                currentSeasonPrefab = AssetBundleUtils.LoadAssetContaining<T>(dlc.bundle, finalPath);

                if (currentSeasonPrefab)
                {
                    Debug.LogWarning("Found override for " + finalPath + " in dlc " + dlc.info.internalId);
                }
                else
                {
                    currentSeasonPrefab = AssetBundleUtils.LoadAssetContaining<T>(dlc.bundle, prefabsFolderPath);
                    if (currentSeasonPrefab)
                    {
                        Debug.LogWarning("Found override for " + prefabsFolderPath + " in dlc " + dlc.info.internalId);
                    }
                }
            }

            if (currentSeasonPrefab == null)
            {
                if (loadDefaultOnFail)
                {
                    currentSeasonPrefab = AssetBundleUtils.LoadAssetContaining<T>(dlc.bundle, finalPath);
                    if (currentSeasonPrefab)
                    {
                        Debug.LogWarning("There was no season prefab for object " + finalPath + " for current season. Found an override for default in dlc " + dlc.info.internalId);
                    }
                }
            }

            return currentSeasonPrefab;
        }

        /// <summary>
        /// Example for Halloween and "village_tree": it tries "/Halloween/village_tree" in the main
        /// bundle, then the same path in each DLC spawner, then "/Default/village_tree" in the main
        /// bundle. In the Default season the spawners are asked first, so their assets replace the
        /// bundle's; the first hit wins.
        /// </summary>
        private T GetFromBundle<T>(BundleHandle handle, IDLCControllerSeasonalSpawner[] dlcSeasonalSpawners, string basePrefabName, bool loadDefaultOnFail = true) where T : UnityEngine.Object
        {
            T currentSeasonPrefab = null;
            //Check for unlockables
            string dataPath = GetPath(currentSeason);
            string finalPath = dataPath + basePrefabName;

            string baseDataPath = GetPath(Seasons.Default);
            string basePrefabPath = baseDataPath + basePrefabName;


            //Get all seasonal items and select proper one
            if (currentSeason == Seasons.Default)
            {
                foreach (IDLCControllerSeasonalSpawner dlc in dlcSeasonalSpawners)
                {
                    currentSeasonPrefab = dlc.LoadAsset<T>(finalPath);
                    if(currentSeasonPrefab)
                    {
                        Debug.LogWarning("Found override for " + finalPath + " in dlc");
                        break;
                    }
                }
            }

            if(currentSeasonPrefab == null)
            {
                currentSeasonPrefab = handle.LoadAssetContaining<T>(finalPath);
            }

            if (currentSeasonPrefab == null)
            {
                if(loadDefaultOnFail)
                {

                    foreach (IDLCControllerSeasonalSpawner dlc in dlcSeasonalSpawners)
                    {
                        currentSeasonPrefab = dlc.LoadAsset<T>(finalPath);
                        if (currentSeasonPrefab)
                        {
                            Debug.LogWarning("There was no season prefab for object " + finalPath + " for current season. Found an override for default in dlc");
                            break;
                        }
                    }

                    if (currentSeasonPrefab == null)
                    {
                        Debug.LogWarning("There was no season prefab for object " + finalPath + " for current season. Looking for one in default");
                        currentSeasonPrefab = handle.LoadAssetContaining<T>(basePrefabPath);
                    }
                }
            }

            return currentSeasonPrefab;
        }

        private string GetBirdsPath(Seasons season)
        {
            return GetPath(season) + "Birds/";
        }

        /// <summary>
        /// Every season except Christmas and Halloween, Default included, maps to "/Default/"; the
        /// trailing slash lets names be appended directly.
        /// </summary>
        private string GetPath(Seasons season)
        {
            switch(season)
            {
                case Seasons.Christmas:
                return "/Christmas/";
                case Seasons.Halloween:
                return "/Halloween/";
            }

            return "/Default/";
        }

        /// <summary>
        /// One row of the bird spawn JSON, whose keys must match these field names for JsonUtility.
        /// name is the override asset under the birds folder, controller is an optional
        /// IBirdController class name, and min is a count SpawnBirds lowers per draw.
        /// </summary>
        [System.Serializable]
        class BirdSpawnInfoEntry
        {
            public string name;
            public string controller;
            public int min;
        }

        [System.Serializable]
        class BirdSpawnInfo
        {
            /// <summary>
            /// The JSON root must hold an "entries" array; SpawnBirds sorts it in place and
            /// rewrites its min values.
            /// </summary>
            public BirdSpawnInfoEntry[] entries;
        }
    }
}
