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
	public class PlayerPrefsException : Exception
	{
		public PlayerPrefsException(string error) : base(error) { }
	}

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
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

		public static bool HasKey(string key)
		{
			lock (gate) return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (gate)
			{
				if (Values.Remove(key)) Save();
			}
		}

		public static void DeleteAll()
		{
			lock (gate)
			{
				Values.Clear();
				Save();
			}
		}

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
