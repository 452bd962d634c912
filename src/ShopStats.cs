using System.Collections.Generic;

/// <summary>
/// The shop's modifiers by name (fasterWalkers, generousCustomers, repelThieves, luxury,
/// longerDays, patientCustomers, overcapacity, delay, hagglersReducedItems). ShopManager sets the
/// base values and decorations add and subtract their own; reading a name never set throws.
/// </summary>
public class ShopStats
{
	private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

	public float this[string key]
	{
		get { return _values[key]; }
		set { _values[key] = value; }
	}
}
