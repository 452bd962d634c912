// Stand-in for the Steamworks.NET plug-in (Steamworks.SteamFriends): the local player's name and the
// store overlay, which has nothing to show here.
namespace Steamworks
{
	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			return "Player";
		}

		// There is no overlay: the call has no effect.
		public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
		{
		}
	}
}
