// Stand-in for the I2 Localization plug-in (I2.Loc.ResourceManager and IResourceManager_Bundles): the
// scene-wide object through which the plug-in loads localized assets; scripts register their
// asset-bundle loaders with it.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public interface IResourceManager_Bundles
	{
		T LoadFromBundle<T>(string path) where T : Object;
	}

	public class ResourceManager : MonoBehaviour
	{
		private static ResourceManager mInstance;

		public List<IResourceManager_Bundles> mBundleManagers = new List<IResourceManager_Bundles>();

		/// <summary>The one in the scene, created (and kept across scene loads) on first use.</summary>
		public static ResourceManager pInstance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = FindObjectOfType<ResourceManager>();
				}
				if (mInstance == null)
				{
					var go = new GameObject("I2ResourceManager");
					mInstance = go.AddComponent<ResourceManager>();
					DontDestroyOnLoad(go);
				}
				return mInstance;
			}
		}
	}
}
