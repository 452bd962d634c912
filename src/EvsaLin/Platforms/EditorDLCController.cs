/*
 * Editor DLC source that loads bundles from the DLCBundles/STEAM/StandaloneWindows64 folder under
 * Application.dataPath, skips .manifest and .meta files, and treats each bundle as owned.
 */
using System;
using System.IO;
using UnityEngine;

namespace EvsaLin.Platforms
{
    public class EditorDLCController : BaseDLCController
    {
        /// <summary>
        /// When true, loading is skipped as if the folder were missing.
        /// </summary>
        private bool testMissing;

        protected override void CheckDownloadProgressForDLC(DLCHandle handle)
        {
            handle.isDownloading = true;
            handle.DownloadProgress = 1;
        }

        protected override void CheckOwnershipForDLC(DLCHandle handle)
        {
            handle.isOwned = true;
        }

        protected override void LoadFromDefaultPath()
        {
            string dlcBaseFolder = string.Format("{0}{1}DLCBundles{1}STEAM{1}StandaloneWindows64", Application.dataPath, Path.DirectorySeparatorChar);

            if (!Directory.Exists(dlcBaseFolder) || this.testMissing)
            {
                return;
            }

            string[] fileNames = Directory.GetFiles(dlcBaseFolder);

            for (int i = 0; i < fileNames.Length; i++)
            {
                if (fileNames[i].IndexOf(".manifest") == -1 && fileNames[i].IndexOf(".meta") == -1)
                {
                    Debug.LogFormat("EditorDLCController.LoadFromDefaultPath - Found dlc at {0}", fileNames[i]);
                    AssetBundle bundle = AssetBundle.LoadFromFile(fileNames[i]);
                    // The bundle is not null-checked here. A failed load goes to the pending
                    // bucket, where the download check marks it downloading with progress 1, so it
                    // stays pending and never becomes valid.
                    RegisterDLC(bundle);
                }
            }
        }
    }
}
