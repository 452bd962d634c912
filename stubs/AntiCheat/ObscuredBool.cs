// Stand-in for the Anti-Cheat Toolkit plug-in (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool): a
// bool that the plug-in keeps encrypted in memory; here it simply holds its value, converting to
// and from bool implicitly.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredBool : IEquatable<ObscuredBool>
	{
		private bool _value;

		private ObscuredBool(bool value)
		{
			_value = value;
		}

		public static implicit operator ObscuredBool(bool value)
		{
			return new ObscuredBool(value);
		}

		public static implicit operator bool(ObscuredBool value)
		{
			return value._value;
		}

		public bool Equals(ObscuredBool other)
		{
			return _value == other._value;
		}

		public override bool Equals(object obj)
		{
			return obj is ObscuredBool && Equals((ObscuredBool)obj);
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}

		public override string ToString()
		{
			return _value.ToString();
		}
	}
}
