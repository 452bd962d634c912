/*
 * Finds assets in loaded Unity asset bundles by matching a lowercased substring against each
 * bundle's asset paths, then loads the matches either at once or as async requests. The
 * single-result methods take the first matching path in the order the bundle lists its names.
 * Missing matches give null for the single and async-array forms, and an empty array for
 * LoadAllAssetsContaining.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public static class AssetBundleUtils
{


	static T GetAsset<T>(AssetBundle bundle, string path) where T : UnityEngine.Object
	{
		return bundle.LoadAsset<T>(path);
	}

	/// <summary>
	/// Appends the items of b that are not already in the result after all of a, keeping order and
	/// reference equality. For example, a = [x, y] and b = [y, z] gives a four-slot buffer [x, y,
	/// z, null], which is trimmed to [x, y, z].
	/// </summary>
	static T[] MergeUnique<T>(T[] a, T[] b) where T : class
	{
		var output = new T[a.Length + b.Length];
		int count = 0;
		//copy in those in a
		Array.Copy(a, output, a.Length);

		//copy in those in b not in a
		for (int i = 0; i < b.Length; i++)
		{
			var item = b[i];

			// The search runs over the whole buffer, so items added earlier from b also count, and
			// duplicates within b are dropped too.
			var exists = Array.Exists(output, x => x == item);

			if (!exists)
			{
				output[a.Length + count] = item;
				count++;
			}
		}
		//remove excess
		Array.Resize(ref output, a.Length + count);
		return output;
	}

	static string[] GetPaths(AssetBundle bundle)
	{
		return bundle.GetAllAssetNames();

	}

	/// <summary>
	/// Loads the first asset that contains this pattern in the asset name,a sset names are lowercase and must contain no extension, e.g. LoadAssetContaining<Mesh>("chain") -> "assets/scenes/dungeons/models/chain_01.asset"
	/// </summary>
	public static T LoadAssetContaining<T>(string filter) where T : UnityEngine.Object
	{
		// Bundles are searched in the order Unity returns them, and the first bundle with a match
		// wins.
		foreach (var bundle in AssetBundle.GetAllLoadedAssetBundles())
		{
			var asset = LoadAssetContaining<T>(bundle, filter);
			if (asset)
				return asset;
		}
		return null;
	}

	public static T LoadAssetContaining<T>(AssetBundle bundle, string filter) where T : UnityEngine.Object
	{
		T output = null;
		// The filter is lowercased so that it can match the lowercase names the bundle reports;
		// the match is a plain substring test, so "chain" also matches "chain_01" and "mychains".
		filter = filter.ToLower();

		var filenames = GetPaths(bundle);

		int i = Array.FindIndex(filenames, x => x.Contains(filter));

		if (i > -1)
		{
			output = GetAsset<T>(bundle, filenames[i]);
		}

		return output;
	}

	public static T[] LoadAllAssetsContaining<T>(AssetBundle bundle, string filter) where T : UnityEngine.Object
	{
		// A missing bundle gives null, but a bundle with no matches gives an empty array, so
		// callers can tell the two cases apart.
		if (!bundle)
			return null;

		filter = filter.ToLower();

		var filenames = GetPaths(bundle);

		List<string> found = new List<string>();
		for (int i = 0; i < filenames.Length; i++)
		{
			if (filenames[i].Contains(filter))
			{
				found.Add(filenames[i]);
			}
		}

		if (found.Count == 0)
		{
			return new T[0];
		}
		T[] output = new T[found.Count];
		for (int i = 0; i < found.Count; i++)
		{
			output[i] = GetAsset<T>(bundle, found[i]);
		}
		return output;
	}

	public static AssetBundleRequest LoadAssetAsyncContaining<T>(AssetBundle bundle, string filter) where T : UnityEngine.Object
	{
		AssetBundleRequest req = null;
		filter = filter.ToLower();

		var filenames = bundle.GetAllAssetNames();

		// Only the first matching path is requested; when nothing matches, the method returns null
		// and starts no load.
		int i = Array.FindIndex(filenames, x => x.Contains(filter));

		if (i > -1)
		{
			req = bundle.LoadAssetAsync<T>(filenames[i]);
		}

		return req;
	}

	public static AssetBundleRequest[] LoadAllAssetAsyncContaining<T>(AssetBundle bundle, string filter) where T : UnityEngine.Object
	{
		AssetBundleRequest[] output = null;
		filter = filter.ToLower();
		var filenames = bundle.GetAllAssetNames();

		string[] found = System.Array.FindAll(filenames, x => x.Contains(filter));

		// Unlike LoadAllAssetsContaining, no match leaves the result null rather than an empty
		// array.
		if (found != null && found.Length > 0)
		{
			output = new AssetBundleRequest[found.Length];
			for (int i = 0; i < found.Length; i++)
			{
				output[i] = bundle.LoadAssetAsync<T>(found[i]);
			}
		}
		return output;
	}
}
