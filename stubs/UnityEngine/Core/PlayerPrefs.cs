// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): small key/value settings kept in a JSON file
// (playerprefs.json) in Application.persistentDataPath. Values are read when first needed (again when the
// folder changes) and written by Save and on every change.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object gate = new object();
		static Dictionary<string, object> values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || loadedFrom != path)
				{
					values = new Dictionary<string, object>();
					loadedFrom = path;
					if (File.Exists(path))
					{
						try
						{
							JObject root = JObject.Parse(File.ReadAllText(path));
							foreach (KeyValuePair<string, JToken> p in root)
							{
								JToken t = p.Value;
								if (t.Type == JTokenType.Integer) values[p.Key] = (int)t;
								else if (t.Type == JTokenType.Float) values[p.Key] = (float)t;
								else values[p.Key] = (string)t;
							}
						}
						catch (Exception e)
						{
							Debug.LogWarning("PlayerPrefs: unreadable file " + path + ": " + e.Message);
						}
					}
				}
				return values;
			}
		}

		static void Set(string key, object value)
		{
			lock (gate)
			{
				Values[key] = value;
				// Every Set writes the whole file in this stub; Unity keeps changes in memory and
				// writes them on Save or when the application quits.
				Save();
			}
		}

		static T Get<T>(string key, T defaultValue)
		{
			lock (gate)
			{
				object v;
				if (Values.TryGetValue(key, out v) && v is T) return (T)v;
				return defaultValue;
			}
		}

		public static void SetInt(string key, int value) { Set(key, value); }

		public static void Save()
		{
			lock (gate)
			{
				Dictionary<string, object> v = Values;
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(v, Formatting.Indented));
			}
		}
	}
}
