/*
 * DLC source for the DRM-free build. Bundles ship as binary TextAssets under a Resources folder
 * named dlc, count as owned only when their DLCInfo names the DRM-free platform, and never report
 * a download in progress.
 */
using UnityEngine;

namespace EvsaLin.Platforms
{
    public class DRMFreeDLCController : BaseDLCController
    {
        protected override void LoadFromDefaultPath()
        {
            var files = UnityEngine.Resources.LoadAll("dlc");

            foreach (var file in files)
            {
                var textAsset = file as TextAsset;

                if (textAsset != null)
                {
                    var dlc = AssetBundle.LoadFromMemory(textAsset.bytes);
                    // LoadFromMemory yields null for bytes that are not a bundle, and those are
                    // skipped.
                    if (dlc)
                    {
                        this.RegisterDLC(dlc);
                    }
                }
            }
        }

        protected override void CheckOwnershipForDLC(DLCHandle handle)
        {
            handle.isOwned = handle.info.platform == SupportedPlatforms.DRM_FREE;
        }

        protected override void CheckDownloadProgressForDLC(DLCHandle handle)
        {
            handle.isDownloading = false;
        }
    }
}
