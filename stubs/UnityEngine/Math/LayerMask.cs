// Stand-in for the Unity engine (UnityEngine.LayerMask): a bit mask of layers, and the layer name table.
// The project's own layer table is not available here: Unity's built-in layers keep their numbers,
// and any other layer name gets the next free layer (8..31) the first time it is asked for, so
// NameToLayer/LayerToName/GetMask agree for the whole run.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		int m_Mask;

		static readonly object Sync = new object();
		static readonly string[] Names = CreateBuiltins();

		static string[] CreateBuiltins()
		{
			string[] names = new string[32];
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
			return names;
		}

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.m_Mask = intVal;
			return mask;
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			lock (Sync)
			{
				for (int i = 0; i < 32; i++)
				{
					if (Names[i] == layerName) return i;
				}
				for (int i = 8; i < 32; i++)
				{
					if (Names[i] == null)
					{
						Names[i] = layerName;
						return i;
					}
				}
				return -1;
			}
		}

		public static int GetMask(params string[] layerNames)
		{
			if (layerNames == null) throw new ArgumentNullException("layerNames");
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1) mask |= 1 << layer;
			}
			return mask;
		}
	}
}
