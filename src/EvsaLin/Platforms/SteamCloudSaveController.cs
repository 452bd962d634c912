/*
 * Implements persistent file access on Steam Remote Storage. The synchronous methods call Steam
 * directly and return its results. The async read and write methods store the caller's callbacks
 * in fields, and the Steam completion callbacks registered in Start invoke them. There is one slot
 * per callback kind, so a new request replaces any callback still pending from an earlier one.
 * Start waits for the platform controller before registering and logs the cloud flags and stored
 * files.
 */
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

namespace EvsaLin.Platforms
{
	[DisallowMultipleComponent]
	public class SteamCloudSaveController : MonoBehaviour, IPersistenFilesController 
	{
	    private CGameID m_GameID;
		private Callback<RemoteStorageFileWriteAsyncComplete_t> m_FileWriteAsync;
		private Callback<RemoteStorageFileReadAsyncComplete_t> m_FileReadAsync;

        /// <summary>
        /// Single slots shared by all requests: each async call overwrites them, and ExistsAsync
        /// also replaces the corrupted-read slot.
        /// </summary>
        private System.Action<bool> m_ExistsCallback;
        private System.Action<byte[]> m_ReadCallback;
        private System.Action m_ReadCorruptedCallback;
        private System.Action m_WriteCallback;

        IEnumerator Start()
        {
            while(!Platform.IsControllerInitialized)
            {
                yield return null;
            }
            m_GameID = new CGameID(SteamUtils.GetAppID());
            m_FileWriteAsync = Callback<RemoteStorageFileWriteAsyncComplete_t>.Create(OnFileWrited);
            m_FileReadAsync = Callback<RemoteStorageFileReadAsyncComplete_t>.Create(OnFileReaded);

            Debug.Log("SteamCloudSaveController - Initialized");
            Debug.Log("SteamCloudSaveController - IsCloudSaveEnabledForApp " + IsCloudEnabledForApp());
            Debug.Log("SteamCloudSaveController - IsCloudSaveEnabledForAccount " + IsCloudEnabledForAccount());

            EnumerateFiles();
        }

        /// <summary>
        /// Runs the write callback whatever m_eResult is, so it signals completion, not success;
        /// the slot is then cleared.
        /// </summary>
        private void OnFileWrited(RemoteStorageFileWriteAsyncComplete_t param)
        {
            Debug.Log("SteamCloudSaveController - File Write status " + param.m_eResult);
            if(m_WriteCallback != null)
            {
                m_WriteCallback();
            }
            m_WriteCallback = null;
        }

        /// <summary>
        /// On OK the bytes are copied into a buffer of m_cubRead bytes and passed on; any other
        /// result goes to the corrupted callback. Only the read slot is cleared, the corrupted slot
        /// stays set.
        /// </summary>
        private void OnFileReaded(RemoteStorageFileReadAsyncComplete_t param)
        {
            Debug.Log("SteamCloudSaveController - File Read status " + param.m_eResult);
            if(param.m_eResult == EResult.k_EResultOK)
            {
                byte[] bytesRead = new byte[param.m_cubRead];
                SteamRemoteStorage.FileReadAsyncComplete(param.m_hFileReadAsync, bytesRead, param.m_cubRead);

                if(m_ReadCallback != null)
                {
                    m_ReadCallback(bytesRead);
                }
            }
            else
            {
                if(m_ReadCorruptedCallback != null)
                {
                    m_ReadCorruptedCallback();
                }
            }
            m_ReadCallback = null;
        }

        public bool FileExists(string filename)
		{
            return SteamRemoteStorage.FileExists(filename);
		}

		public static bool IsCloudEnabledForAccount() 
		{
			return SteamRemoteStorage.IsCloudEnabledForAccount();
		}

		public static bool IsCloudEnabledForApp()
		{
			return SteamRemoteStorage.IsCloudEnabledForApp();
		}

		public static void SetCloudEnabledForApp(bool enabled)
		{
			SteamRemoteStorage.SetCloudEnabledForApp(enabled);
		}

        public bool Exists(string file)
        {
            return SteamRemoteStorage.FileExists(file);
        }

		/// <summary>
		/// data must be non-null since its Length is read; returns Steam's write result.
		/// </summary>
		public bool WriteBytes(string file, byte[] data)
		{
            return SteamRemoteStorage.FileWrite(file, data, data.Length);
        }

		/// <summary>
		/// Returns null for a missing file and an array of the file's reported size otherwise; a
		/// zero-size file gives an empty array.
		/// </summary>
		public byte[] ReadBytes(string file)
		{		
            if(SteamRemoteStorage.FileExists(file))
            {
                int size = SteamRemoteStorage.GetFileSize(file);
                byte[] bytesRead = new byte[size];
                SteamRemoteStorage.FileRead(file, bytesRead, size);
                return bytesRead;
            }
            return null;
        }

        /// <summary>
        /// The exists callback runs immediately with the synchronous result; corruptedCallback is
        /// only stored and is not called here.
        /// </summary>
        public void ExistsAsync(string file, System.Action<bool> callback, System.Action corruptedCallback)
        {
            m_ExistsCallback = callback;
            m_ReadCorruptedCallback = corruptedCallback;
            if(m_ExistsCallback != null)
            {
                m_ExistsCallback(SteamRemoteStorage.FileExists(file));
            }
        }

		public void WriteBytesAsync(string file, byte[] data, System.Action callback)
		{
            m_WriteCallback = callback;
            // When the returned call handle is Invalid, no completion callback follows, so the
            // stored write callback is run here instead.
            SteamAPICall_t call = SteamRemoteStorage.FileWriteAsync(file, data, (uint)data.Length);
            if(call == SteamAPICall_t.Invalid)
            {
                Debug.Log("SteamCloudSaveController - File Write failed");
                // The slot is cleared before the callback runs, so a callback that starts another
                // write keeps its new callback.
                System.Action writeCallback = m_WriteCallback;
                m_WriteCallback = null;
                if(writeCallback != null)
                {
                    writeCallback();
                }
            }
		}

		/// <summary>
		/// A missing file, an invalid call handle and a non-OK completion all end in the corrupted
		/// callback; only a successful completion reaches the read callback.
		/// </summary>
		public void ReadBytesAsync(string file, System.Action<byte[]> callback, System.Action corruptedCallback)
		{
            m_ReadCallback = callback;
            m_ReadCorruptedCallback = corruptedCallback;
            Debug.Log("SteamCloudSaveController - File Read All from " + file);
			if(SteamRemoteStorage.FileExists(file))
            {
                // Requests the whole file, from offset 0 to its reported size.
                uint size = (uint)SteamRemoteStorage.GetFileSize(file);
                SteamAPICall_t call = SteamRemoteStorage.FileReadAsync(file, 0, size);
                if(call == SteamAPICall_t.Invalid)
                {
                    if(m_ReadCorruptedCallback != null)
                    {
                        m_ReadCorruptedCallback();
                    }
                    Debug.Log("SteamCloudSaveController - File Read failed");
                }
            }
            else
            {
                if(m_ReadCorruptedCallback != null)
                {
                    m_ReadCorruptedCallback();
                }
                Debug.Log("SteamCloudSaveController - File Read failed");
            }
		}
        
        /// <summary>
        /// Logs each file Steam holds for this app as "name - size".
        /// </summary>
        public static void EnumerateFiles()
        {
            int files = SteamRemoteStorage.GetFileCount();
            for (int i = 0; i < files; i++)
            {
                int size;
                string fileName = SteamRemoteStorage.GetFileNameAndSize(i, out size);
                Debug.LogFormat("{0} - {1}", fileName, size);
            }
        }
	}
}
