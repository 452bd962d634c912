// Stand-in for the Steamworks.NET plug-in (Steamworks.SteamApps): the install folder is the running
// program's folder; no DLC is installed (none is paid for) and none downloads.
// MarkDlcInstalledForTest is the one stand-in-only member: only a test's own call may mark a DLC
// installed.
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
	public static class SteamApps
	{
		private static readonly HashSet<uint> _installedForTest = new HashSet<uint>();

		public static bool BIsDlcInstalled(AppId_t appID)
		{
			lock (_installedForTest)
			{
				return _installedForTest.Contains(appID.m_AppId);
			}
		}

		// Stand-in only, for tests: marks a DLC installed (or not again). Nothing else installs one.
		public static void MarkDlcInstalledForTest(AppId_t appID, bool installed = true)
		{
			lock (_installedForTest)
			{
				if (installed)
				{
					_installedForTest.Add(appID.m_AppId);
				}
				else
				{
					_installedForTest.Remove(appID.m_AppId);
				}
			}
		}

		// Nothing downloads: false, with no progress.
		public static bool GetDlcDownloadProgress(AppId_t nAppID, out ulong punBytesDownloaded, out ulong punBytesTotal)
		{
			punBytesDownloaded = 0;
			punBytesTotal = 0;
			return false;
		}

		// The folder of the running program, without a trailing separator; returns its length.
		public static uint GetAppInstallDir(AppId_t appID, out string pchFolder, uint cchFolderBufferSize)
		{
			pchFolder = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			return (uint)pchFolder.Length;
		}
	}
}
