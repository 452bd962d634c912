using System;

namespace EvsaLin.Platforms
{
	/// <summary>
	/// The user's files that the platform keeps (saves and options), by file name.
	/// </summary>
	public interface IPersistenFilesController
	{
		bool Exists(string file);
		byte[] ReadBytes(string file);
		bool WriteBytes(string file, byte[] data);
		void ExistsAsync(string file, Action<bool> callback, Action corruptedCallback);
		void ReadBytesAsync(string file, Action<byte[]> callback, Action corruptedCallback);
		void WriteBytesAsync(string file, byte[] data, Action callback);
	}
}
