/*
 * Keeps a registry of DLC asset bundles and reports which of them are usable. Init creates the
 * collections and calls the subclass's LoadFromDefaultPath, which hands bundles to RegisterDLC. A
 * loaded bundle is read for its DLCInfo, checked against the game version and filed under its
 * category. A null bundle waits in a pending bucket until CheckDownloadProgress sees its download
 * finish. Only CheckOwnership sets ownership, so a handle shows in GetByCategory and GetLoadedDLCs
 * only after that call has marked it owned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvsaLin.Platforms
{
    /// <summary>
    /// State of one DLC bundle. The flags have internal setters, so only code in this assembly
    /// changes them, and IsValid needs a matching version, ownership and no download in progress.
    /// </summary>
    public class DLCHandle
    {
        public bool isOwned { get; internal set; }
        public bool isVersionValid { get; internal set; }
        public bool isDownloading { get; internal set; }
        public float DownloadProgress { get; internal set; }
        public bool IsValid => isVersionValid && isOwned && !isDownloading;

        public AssetBundle bundle;
        public DLCInfo info;
    }

    public abstract class BaseDLCController : IDLCController
    {
        /// <summary>
        /// Category key for handles registered without a bundle. Init creates this bucket, and its
        /// handles stay out of the flat list until their download finishes.
        /// </summary>
        public const string NOT_DOWNLOADED_KEY = "_NotDownloaded";

        /// <summary>
        /// Maps a category name to its handles, with the pending bucket included.
        /// </summary>
        Dictionary<string, List<DLCHandle>> handlesByCategory;
        /// <summary>
        /// Every handle that passed AddDLCHandle; pending handles are not in it.
        /// </summary>
        List<DLCHandle> handles;
        #region IDLCController
        public DLCHandle[] GetByCategory(string category)
        {
            if (handlesByCategory != null)
            {
                List<DLCHandle> handles = null;

                if (handlesByCategory.TryGetValue(category, out handles))
                {
                    // Filters on each call, so a handle appears only while IsValid holds; an
                    // unknown category falls through to an empty array.
                    return handles.FindAll(x => x.IsValid).ToArray();
                }
            }

            return new DLCHandle[0];
        }

        public DLCHandle GetByName(string name)
        {
            if (handles != null)
            {
                // Matches on DLCInfo.internalId and returns null when nothing matches, which
                // includes handles still pending.
                return handles.Find(x => x.info.internalId == name);
            }
            return null;
        }

        public void CheckDownloadProgress()
        {
            if (handles == null)
            {
                return;
            }

            var handleList = handlesByCategory[NOT_DOWNLOADED_KEY];
            
            for (int i = 0; i < handleList.Count; i++)
            {
                var handle = handleList[i];
                CheckDownloadProgressForDLC(handle);

                // A finished handle is moved out of the pending list, and i-- keeps the loop from
                // skipping the element that shifts into slot i. If the bundle is still null,
                // AddDLCHandle logs an error and leaves the handle in no list.
                if (!handle.isDownloading)
                {
                    handlesByCategory[NOT_DOWNLOADED_KEY].Remove(handle);
                    i--;
                    AddDLCHandle(handle);
                }
            }
        }

        public void CheckOwnership()
        {
            if (handlesByCategory == null)
            {
                return;
            }

            // Only handles in the flat list are checked, so a pending handle stays unowned until
            // it has moved there and this runs again.
            this.handles.ForEach(this.CheckOwnershipForDLC);
        }

        public void Init()
        {
            handlesByCategory = new Dictionary<string, List<DLCHandle>>();
            handles = new List<DLCHandle>();
            // The pending bucket must exist before LoadFromDefaultPath, because RegisterDLC adds
            // handles without a bundle to it.
            handlesByCategory.Add(NOT_DOWNLOADED_KEY, new List<DLCHandle>());

            LoadFromDefaultPath();
        }
        #endregion

        #region Abstract Methods
        protected abstract void LoadFromDefaultPath();
        protected abstract void CheckOwnershipForDLC(DLCHandle handle);
        protected abstract void CheckDownloadProgressForDLC(DLCHandle handle);
        #endregion


        #region Custom Methods
        protected void RegisterDLC(AssetBundle bundle)
        {

            DLCHandle handle = new DLCHandle()
            {
                bundle = bundle
            };

            // A null bundle counts as not yet downloaded: the handle is parked in the pending
            // bucket and the subclass sets its download state at once.
            if (handle.bundle == null)
            {
                handlesByCategory[NOT_DOWNLOADED_KEY].Add(handle);
                CheckDownloadProgressForDLC(handle);
            }
            else
            {
                AddDLCHandle(handle);
            }
        }

        void AddDLCHandle(DLCHandle handle)
        {
            // Uses Unity's object truth test, which also fails for a destroyed bundle.
            if (!handle.bundle)
            {
                Debug.LogErrorFormat("DLC bundle was not loaded correctly");
                return;
            }

            string[] names = handle.bundle.GetAllAssetNames();

            //find info file.
            names = Array.FindAll(names, x => x.EndsWith("info.asset"));

            // Tries each asset whose name ends in info.asset until one loads as DLCInfo; a bundle
            // without one is logged and left out of every list.
            for (int j = 0; j < names.Length && handle.info == null; j++)
            {
                handle.info = handle.bundle.LoadAsset<DLCInfo>(names[j]);
            }
            if (!handle.info)
            {
                Debug.LogErrorFormat("DLC {0} does not contain an info file", handle.bundle.name);
                return;
            }

            if (string.IsNullOrEmpty(handle.info.category))
            {
                // Writes into the loaded DLCInfo object itself, so its category reads Default from
                // then on.
                handle.info.category = "Default";
            }

            CheckGameVersionForDLC(handle);

            handles.Add(handle);

            if (!handlesByCategory.ContainsKey(handle.info.category))
            {
                handlesByCategory.Add(handle.info.category, new List<DLCHandle>());
            }

            handlesByCategory[handle.info.category].Add(handle);
        }

        void CheckGameVersionForDLC(DLCHandle handle)
        {
            // Compares numeric segments left to right, splitting on both '.' and 'p', and the
            // first differing segment decides. Game 1.3p2 against minimum 1.2.5 compares 1=1, then
            // 3>2, and stops as valid. Game 1.2 against 1.2.1 runs out of segments while the
            // minimum still has 1, so it is invalid; against 1.2.0 it stays valid. int.Parse
            // throws on a segment that is not a number.
            string[] gameVersion = Application.version.Split('.', 'p');
            string[] minGameVersion = handle.info.minGameVersion.Split('.', 'p');

            bool isValid = true;

            for (int i = 0; i < minGameVersion.Length && isValid != false; i++)
            {
                int minSegment = int.Parse(minGameVersion[i]);
                if (i < gameVersion.Length)
                {
                    int gameSegment = int.Parse(gameVersion[i]);


                    if (gameSegment < minSegment)
                    {
                        isValid = false;
                    }
                    else if (gameSegment > minSegment)
                    {
                        break;
                    }
                }
                else if (minSegment > 0)
                {
                    isValid = false;
                }
            }

            handle.isVersionValid = isValid;
        }
        #endregion

        /// <summary>
        /// Empty before Init. Invalid handles are removed before the optional predicate is
        /// applied.
        /// </summary>
        public DLCHandle[] GetLoadedDLCs(Predicate<DLCHandle> predicate = null)
        {
            List<DLCHandle> loadedDLCs = handles == null ? new List<DLCHandle>() : handles.FindAll(x => x.IsValid);

            if(predicate != null)
            {
                loadedDLCs = loadedDLCs.FindAll(predicate);
            }

            return loadedDLCs.ToArray();
        }

    }
}
