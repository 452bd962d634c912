/*
 * DLC source for the Epic Games Store build. It loads every file in a dlc folder beside the game's
 * data folder as a bundle, and logs each step as it goes. A DLC counts as owned only when its
 * DLCInfo names the Epic Store platform, and no download is ever reported as in progress.
 */
using System;
using System.IO;
using UnityEngine;

namespace EvsaLin.Platforms
{
    public class EpicStoreDLCController : BaseDLCController
    {
        protected override void LoadFromDefaultPath()
        {
            Debug.Log("EpicStoreDLCController.LoadFromDefaultPath()");
            
            string pathToAppFolder = Application.dataPath;
            Debug.Log("  path={0}".FormatAs(pathToAppFolder));

            // Locates the data folder name by plain substring search; if dataPath does not contain
            // it, nothing is loaded.
            int index = pathToAppFolder.IndexOf("Moonlighter_Data");
            
            Debug.Log("  index={0}".FormatAs(index.ToString()));
            
            if (index >= 0)
            {
                // Cutting at the match keeps everything before the data folder, trailing separator
                // included. A data path under /Game/ therefore yields /Game/dlc.
                string pathToAppFolderLessMoonlighterData = pathToAppFolder.Substring(0, index);
                string dlcPath = "{0}{1}".FormatAs(pathToAppFolderLessMoonlighterData, "dlc");
                Debug.Log("  dlcPath={0}".FormatAs(dlcPath));

                if (!Directory.Exists(dlcPath))
                {
                    return;
                }
                Debug.Log("  dlcPath EXISTS");

                var files = Directory.GetFiles(dlcPath);
                for (int i = 0; i < files.Length; i++)
                {
                    var dlc = AssetBundle.LoadFromFile(files[i]);
                    // Files that do not load as bundles return null and are skipped.
                    if (dlc)
                    {
                        Debug.Log("  found bundle at path {0}".FormatAs(files[i]));
                        this.RegisterDLC(dlc);
                    }
                }
            }
        }

        protected override void CheckOwnershipForDLC(DLCHandle handle)
        {
            handle.isOwned = handle.info.platform == SupportedPlatforms.EPIC_STORE;
        }

        protected override void CheckDownloadProgressForDLC(DLCHandle handle)
        {
            handle.isDownloading = false;
        }
    }
}
