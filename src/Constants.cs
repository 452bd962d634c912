/*
 * Loads tuning values from a JSON text asset in Resources into one shared fsData tree and exposes
 * typed static getters. ReadFile or ReadDefaultFile must run first. Until then CheckKey fails and
 * every getter returns its fallback. Scalar getters return 0, an empty string, false or a zero
 * Color when the key is missing or the type is wrong; array getters return null.
 */
using FullSerializer;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;

public class Constants : ScriptableObject
{
    #region instance
    private static Constants _instance;
    /// <summary>
    /// Resolves the cached instance first, then the first Constants that
    /// Resources.FindObjectsOfTypeAll finds, then a new in-memory one. Unity's ! check treats a
    /// destroyed instance as missing, so it is resolved again.
    /// </summary>
    private static Constants Instance
    {
        get {

            if (!_instance)
            {
                Constants[] constantArray = Resources.FindObjectsOfTypeAll<Constants>();
                if (constantArray != null && constantArray.Length > 0)
                {
                    _instance = constantArray[0];
                }
            }

            if (!_instance)
            {
                _instance = CreateInstance<Constants>();
                _instance.Init();
            }
            return _instance;
        }
    }

    #endregion

    private void Init()
    {
        
    }

    /// <summary>
    /// Root of the parsed JSON. The getters only read it when it is a dictionary keyed by constant
    /// name.
    /// </summary>
    private fsData _values;

    public static void ReadDefaultFile()
    {
        ReadFile("constants");
    }

    /// <summary>
    /// file is a Resources path without an extension. Each call replaces the previously loaded
    /// values, and a missing asset makes Resources.Load return null so that .text throws.
    /// </summary>
    public static void ReadFile(string file)
    {
        FsJSONManager.RawDeserialize(Resources.Load<TextAsset>(file).text, out Instance._values);

        Debug.Log("CONSTANTS - ReadFile - Values.Count = " + Instance._values.AsDictionary.Count);
    }

    /// <summary>
    /// Every getter checks this first: it is false when nothing is loaded, when the root is not an
    /// object, or when the key is absent.
    /// </summary>
    private static bool CheckKey(string key)
    {
        return Instance._values != null &&  Instance._values.IsDictionary && Instance._values.AsDictionary.ContainsKey(key);
    }

    private static fsData GetValue(string key)
    {
        return Instance._values.AsDictionary[key];
    }

    public static float GetFloat(string key)
    {
        if (!CheckKey(key))
        {
            return 0;
        }

        fsData valueData = GetValue(key);
        // JSON integers arrive as Int64, so 3 is widened to 3.0 before the float cast. Strings,
        // bools and objects give 0.
        if (valueData.IsInt64)
        {
            valueData = new fsData((double) valueData.AsInt64);
        }
        else if (!valueData.IsDouble)
        {
            return 0;
        }

        return (float) valueData.AsDouble;
    }

    public static int GetInt(string key)
    {
        if (!CheckKey(key))
        {
            return 0;
        }

        fsData valueData = GetValue(key);
        // The long cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2. In an unchecked
        // context, the int cast wraps values outside int range.
        if (valueData.IsDouble)
        {
            valueData = new fsData((long)valueData.AsDouble);
        }
        else if(!valueData.IsInt64)
        {
            return 0;
        }

        return (int)valueData.AsInt64;
    }

    public static string GetString(string key)
    {
        if (!CheckKey(key))
        {
            return string.Empty;
        }

        fsData valueData = GetValue(key);
        // Numbers are turned into their ToString text, e.g. 5 becomes "5". Doubles are formatted
        // with the current culture.
        if (valueData.IsInt64)
        {
            valueData = new fsData(valueData.AsInt64.ToString());
        }
        else if (valueData.IsDouble)
        {
            valueData = new fsData(valueData.AsDouble.ToString());
        }
        else if (!valueData.IsString)
        {
            return string.Empty;
        }
        return valueData.AsString;
    }

    public static bool GetBool(string key)
    {
        if (!CheckKey(key))
        {
            return false;
        }

        fsData valueData = GetValue(key);
        // Only a JSON true or false counts. The string "true" or the number 1 returns false.
        if (!valueData.IsBool)
        {
            return false;
        }

        return valueData.AsBool;
    }

    public static Color GetColor(string key)
    {
        if(!CheckKey(key))
        {
            // new Color() is (0,0,0,0), which is transparent black.
            return new Color();
        }        

        fsData colorData = GetValue(key);
        if(!colorData.IsDictionary)
        {
            return new Color();
        }

        Dictionary<string, fsData> colorDict = colorData.AsDictionary;
        // Expects an object with r, g, b and a keys. If any key is missing, the dictionary lookup
        // throws KeyNotFoundException.
        return new Color((float)colorDict["r"].AsDouble, (float)colorDict["g"].AsDouble, (float)colorDict["b"].AsDouble, (float)colorDict["a"].AsDouble);
    }

