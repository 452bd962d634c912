/// <summary>
/// Small math helpers.
/// </summary>
public static class MathUtils
{
	/// <summary>
	/// The remainder of value divided by modulus, always from 0 to modulus - 1: -1 mod 5 is 4.
	/// </summary>
	public static int PositiveModulo(int value, int modulus)
	{
		int remainder = value % modulus;
		return remainder < 0 ? remainder + modulus : remainder;
	}
}
