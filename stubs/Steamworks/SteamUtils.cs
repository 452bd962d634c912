// Stand-in for the Steamworks.NET plug-in (Steamworks.SteamUtils): the running app's id, taken as
// the client does from the SteamAppId environment variable or steam_appid.txt in the working
// folder (0 when neither is there).
using System;
using System.IO;

namespace Steamworks
{
	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			uint id;
			string value = Environment.GetEnvironmentVariable("SteamAppId");
			if (string.IsNullOrEmpty(value) && File.Exists("steam_appid.txt"))
			{
				value = File.ReadAllText("steam_appid.txt");
			}
			if (value != null && uint.TryParse(value.Trim(), out id))
			{
				return new AppId_t(id);
			}
			return new AppId_t(0);
		}
	}
}
