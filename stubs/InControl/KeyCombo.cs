// Stand-in for the InControl input plug-in (InControl.KeyCombo): up to eight keys pressed together,
// the control of a keyboard binding. ToString gives the key names joined by spaces.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace InControl
{
	/// <summary>
	/// Packs up to eight different keys into one value, one byte each in the order they were added;
	/// a ninth key or a repeated one is dropped, and equality, hashing and saving use only the
	/// count and the packed bytes. Unlike InControl's KeyCombo, this stub has no way to test
	/// whether the keys are held down.
	/// </summary>
	public struct KeyCombo : IEquatable<KeyCombo>
	{
		private const int MaxKeys = 8;

		// Eight keys packed one byte each; includeSize says how many are set.
		private int includeSize;
		private ulong includeData;

		public KeyCombo(params Key[] keys)
		{
			includeSize = 0;
			includeData = 0;
			foreach (Key key in keys)
			{
				AddInclude(key);
			}
		}

		public int IncludeCount
		{
			get { return includeSize; }
		}

		public Key GetInclude(int index)
		{
			if (index < 0 || index >= includeSize)
			{
				throw new IndexOutOfRangeException("Index " + index + " is out of the range 0.." + includeSize);
			}
			return (Key)((includeData >> (index * 8)) & 0xFF);
		}

		public void AddInclude(Key key)
		{
			if (includeSize == MaxKeys)
			{
				return;
			}
			for (int i = 0; i < includeSize; i++)
			{
				if (GetInclude(i) == key)
				{
					return;
				}
			}
			includeData |= ((ulong)(byte)key) << (includeSize * 8);
			includeSize++;
		}

		public void Clear()
		{
			includeSize = 0;
			includeData = 0;
		}

		public override string ToString()
		{
			var text = new StringBuilder();
			for (int i = 0; i < includeSize; i++)
			{
				if (i > 0)
				{
					text.Append(' ');
				}
				text.Append(KeyName(GetInclude(i)));
			}
			return text.ToString();
		}

		/// <summary>The name a key is shown with: "1" for Key1, "Num 1" for Pad1, "Left Shift"...</summary>
		public static string KeyName(Key key)
		{
			if (key >= Key.Key0 && key <= Key.Key9)
			{
				return ((int)(key - Key.Key0)).ToString();
			}
			if (key >= Key.Pad0 && key <= Key.Pad9)
			{
				return "Num " + (int)(key - Key.Pad0);
			}
			switch (key)
			{
				case Key.Backquote: return "`";
				case Key.Minus: return "-";
				case Key.Equals: return "=";
				case Key.LeftBracket: return "[";
				case Key.RightBracket: return "]";
				case Key.Backslash: return "\\";
				case Key.Semicolon: return ";";
				case Key.Quote: return "'";
				case Key.Comma: return ",";
				case Key.Period: return ".";
				case Key.Slash: return "/";
				case Key.PadDivide: return "Num /";
				case Key.PadMultiply: return "Num *";
				case Key.PadMinus: return "Num -";
				case Key.PadPlus: return "Num +";
				case Key.PadEnter: return "Num Enter";
				case Key.PadPeriod: return "Num .";
				case Key.PadEquals: return "Num =";
				case Key.Return: return "Enter";
				case Key.Escape: return "Esc";
			}
			// Words of the enum name: LeftShift gives "Left Shift".
			return Regex.Replace(key.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
		}

		internal void Save(BinaryWriter writer)
		{
			writer.Write(includeSize);
			writer.Write(includeData);
		}

		internal void Load(BinaryReader reader)
		{
			includeSize = reader.ReadInt32();
			includeData = reader.ReadUInt64();
			if (includeSize < 0 || includeSize > MaxKeys)
			{
				throw new InvalidDataException("Bad key combination size " + includeSize);
			}
		}

		public bool Equals(KeyCombo other)
		{
			return includeSize == other.includeSize && includeData == other.includeData;
		}

		public override bool Equals(object other)
		{
			return other is KeyCombo && Equals((KeyCombo)other);
		}

		public override int GetHashCode()
		{
			return includeData.GetHashCode() ^ includeSize;
		}

		public static bool operator ==(KeyCombo a, KeyCombo b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(KeyCombo a, KeyCombo b)
		{
			return !a.Equals(b);
		}
	}
}
