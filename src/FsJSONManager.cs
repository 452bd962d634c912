using System.IO;
using FullSerializer;

public static class FsJSONManager {
    private static readonly fsSerializer _serializer = new fsSerializer();

    public static void AddConverter(fsBaseConverter conv) {
        _serializer.AddConverter(conv);
    }

    public static void AddProcessor(fsObjectProcessor processor) {
        _serializer.AddProcessor(processor);
    }

    /// <summary>
    /// A missing file leaves instance unchanged and raises no error.
    /// </summary>
    public static void DeserializeFromFile<T>(string path, ref T instance, bool assert = false) {
        if (!File.Exists(path)) {
            return;
        }

        string text = File.ReadAllText(path);
        text = RemoveComments(text);
        Deserialize(text, ref instance, assert);
    }

    public static void Deserialize<T>(string text, ref T instance, bool assert = false) {
        text = RemoveComments(text);

        fsData data = fsJsonParser.Parse(text);
        // TryDeserialize writes into the existing instance. Unless assert is true, a failed result
        // is dropped without notice.
        fsResult res = _serializer.TryDeserialize(data, ref instance);

        if (assert) {
            res.AssertSuccess();
        }
    }

    public static void RawDeserializeFromFile(string path, out fsData instance) {
        if (!File.Exists(path)) {
            instance = fsData.Null;
            return;
        }

        string text = File.ReadAllText(path);
        text = RemoveComments(text);
        RawDeserialize(text, out instance);
    }

    public static void RawDeserialize(string text, out fsData instance) {
        text = RemoveComments(text);
        instance = fsJsonParser.Parse(text);
    }

    public static void RawDeserialize<T>(fsData data, ref T instance) {
        _serializer.TryDeserialize(data, ref instance);
    }

    public static void Serialize<T>(T obj, out fsData data) {
        _serializer.TrySerialize(obj, out data);
    }

    public static void SerializeToFile<T>(string path, T obj) {
        fsData data;
        // The serialize result is not checked, and the pretty-printed text replaces any existing
        // file.
        _serializer.TrySerialize(obj, out data);
        string text = fsJsonPrinter.PrettyJson(data);
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// Line comments go first, from "//" through the newline. A "//" inside a string value, such as
    /// a URL, is kept.
    /// </summary>
    private static string RemoveComments(string text) {
        int p = IndexOfLineComment(text);
        while (p != -1) {
            int idx = text.IndexOf('\n', p);
            text = idx == -1 ? text.Remove(p) : text.Remove(p, idx - p + 1);
            p = IndexOfLineComment(text);
        }

        p = text.IndexOf("/*");
        while (p != -1) {
            int idx = text.IndexOf("*/", p);
            if (idx == -1) {
                text = text.Remove(p);
                break;
            }

            int nextP = text.IndexOf("/*", p + 2);
            while (nextP != -1 && nextP < idx) {
                idx = text.IndexOf("*/", idx + 2);
                nextP = text.IndexOf("/*", nextP + 2);
            }

            text = text.Remove(p, idx - p + 2);
            p = text.IndexOf("/*");
        }

        return text;
    }

    private static int IndexOfLineComment(string text) {
        bool inString = false;
        // Each call rescans from the start because the text has been shortened. A backslash inside
        // a string skips the next character, so an escaped quote does not end the string.
        for (int i = 0; i < text.Length; i++) {
            char c = text[i];
            if (inString) {
                if (c == '\\') {
                    i++;
                } else if (c == '"') {
                    inString = false;
                }
            } else if (c == '"') {
                inString = true;
            } else if (c == '/' && i + 1 < text.Length && text[i + 1] == '/') {
                return i;
            }
        }
        return -1;
    }
}
