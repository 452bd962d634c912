using System;

namespace EvsaLin.Platforms
{
	/// <summary>
	/// A DLC the slot has taken in, by its internal id, with the DLC's own save data as text.
	/// Two entries with the same id are equal, so a list holds each DLC once through AddUnique.
	/// </summary>
	[Serializable]
	public class DLCSaveInfo
	{
		public string id;
		public string data;

		public DLCSaveInfo()
		{
		}

		public DLCSaveInfo(DLCInfo info)
		{
			id = info.internalId;
			data = string.Empty;
		}

		public override bool Equals(object obj)
		{
			DLCSaveInfo other = obj as DLCSaveInfo;
			return other != null && other.id == id;
		}

		public override int GetHashCode()
		{
			return id == null ? 0 : id.GetHashCode();
		}
	}
}
