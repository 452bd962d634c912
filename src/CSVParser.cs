using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;

public static class CSVParser
{
    private static bool IsLineValid(string line, char separator)
    {
        return (!string.IsNullOrEmpty(line) && line.IndexOf(separator) != -1);
    }

    /// <summary>
    /// A // comment is removed along with its newline, so the next line joins this one. For
    /// example, "a,b // x\nc,d" becomes "a,b c,d". A comment with no newline after it cuts off the
    /// rest of the text.
    /// </summary>
    private static string RemoveComments(string text)
    {
        // Remove all commented code
        int commentStart = text.IndexOf("//");
        while(commentStart != -1)
        {
            int endline = text.IndexOf("\n", commentStart);
            if(endline == -1)
                text = text.Remove(commentStart);
            else
                text = text.Remove(commentStart, endline-commentStart+1);

            commentStart = text.IndexOf("//");
        }

        // Remove all comment blocks
        int blockstart = text.IndexOf("/*");
        while(blockstart != -1)
        {
            int blockend = text.IndexOf("*/", blockstart);

            if(blockend == -1)
                text = text.Remove(blockstart);
            else
            {
                // Edge case where we have:
                // /* A /* comment */
                // /* Another comment */
                // Because we only use the first */ 
                int anotherblock = text.IndexOf("/*", blockstart + 2);
                while(anotherblock != -1 && anotherblock < blockend)
                {
                    blockend = text.IndexOf("*/", blockend + 2);
                    anotherblock = text.IndexOf("/*", anotherblock + 2);
                }

                text = text.Remove(blockstart, blockend-blockstart+2);
            }

            blockstart = text.IndexOf("/*");
        }

        return text;
    }

    public static void ParseText<T> (string text, List<T> list, char separator = ',')
    {
        Type itemType = typeof(T);
        FieldInfo[] fields = itemType.GetFields();

        string withoutcomments = RemoveComments(text);
        List<string> lines = new List<string>(withoutcomments.Split('\n'));
        foreach (string line in lines)
        {
            if(IsLineValid(line, separator))
            {
                string[] arr = line.Split(separator);

                // Rows with more or fewer cells than T has public fields are dropped without
                // error.
                if(fields.Length == arr.Length)
                {
                    var item = Activator.CreateInstance<T>();
                    for(int i = 0; i < arr.Length; i++)
                    {
                        FieldInfo field = fields[i];
                        Type fieldType = field.FieldType;
                        string s = arr[i].Trim();

                        // Errors from Enum.Parse, int.Parse or float.Parse propagate to the
                        // caller. float.Parse uses the current culture's decimal separator, and
                        // fields of other types keep their defaults.
                        if(fieldType.IsEnum)
                            field.SetValue(item, Enum.Parse(fieldType, s));
                        else if(fieldType.IsAssignableFrom(typeof(int)))
                            field.SetValue(item, int.Parse(s));
                        else if(fieldType.IsAssignableFrom(typeof(float)))
                            field.SetValue(item, float.Parse(s));
                        else if(fieldType.IsAssignableFrom(typeof(string)))
                            field.SetValue(item, s);
                    }
                    list.Add(item);
            
                }
            }
        }
    }
}
