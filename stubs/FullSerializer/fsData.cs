// Stand-in for the FullSerializer plug-in (FullSerializer.fsData): the parsed JSON tree. A node is
// null, a bool, a double, an Int64, a string, a list or a dictionary; whole JSON numbers stay Int64,
// numbers with a fraction or exponent are doubles.
using System;
using System.Collections.Generic;

namespace FullSerializer
{
	public sealed class fsData
	{
		// null, bool, double, long, string, List<fsData> or Dictionary<string, fsData>.
		private readonly object _value;

		public static readonly fsData Null = new fsData();

		public fsData()
		{
			_value = null;
		}

		public fsData(bool boolean)
		{
			_value = boolean;
		}

		public fsData(double f)
		{
			_value = f;
		}

		public fsData(long i)
		{
			_value = i;
		}

		public fsData(string str)
		{
			_value = str;
		}

		public fsData(List<fsData> list)
		{
			_value = list;
		}

		public fsData(Dictionary<string, fsData> dict)
		{
			_value = dict;
		}

		internal static fsData CreateDictionary()
		{
			return new fsData(new Dictionary<string, fsData>(StringComparer.Ordinal));
		}

		public bool IsNull
		{
			get { return _value == null; }
		}

		public bool IsDouble
		{
			get { return _value is double; }
		}

		public bool IsInt64
		{
			get { return _value is long; }
		}

		public bool IsBool
		{
			get { return _value is bool; }
		}

		public bool IsString
		{
			get { return _value is string; }
		}

		public bool IsDictionary
		{
			get { return _value is Dictionary<string, fsData>; }
		}

		public bool IsList
		{
			get { return _value is List<fsData>; }
		}

		public double AsDouble
		{
			get { return Cast<double>(); }
		}

		public long AsInt64
		{
			get { return Cast<long>(); }
		}

		public bool AsBool
		{
			get { return Cast<bool>(); }
		}

		public string AsString
		{
			get { return Cast<string>(); }
		}

		public Dictionary<string, fsData> AsDictionary
		{
			get { return Cast<Dictionary<string, fsData>>(); }
		}

		public List<fsData> AsList
		{
			get { return Cast<List<fsData>>(); }
		}

		// Like the plug-in, reading a node as another kind than it holds throws.
		private T Cast<T>()
		{
			if (_value is T)
			{
				return (T)_value;
			}
			throw new InvalidCastException("Unable to cast <" + this + "> (with type = " + (_value == null ? "null" : _value.GetType().Name) + ") to type " + typeof(T).Name);
		}

		public override string ToString()
		{
			return fsJsonPrinter.CompressedJson(this);
		}
	}
}
