using UnityEngine;

namespace EvsaLin.Platforms
{
	/// <summary>
	/// Files shipped with the game, by path.
	/// </summary>
	public interface IStreamingFilesController
	{
		bool Exists(string file);
		byte[] ReadBytes(string filePath);
		void WriteBytes(string filePath, byte[] data);
		AssetBundle ReadAssetBundle(string file);
	}
}
