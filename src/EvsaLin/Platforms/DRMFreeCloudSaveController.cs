/*
 * Stores save files directly under Application.persistentDataPath for the DRM-free build. The
 * synchronous methods do the file work; the asynchronous ones have empty bodies and never call
 * their callbacks.
 */
using System;
using System.IO;
using UnityEngine;

namespace EvsaLin.Platforms
{
    public class DRMFreeCloudSaveController : IPersistenFilesController
    {
        public bool Exists(string file)
        {
            // The name is joined to the data path with the platform separator without any check,
            // so it can point into subfolders.
            string filePath = string.Join(Path.DirectorySeparatorChar.ToString(), new string[] { Application.persistentDataPath, file });
            return File.Exists(filePath);
        }

        public void ExistsAsync(string file, Action<bool> callback, Action corruptedCallback = null)
        {
            
        }

        public byte[] ReadBytes(string file)
        {
            string filePath = string.Join(Path.DirectorySeparatorChar.ToString(), new string[] { Application.persistentDataPath, file });
            return File.ReadAllBytes(filePath);
        }

        public void ReadBytesAsync(string file, Action<byte[]> callback, Action corruptedCallback)
        {
            
        }

        public bool WriteBytes(string file, byte[] data)
        {
            string filePath = string.Join(Path.DirectorySeparatorChar.ToString(), new string[] { Application.persistentDataPath, file });
            File.WriteAllBytes(filePath, data);
            // Always returns true; a failed write shows up as an exception from File.WriteAllBytes
            // instead.
            return true;
        }

        public void WriteBytesAsync(string file, byte[] data, Action callback)
        {
            
        }
    }
}
