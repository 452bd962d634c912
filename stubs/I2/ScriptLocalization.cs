// Stand-in for the I2 Localization plug-in (I2.Loc.ScriptLocalization): term lookup for scripts.
// A term without translation gives null, as LocalizationManager.GetTranslation does.
namespace I2.Loc
{
	public static class ScriptLocalization
	{
		public static string Get(string Term)
		{
			return LocalizationManager.GetTranslation(Term, LocalizationManager.IsRight2Left);
		}
	}
}
