// Stand-in for the I2 Localization plug-in (I2.Loc.TermsPopup): marks a string field as a term so
// the editor offers a list of terms. It has no effect at run time.
using System;

namespace I2.Loc
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class TermsPopup : Attribute
	{
		public string Filter;

		public TermsPopup(string filter = "")
		{
			Filter = filter;
		}
	}
}
