/*
 * Holds enemy stat modifiers read from JSON: one base table from Resources and one table per DLC
 * bundle, looked up by key. Instance returns an already loaded asset of this type if one exists,
 * and otherwise creates one. The read methods must run before GetModificator, which checks the
 * base table first and then the DLC tables.
 */
using System.Collections.Generic;
using EvsaLin.Platforms;
using UnityEngine;

public class EnemyStatManager : ScriptableObject
{
	private static EnemyStatManager _instance;

	private Dictionary<string, EnemyStatModificator> _mods = new Dictionary<string, EnemyStatModificator>();

	/// <summary>
	/// Keyed by DLC handle, so reading the same DLC again replaces its table instead of adding a
	/// second one.
	/// </summary>
	private Dictionary<DLCHandle, Dictionary<string, EnemyStatModificator>> _dlcMods = new Dictionary<DLCHandle, Dictionary<string, EnemyStatModificator>>();

	public static EnemyStatManager Instance
	{
		get
		{
			if (!_instance)
			{
				EnemyStatManager[] array = Resources.FindObjectsOfTypeAll<EnemyStatManager>();
				if (array != null && array.Length > 0)
				{
					_instance = array[0];
				}
			}
			if (!_instance)
			{
				_instance = ScriptableObject.CreateInstance<EnemyStatManager>();
				_instance.Init();
			}
			return _instance;
		}
	}

	private void Init()
	{
	}

	public void ReadDefaultFile()
	{
		ReadFile("enemy_stats");
	}

	public void ReadFile(string file)
	{
		// file must name a TextAsset under a Resources folder, and its JSON maps each key to a
		// modifier.
		FsJSONManager.Deserialize<Dictionary<string, EnemyStatModificator>>(Resources.Load<TextAsset>(file).text, ref _mods, false);
	}

	public void ReadFromDLC(DLCHandle handle)
	{
		TextAsset textAsset = AssetBundleUtils.LoadAssetContaining<TextAsset>(handle.bundle, "enemy_stats.json");
		// If the bundle has no such file, any table read earlier for this handle is kept.
		if ((bool)textAsset)
		{
			_dlcMods.Remove(handle);
			Dictionary<string, EnemyStatModificator> value = new Dictionary<string, EnemyStatModificator>();
			FsJSONManager.Deserialize<Dictionary<string, EnemyStatModificator>>(textAsset.text, ref value, false);
			_dlcMods.Add(handle, value);
		}
	}

	public void GetModificator(string key, out EnemyStatModificator normal, out EnemyStatModificator champion)
	{
		// If no table holds the key, the out value stays at its default. Both outputs follow the
		// same lookup order, so they get the same entry.
		if (!_mods.TryGetValue(key, out normal))
		{
			foreach (KeyValuePair<DLCHandle, Dictionary<string, EnemyStatModificator>> dlcMod in _dlcMods)
			{
				if (dlcMod.Value.TryGetValue(key, out normal))
				{
					break;
				}
			}
		}
		if (!_mods.TryGetValue(key, out champion))
		{
			foreach (KeyValuePair<DLCHandle, Dictionary<string, EnemyStatModificator>> dlcMod2 in _dlcMods)
			{
				if (dlcMod2.Value.TryGetValue(key, out champion))
				{
					break;
				}
			}
		}
	}
}
