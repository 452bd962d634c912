/*
 * Test DLC source that loads every file in a dlc folder inside Application.dataPath as a bundle
 * and treats each one as owned.
 */
using System.IO;
using UnityEngine;

namespace EvsaLin.Platforms
{
    public class DRMFreeTestDLCController : BaseDLCController
    {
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
            string dlcBaseFolder = Application.dataPath;
            dlcBaseFolder = string.Format("{0}{1}dlc", dlcBaseFolder, Path.DirectorySeparatorChar);
            Debug.LogFormat("Searching DLC at path {0}", dlcBaseFolder);
            
            if (!Directory.Exists(dlcBaseFolder))
            {
                return;
            }

            string[] fileNames = Directory.GetFiles(dlcBaseFolder);

            for (int i = 0; i < fileNames.Length; i++)
            {
                AssetBundle bundle = AssetBundle.LoadFromFile(fileNames[i]);
                // Files that fail to load return null and are skipped. Only non-null bundles reach
                // RegisterDLC, so the pending path that would set isDownloading never runs, and
                // loaded handles become valid once owned and version-matched.
                if (bundle)
                {
                    RegisterDLC(bundle);
                }
            }
        }
    }
}
