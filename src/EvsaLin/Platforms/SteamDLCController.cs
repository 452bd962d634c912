/*
 * Answers the base DLC controller's ownership and download queries through Steam for handles whose
 * info targets STEAM, treating platformId as a decimal Steam app id; handles failing that check
 * are marked not owned. LoadFromDefaultPath registers asset bundles found in the install
 * directory's dlc folder.
 */
using UnityEngine;
using System.IO;
using Steamworks;
using UnityEngine.SceneManagement;
using System.Text;

namespace EvsaLin.Platforms
{
	public class SteamDLCController : BaseDLCController
	{
		override protected void CheckDownloadProgressForDLC(DLCHandle handle)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SteamDLCController.CheckDownloadProgressForDLC({0})".FormatAs(handle == null ? "NULL" : handle.info.internalId));
            // info goes through its own truth test first, so a missing info takes the else branch.
            if(handle.info && handle.info.platform == SupportedPlatforms.STEAM)
            {
                sb.AppendLine("  info and platform are correct");
                // uint.Parse throws on a platformId that is not a plain unsigned decimal number.
                AppId_t appId = new AppId_t(){ m_AppId = uint.Parse(handle.info.platformId)};
                ulong current;
                ulong total;
                handle.isDownloading = SteamApps.GetDlcDownloadProgress(appId, out current, out total);
                sb.AppendLine("  dlcDownloadProgress with appId {0} returned current is {1} and total is {2}".FormatAs(handle.info.platformId, current.ToString(), total.ToString()));
                // Fraction of bytes downloaded, such as 50 of 200 giving 0.25; when total is 0 the
                // float division gives NaN or infinity.
                handle.DownloadProgress = (float)current / (float)total;

                UnityEngine.Debug.LogError(sb);
                UnityEngine.Debug.Log(sb);
            }
            else
            {
                UnityEngine.Debug.LogError(sb);
                UnityEngine.Debug.Log(sb);

                handle.isOwned = false;
            }
        }
		
		override protected void CheckOwnershipForDLC(DLCHandle handle)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SteamDLCController.CheckOwnershipForDLC({0})".FormatAs(handle == null ? "NULL" : handle.info.internalId));
            if(handle.info && handle.info.platform == SupportedPlatforms.STEAM)
            {
                sb.AppendLine("  info and platform are correct");
                AppId_t appId = new AppId_t(){ m_AppId = uint.Parse(handle.info.platformId)};
                // Ownership is taken from whether the DLC is installed.
                handle.isOwned = SteamApps.BIsDlcInstalled(appId);
                sb.AppendLine("  isDLCInstalled with appId {0} returned {1}".FormatAs(handle.info.platformId, handle.isOwned.ToString()));

                UnityEngine.Debug.LogError(sb);
                UnityEngine.Debug.Log(sb);
            }
            else
            {
                UnityEngine.Debug.LogError(sb);
                UnityEngine.Debug.Log(sb);

                handle.isOwned = false;
            }
        }

		/// <summary>
		/// Tries every entry in the "dlc" folder under the install directory as an asset bundle.
		/// Entries that fail to load return null and are skipped. If the folder is missing, nothing
		/// is registered.
		/// </summary>
		override protected void LoadFromDefaultPath()
		{
			string appInstallPath = string.Empty;
			// Reads at most 256 characters of the install path.
			SteamApps.GetAppInstallDir(SteamUtils.GetAppID(), out appInstallPath, 256);
			appInstallPath = string.Format("{0}{1}dlc", appInstallPath, Path.DirectorySeparatorChar);

			if(!Directory.Exists(appInstallPath))
			{
				return;
			}

			string[] bundlesInSteamPath = Directory.GetFileSystemEntries(appInstallPath);
			foreach(string path in bundlesInSteamPath)
			{
				AssetBundle bundle = AssetBundle.LoadFromFile(path);
				if(bundle)
				{
					RegisterDLC(bundle);
				}
			}
		}
	}
}
