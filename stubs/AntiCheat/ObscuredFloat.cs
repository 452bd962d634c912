// Stand-in for the Anti-Cheat Toolkit plug-in (CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat): a
// float that the plug-in keeps encrypted in memory; here it simply holds its value, converting to
// and from float implicitly.
using System;
using System.Globalization;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredFloat : IEquatable<ObscuredFloat>
	{
		private float _value;

		private ObscuredFloat(float value)
		{
			_value = value;
		}

		public static implicit operator ObscuredFloat(float value)
		{
			return new ObscuredFloat(value);
		}

		public static implicit operator float(ObscuredFloat value)
		{
			return value._value;
		}

		public bool Equals(ObscuredFloat other)
		{
			return _value.Equals(other._value);
		}

		public override bool Equals(object obj)
		{
			return obj is ObscuredFloat && Equals((ObscuredFloat)obj);
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}

		public override string ToString()
		{
			return _value.ToString(CultureInfo.CurrentCulture);
		}

		public string ToString(string format)
		{
			return _value.ToString(format, CultureInfo.CurrentCulture);
		}
	}
}
