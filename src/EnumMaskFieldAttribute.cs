using System;
using UnityEngine;

/// <summary>Custom Enum field for proper work with [Flags] attribute</summary>
public class EnumMaskFieldAttribute : PropertyAttribute
{
	/// <summary>
	/// The enum type that the drawer shows as a multi-select mask.
	/// </summary>
	public readonly Type targetEnum;
	
	public EnumMaskFieldAttribute(Type e) {
		targetEnum = e;
	}
}
