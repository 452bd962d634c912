/*
 * Passes paths straight to System.IO and Unity's AssetBundle loader without resolving them against
 * any base folder. ReadBytes returns null for a missing file instead of throwing, and WriteBytes
 * overwrites any existing file.
 */
using System.IO;
using UnityEngine;

namespace EvsaLin.Platforms
{
    public class StandaloneFileSystemController : IStreamingFilesController
    {
        public bool Exists(string file)
        {
            return File.Exists(file);
        }

        public AssetBundle ReadAssetBundle(string file)
        {
            return AssetBundle.LoadFromFile(file);
        }

        public byte[] ReadBytes(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            return File.ReadAllBytes(filePath);
        }

        public void WriteBytes(string filePath, byte[] data)
        {
            File.WriteAllBytes(filePath, data);
        }
    }
}