    #region array
    //float
    public static float[] GetFloatArray(string key)
    {
        if (!CheckKey(key))
        {
            return null;
        }
        
        fsData arrayData = GetValue(key);
        if (!arrayData.IsList)
        {
            return null;
        }

        List<fsData> arrayList = new List<fsData>();
        // This is the lenient array getter. Integers widen, strings go through double.Parse and
        // throw on bad text, and any other value becomes 0. For example, [1, "2.5", true] gives
        // {1, 2.5, 0}.
        foreach (fsData i in arrayData.AsList)
        {
            if (i.IsDouble)
            {
                arrayList.Add(i);
            }
            else if (i.IsInt64)
            {
                arrayList.Add(new fsData((double) i.AsInt64));
            }
            else if (i.IsString)
            {
                arrayList.Add(new fsData(double.Parse(i.AsString)));
            }
            else
            {
                arrayList.Add(new fsData(0.0));
            }
        }
        return arrayList.ConvertAll(x => (float)x.AsDouble).ToArray();
    }

    //int
    public static int[] GetIntArray(string key)
    {
        if (!CheckKey(key))
        {
            return null;
        }


        fsData arrayData = GetValue(key);
        if (!arrayData.IsList)
        {
            return null;
        }

        List<fsData> arrayList = arrayData.AsList;
        // Unlike GetFloatArray, a single non-integer element such as 2.5 makes the whole result
        // null.
        if (!arrayList.TrueForAll(x => x.IsInt64))
        {
            return null;
        }

        return arrayList.ConvertAll(x => (int)x.AsInt64).ToArray();
    }

    //string
    public static string[] GetStringArray(string key)
    {
        if (!CheckKey(key))
        {
            return null;
        }


        fsData arrayData = GetValue(key);
        if (!arrayData.IsList)
        {
            return null;
        }

        List<fsData> arrayList = arrayData.AsList;
        // Any non-string element, such as a number, makes the result null.
        if (!arrayList.TrueForAll(x => x.IsString))
        {
            return null;
        }

        return arrayList.ConvertAll(x => x.AsString).ToArray();
    }

    //Color
    public static Color[] GetColorArray(string key)
    {
        if (!CheckKey(key))
        {
            return null;
        }


        fsData arrayData = GetValue(key);
        if (!arrayData.IsList)
        {
            return null;
        }

        List<fsData> arrayList = arrayData.AsList;
        // Every element must be an object, and each one is read with the r, g, b, a keys the same
        // way as GetColor.
        if (!arrayList.TrueForAll(x => x.IsDictionary))
        {
            return null;
        }

        return arrayList.ConvertAll(x => new Color((float)x.AsDictionary["r"].AsDouble, (float)x.AsDictionary["g"].AsDouble, (float)x.AsDictionary["b"].AsDouble, (float)x.AsDictionary["a"].AsDouble)).ToArray();
    }


    public static string[][] GetString2DArray(string key)
    {
        if (!CheckKey(key))
        {
            return null;
        }


        fsData arrayData = GetValue(key);
        if (!arrayData.IsList)
        {
            return null;
        }

        List<fsData> arrayList = arrayData.AsList;
        if (!arrayList.TrueForAll(x => x.IsList))
        {
            return null;
        }

        // Rows must all be lists with only string cells. Rows may differ in length, because each
        // row keeps its own length.
        if (!arrayList.TrueForAll(x => x.AsList.TrueForAll(y => y.IsString)))
        {
            return null;
        }

        return arrayList.ConvertAll(x => x.AsList.ConvertAll(y => y.AsString).ToArray()).ToArray();

    }

    public static int[][] GetInt2DArray(string key)
    {
        if (!CheckKey(key))
        {
            return null;
        }


        fsData arrayData = GetValue(key);
        if (!arrayData.IsList)
        {
            return null;
        }

        List<fsData> arrayList = arrayData.AsList;
        if (!arrayList.TrueForAll(x => x.IsList))
        {
            return null;
        }

        // Every cell must be an Int64. Any double anywhere makes the result null.
        if (!arrayList.TrueForAll(x => x.AsList.TrueForAll(y => y.IsInt64)))
        {
            return null;
        }

        return arrayList.ConvertAll(x => x.AsList.ConvertAll(y => (int)y.AsInt64).ToArray()).ToArray();

    }

    public static float[][] GetFloat2DArray(string key)
    {
        if (!CheckKey(key))
        {
            return null;
        }


        fsData arrayData = GetValue(key);
        if (!arrayData.IsList)
        {
            return null;
        }

        List<fsData> arrayList = arrayData.AsList;
        if (!arrayList.TrueForAll(x => x.IsList))
        {
            return null;
        }

        // Unlike GetFloatArray, every cell must already be a double, so an integer cell such as 2
        // makes the result null.
        if (!arrayList.TrueForAll(x => x.AsList.TrueForAll(y => y.IsDouble)))
        {
            return null;
        }

        return arrayList.ConvertAll(x => x.AsList.ConvertAll(y => (float)y.AsDouble).ToArray()).ToArray();

    }

    #endregion
}
