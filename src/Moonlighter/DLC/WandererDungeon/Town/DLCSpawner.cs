/*
 * Spawns a prefab from a DLC asset bundle as a child of this object when the DLC is available, and
 * falls back to a default prefab otherwise. Each spawned object is registered in a static map
 * keyed "DLCId/prefabName", so other code can look it up with GetSpawnedObject. A static counter
 * tracks bundle loads in progress across all spawners, and IsEverythingSpawned reports when that
 * counter is back to zero.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EvsaLin.Platforms;
using UnityEngine;
using Sirenix.OdinInspector;

namespace Moonlighter.DLC.WandererDungeon.Town
{
    public class DLCSpawner : MonoBehaviour
    {
        public bool autoSpawn = true;
        public string DLCId;

        public string prefabName;
        public GameObject defaultPrefab;

        /// <summary>
        /// Shared by all spawners; a later spawn with the same key replaces the earlier entry.
        /// </summary>
        private static Dictionary<string, GameObject> _spawnedObjects = new Dictionary<string, GameObject>();

        /// <summary>
        /// Global count of loads in progress; each instance also counts its own share in
        /// _pendingOperations.
        /// </summary>
        static int _operations = 0;

        private int _pendingOperations = 0;

        private void OnDestroy()
        {
            // Takes back this spawner's unfinished loads from the global count, so
            // IsEverythingSpawned does not stay false after a spawner is destroyed mid-load.
            _operations -= _pendingOperations;
            _pendingOperations = 0;
        }
        
        private IEnumerator Start()
        {
            if (autoSpawn)
            {
                yield return StartCoroutine(SpawnCoroutine());
            }
        }

        [DisableInEditorMode, Button]
        public void Spawn()
        {
            StartCoroutine(SpawnCoroutine());
        }

        public static GameObject GetSpawnedObject(string dlc, string prefabName)
        {
            string key = $"{dlc}/{prefabName}";

            if (_spawnedObjects.ContainsKey(key))
            {
                return _spawnedObjects[key];
            }

            return null;
        }
        
        public static bool IsEverythingSpawned()
        {
            return _operations == 0;
        }

        private IEnumerator SpawnCoroutine()
        {
            bool spawnSuccess = false;
            // With no handle for DLCId, no load is started and the default prefab is used.
            DLCHandle handle = Platform.DLC.GetByName(DLCId);
            if (handle != null)
            {
                AssetBundleRequest request = handle.bundle.LoadAssetAsyncContaining<GameObject>(prefabName);

                _operations++;
                _pendingOperations++;
                // Both counters stay raised while the asset loads over the following frames.
                yield return request;
                
                if (request != null && request.asset)
                {
                    //destroy old child before inserting new ones.
                    if (transform.childCount > 0)
                    {
                        // Only the first child is removed before the new one is added.
                        Destroy(transform.GetChild(0).gameObject);
                    }

                    GameObject spawnedGo = Instantiate(request.asset as GameObject, transform);
                    spawnedGo.transform.Reset();
                    _spawnedObjects[$"{DLCId}/{prefabName}"] = spawnedGo;
                    spawnSuccess = true;
                }

                _pendingOperations--;
                _operations--;
            }

            // This covers both a missing DLC and a load that returned no asset.
            if (!spawnSuccess)
            {
                SpawnDefault();
            }
        }

        [DisableInPlayMode, Button]
        public void Test()
        {
            RemoveTest();
        }

        [DisableInPlayMode, Button]
        public void RemoveTest()
        {
            
        }

        public void SpawnDefault()
        {
            // The default is spawned only when nothing is already parented here. Its counter
            // changes happen within one call, so they cancel out before any other code can read
            // them.
            if (defaultPrefab && transform.childCount == 0)
            {
                _operations++;
                GameObject spawnedObj = Instantiate(defaultPrefab, transform);
                spawnedObj.transform.Reset();
                _spawnedObjects[$"{DLCId}/{prefabName}"] = spawnedObj;
                _operations--;
            }
        }
    }
}
