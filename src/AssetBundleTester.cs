/*
 * Requests an asset bundle by name from ResourceController at start, and stores the loaded
 * AssetBundle when the handle's OnBundleLoaded event fires, detaching the handler then.
 */
using UnityEngine;
using EvsaLin.Resources;

public class AssetBundleTester : MonoBehaviour
{
	public AssetBundle bundle;
	public string bundleToLoad;
	public bool reload = false;

	BundleHandle _handle;

	void Start()
	{
		LoadBundle();
	}

	private void LoadBundle()
	{
		if (!string.IsNullOrEmpty(bundleToLoad))
		{
			_handle = ResourceController.GetBundle(bundleToLoad);
			_handle.LoadBundleAsync();
			_handle.OnBundleLoaded += BundleHandle_OnBundleLoaded;
		}
	}

	private void BundleHandle_OnBundleLoaded(AssetBundle obj)
	{
		_handle.OnBundleLoaded -= BundleHandle_OnBundleLoaded;
		bundle = obj;
	}

	private void Update()
	{
		// While reload stays set, a new load is requested every frame.
		if (reload)
		{
			LoadBundle();
		}
	}
}
