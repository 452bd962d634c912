using System;

namespace EvsaLin.Platforms
{
	/// <summary>
	/// The DLC bundles the platform finds, with their ownership. Only a valid handle (owned, fit
	/// for this game version and not downloading) may be used.
	/// </summary>
	public interface IDLCController
	{
		void Init();
		void CheckOwnership();
		void CheckDownloadProgress();
		DLCHandle GetByName(string name);
		DLCHandle[] GetByCategory(string category);
		DLCHandle[] GetLoadedDLCs(Predicate<DLCHandle> predicate = null);
	}
}
