/*
 * Static front for game options kept in a single INIParser, which lives on a ScriptableObject
 * singleton that is found or created on first access. ReadFile picks the INI bytes from the cloud
 * copy, or on first run from streaming assets, seeding the cloud copy. It decodes them as UTF-8
 * and loads the result into the parser, and LoadString then refreshes the options panel. Typed Get
 * and Set overloads read and write section/key values. Save serializes the parser and stores it
 * under options.ini.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class OptionsManager : ScriptableObject
{
    readonly INIParser parser = new INIParser();
    static OptionsManager _instance;

    /// <summary>
    /// Uses the first loaded OptionsManager found in memory, or else creates one; the Unity bool
    /// check also counts a destroyed instance as missing.
    /// </summary>
    static OptionsManager Instance
    {
        get
        {
            if (!_instance)
            {
                var instances = Resources.FindObjectsOfTypeAll<OptionsManager>();
                if (instances != null && instances.Length > 0)
                {
                    _instance = instances[0];
                }
            }

            if (!_instance)
            {
                _instance = ScriptableObject.CreateInstance<OptionsManager>();
            }

            return _instance;
        }
    }

    public static void ReadDefaultFile()
    {
        OptionsManager.ReadFile("options.ini");
    }

    public static void ReadFile(string file)
    {
        var data = string.Empty;
        // Builds, for example, streamingAssetsPath + "/" + "options.ini" on a platform whose
        // separator is '/'.
        var path = string.Join(
            Path.DirectorySeparatorChar.ToString(), new string[] { Application.streamingAssetsPath, file });

        Debug.Log(path);
        byte[] bytes = null;

        // Without a cloud copy, the bundled file is read and saved as the cloud copy, so later
        // reads take the saved version.
        if (!EvsaLin.Platforms.Platform.CloudSave.Exists(file))
        {
            bytes = EvsaLin.Platforms.Platform.FileSystem.ReadBytes(path);
            GameManager.SaveOptions(file, bytes);
        }
        else
        {
            bytes = GameManager.LoadOptions(file);
        }

        // Null or empty bytes still reset the parser, by loading an empty string.
        if (bytes != null && bytes.Length > 0)
        {
            data = Encoding.UTF8.GetString(bytes);
            OptionsManager.LoadString(data);
        }
        else
        {
            OptionsManager.LoadString(string.Empty);
        }
    }

    #region ReadFunctions
    /// <summary>
    /// The type of def chooses the overload and the returned type; def is returned when the key is
    /// missing.
    /// </summary>
    public static bool Get(string section, string key, bool def = false)
    {
        return Instance.parser.ReadValue(section, key, def);
    }

    public static string Get(string section, string key, string def = null)
    {
        return Instance.parser.ReadValue(section, key, def);
    }

    public static byte[] Get(string section, string key, byte[] def = null)
    {
        return Instance.parser.ReadValue(section, key, def);
    }

    public static double Get(string section, string key, double def = 0)
    {
        return Instance.parser.ReadValue(section, key, def);
    }

    public static int Get(string section, string key, int def = 0)
    {
        return Instance.parser.ReadValue(section, key, def);
    }

    public static long Get(string section, string key, long def = 0)
    {
        return Instance.parser.ReadValue(section, key, def);
    }

    public static DateTime Get(string section, string key, DateTime def = new DateTime())
    {
        return Instance.parser.ReadValue(section, key, def);
    }
    #endregion

    #region WriteFunctions
    public static void Set(string section, string key, bool v)
    {
        Instance.parser.WriteValue(section, key, v);
    }

    public static void Set(string section, string key, string v)
    {
        Instance.parser.WriteValue(section, key, v);
    }

    public static void Set(string section, string key, byte[] v)
    {
        Instance.parser.WriteValue(section, key, v);
    }

    public static void Set(string section, string key, double v)
    {
        Instance.parser.WriteValue(section, key, v);
    }

    public static void Set(string section, string key, int v)
    {
        Instance.parser.WriteValue(section, key, v);
    }

    public static void Set(string section, string key, long v)
    {
        Instance.parser.WriteValue(section, key, v);
    }

    public static void Set(string section, string key, DateTime v)
    {
        Instance.parser.WriteValue(section, key, v);
    }
    #endregion

    /// <summary>
    /// Flushes pending writes before serializing; empty output is not saved, so a stored file is
    /// never replaced by an empty one.
    /// </summary>
    public static void Save()
    {
        Instance.parser.Flush();
        var data = Instance.parser.ToString();
        if (!string.IsNullOrEmpty(data))
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            if (bytes != null && bytes.Length > 0)
            {
                GameManager.SaveOptions("options.ini", bytes);
            }
        }
    }

    public static string SaveString()
    {
        return Instance.parser.ToString();
    }

    /// <summary>
    /// Replaces the parser contents and then has OptionsPanel reload, so the panel reflects the
    /// newly loaded data.
    /// </summary>
    public static void LoadString(string data)
    {
        Instance.parser.OpenFromString(data);
        OptionsPanel.Load();
    }
}
