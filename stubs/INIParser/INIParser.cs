// Stand-in for the third-party script INIParser (global namespace): reads and writes INI text
// ("[Section]" lines, "key=value" lines, ';' or '#' comment lines). Sections and keys match without
// regard to case; written values replace the old line in place, so comments and order survive.
// Formats: bools as 1/0 (true/false also read), numbers and dates in the invariant culture (dates
// as round-trip "o" text), byte arrays as hex.
using System;
using System.Collections.Generic;
using System.Globalization;

public class INIParser
{
	private readonly List<string> _lines = new List<string>();

	public void OpenFromString(string str)
	{
		_lines.Clear();
		if (!string.IsNullOrEmpty(str))
		{
			_lines.AddRange(str.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'));
			// A final newline leaves no line of its own.
			if (_lines.Count > 0 && _lines[_lines.Count - 1].Length == 0)
			{
				_lines.RemoveAt(_lines.Count - 1);
			}
		}
	}

	// Every write already lands in the text; opened from a string, there is no file to write.
	public void Flush()
	{
	}

	public override string ToString()
	{
		if (_lines.Count == 0)
		{
			return string.Empty;
		}
		return string.Join("\n", _lines) + "\n";
	}

	#region Read
	public string ReadValue(string SectionName, string Key, string DefaultValue)
	{
		int index = FindKey(SectionName, Key);
		return index < 0 ? DefaultValue : ValueOf(_lines[index]);
	}

	public bool ReadValue(string SectionName, string Key, bool DefaultValue)
	{
		string text = ReadValue(SectionName, Key, (string)null);
		long number;
		bool value;
		if (text == null)
		{
			return DefaultValue;
		}
		if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
		{
			return number != 0;
		}
		if (bool.TryParse(text, out value))
		{
			return value;
		}
		return DefaultValue;
	}

	public int ReadValue(string SectionName, string Key, int DefaultValue)
	{
		int value;
		string text = ReadValue(SectionName, Key, (string)null);
		return text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : DefaultValue;
	}

	public long ReadValue(string SectionName, string Key, long DefaultValue)
	{
		long value;
		string text = ReadValue(SectionName, Key, (string)null);
		return text != null && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : DefaultValue;
	}

	public double ReadValue(string SectionName, string Key, double DefaultValue)
	{
		double value;
		string text = ReadValue(SectionName, Key, (string)null);
		return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : DefaultValue;
	}

	public byte[] ReadValue(string SectionName, string Key, byte[] DefaultValue)
	{
		string text = ReadValue(SectionName, Key, (string)null);
		if (text == null)
		{
			return DefaultValue;
		}
		try
		{
			return Convert.FromHexString(text);
		}
		catch (FormatException)
		{
			return DefaultValue;
		}
	}

	public DateTime ReadValue(string SectionName, string Key, DateTime DefaultValue)
	{
		DateTime value;
		string text = ReadValue(SectionName, Key, (string)null);
		return text != null && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value) ? value : DefaultValue;
	}
	#endregion

	#region Write
	public void WriteValue(string SectionName, string Key, string Value)
	{
		string line = Key + "=" + (Value ?? string.Empty);
		int index = FindKey(SectionName, Key);
		if (index >= 0)
		{
			_lines[index] = line;
			return;
		}

		int section = FindSection(SectionName);
		if (section < 0)
		{
			if (_lines.Count > 0 && _lines[_lines.Count - 1].Trim().Length > 0)
			{
				_lines.Add(string.Empty);
			}
			_lines.Add("[" + SectionName + "]");
			_lines.Add(line);
			return;
		}

		// After the section's last non-blank line.
		int insertAt = section + 1;
		for (int i = section + 1; i < _lines.Count && !IsSection(_lines[i]); i++)
		{
			if (_lines[i].Trim().Length > 0)
			{
				insertAt = i + 1;
			}
		}
		_lines.Insert(insertAt, line);
	}

	public void WriteValue(string SectionName, string Key, bool Value)
	{
		WriteValue(SectionName, Key, Value ? "1" : "0");
	}

	public void WriteValue(string SectionName, string Key, int Value)
	{
		WriteValue(SectionName, Key, Value.ToString(CultureInfo.InvariantCulture));
	}

	public void WriteValue(string SectionName, string Key, long Value)
	{
		WriteValue(SectionName, Key, Value.ToString(CultureInfo.InvariantCulture));
	}

	public void WriteValue(string SectionName, string Key, double Value)
	{
		WriteValue(SectionName, Key, Value.ToString("R", CultureInfo.InvariantCulture));
	}

	public void WriteValue(string SectionName, string Key, byte[] Value)
	{
		WriteValue(SectionName, Key, Value == null ? string.Empty : Convert.ToHexString(Value));
	}

	public void WriteValue(string SectionName, string Key, DateTime Value)
	{
		WriteValue(SectionName, Key, Value.ToString("o", CultureInfo.InvariantCulture));
	}
	#endregion

	private static bool IsSection(string line)
	{
		string trimmed = line.Trim();
		return trimmed.Length >= 2 && trimmed[0] == '[' && trimmed[trimmed.Length - 1] == ']';
	}

	private static bool IsComment(string line)
	{
		string trimmed = line.TrimStart();
		return trimmed.StartsWith(";", StringComparison.Ordinal) || trimmed.StartsWith("#", StringComparison.Ordinal);
	}

	private static string ValueOf(string line)
	{
		return line.Substring(line.IndexOf('=') + 1).Trim();
	}

	private int FindSection(string sectionName)
	{
		for (int i = 0; i < _lines.Count; i++)
		{
			if (IsSection(_lines[i]) && string.Equals(_lines[i].Trim().Substring(1, _lines[i].Trim().Length - 2).Trim(), sectionName, StringComparison.OrdinalIgnoreCase))
			{
				return i;
			}
		}
		return -1;
	}

	private int FindKey(string sectionName, string key)
	{
		int section = FindSection(sectionName);
		if (section < 0)
		{
			return -1;
		}
		for (int i = section + 1; i < _lines.Count && !IsSection(_lines[i]); i++)
		{
			int equals = _lines[i].IndexOf('=');
			if (equals > 0 && !IsComment(_lines[i]) && string.Equals(_lines[i].Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
			{
				return i;
			}
		}
		return -1;
	}
}
