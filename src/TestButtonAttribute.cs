using System;

/// <summary>
/// Marks a field under which the inspector shows a button that calls a method of the component,
/// to try it by hand. It changes nothing at run time.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class TestButtonAttribute : Attribute
{
	public readonly string nameMethod;
	public readonly string methodToCall;
	public readonly int order;

	public TestButtonAttribute(string nameMethod, string methodToCall, int order = 0)
	{
		this.nameMethod = nameMethod;
		this.methodToCall = methodToCall;
		this.order = order;
	}
}
