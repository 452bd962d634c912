// Stand-in for the Steamworks.NET plug-in (Steamworks.SteamRemoteStorage): cloud files are files in a
// local folder, "steam-remote" under $GAME_DATA_PATH (or ~/.local/share/game-stub when that is not
// set). The async calls do their work at once and queue their completion result for
// SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		private static bool _cloudEnabledForApp = true;
		private static readonly Dictionary<ulong, byte[]> _pendingReads = new Dictionary<ulong, byte[]>();

		private static string Folder
		{
			get
			{
				string root = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(root))
				{
					root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-stub");
				}
				return Path.Combine(root, "steam-remote");
			}
		}

		private static string PathOf(string pchFile)
		{
			return Path.Combine(Folder, pchFile);
		}

		public static bool IsCloudEnabledForAccount()
		{
			return true;
		}

		public static bool IsCloudEnabledForApp()
		{
			return _cloudEnabledForApp;
		}

		public static void SetCloudEnabledForApp(bool bEnabled)
		{
			_cloudEnabledForApp = bEnabled;
		}

		public static bool FileExists(string pchFile)
		{
			return !string.IsNullOrEmpty(pchFile) && File.Exists(PathOf(pchFile));
		}

		public static int GetFileSize(string pchFile)
		{
			return FileExists(pchFile) ? (int)new FileInfo(PathOf(pchFile)).Length : 0;
		}

		// Writes the first cubData bytes of pvData.
		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			if (string.IsNullOrEmpty(pchFile) || pvData == null || cubData < 0 || cubData > pvData.Length)
			{
				return false;
			}
			string path = PathOf(pchFile);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				stream.Write(pvData, 0, cubData);
			}
			return true;
		}

		// Reads up to cubDataToRead bytes into pvData; returns the count read (0 for a missing file).
		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			if (!FileExists(pchFile))
			{
				return 0;
			}
			byte[] bytes = File.ReadAllBytes(PathOf(pchFile));
			int count = Math.Min(Math.Min(bytes.Length, cubDataToRead), pvData.Length);
			Array.Copy(bytes, pvData, count);
			return count;
		}

		public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData)
		{
			if (!FileWrite(pchFile, pvData, (int)cubData))
			{
				return SteamAPICall_t.Invalid;
			}
			return CallbackDispatcher.PostCallResult(new RemoteStorageFileWriteAsyncComplete_t { m_eResult = EResult.k_EResultOK });
		}

		// Invalid for a missing file or an offset past its end; the bytes are fetched with
		// FileReadAsyncComplete once the completion arrives.
		public static SteamAPICall_t FileReadAsync(string pchFile, uint nOffset, uint cubToRead)
		{
			if (!FileExists(pchFile))
			{
				return SteamAPICall_t.Invalid;
			}
			byte[] bytes = File.ReadAllBytes(PathOf(pchFile));
			if (nOffset > bytes.Length)
			{
				return SteamAPICall_t.Invalid;
			}
			int count = (int)Math.Min(cubToRead, (uint)bytes.Length - nOffset);
			var read = new byte[count];
			Array.Copy(bytes, (int)nOffset, read, 0, count);

			SteamAPICall_t call = CallbackDispatcher.NewCall();
			_pendingReads[call.m_SteamAPICall] = read;
			CallbackDispatcher.PostCallResult(new RemoteStorageFileReadAsyncComplete_t { m_hFileReadAsync = call, m_eResult = EResult.k_EResultOK, m_nOffset = nOffset, m_cubRead = (uint)count }, call);
			return call;
		}

		public static bool FileReadAsyncComplete(SteamAPICall_t hReadCall, byte[] pvBuffer, uint cubToRead)
		{
			byte[] read;
			if (!_pendingReads.TryGetValue(hReadCall.m_SteamAPICall, out read))
			{
				return false;
			}
			_pendingReads.Remove(hReadCall.m_SteamAPICall);
			Array.Copy(read, pvBuffer, (int)Math.Min(Math.Min(cubToRead, (uint)read.Length), (uint)pvBuffer.Length));
			return true;
		}

		public static int GetFileCount()
		{
			return ListFiles().Count;
		}

		public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes)
		{
			List<string> files = ListFiles();
			if (iFile < 0 || iFile >= files.Count)
			{
				pnFileSizeInBytes = 0;
				return string.Empty;
			}
			pnFileSizeInBytes = GetFileSize(files[iFile]);
			return files[iFile];
		}

		// Names relative to the folder, '/'-separated, in ordinal order.
		private static List<string> ListFiles()
		{
			var names = new List<string>();
			string folder = Folder;
			if (Directory.Exists(folder))
			{
				foreach (string path in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
				{
					names.Add(Path.GetRelativePath(folder, path).Replace(Path.DirectorySeparatorChar, '/'));
				}
			}
			names.Sort(StringComparer.Ordinal);
			return names;
		}
	}
}
