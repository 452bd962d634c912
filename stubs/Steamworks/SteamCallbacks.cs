// Stand-in for the Steamworks.NET plug-in (the callback result structs): the results that the
// stand-in services queue for SteamAPI.RunCallbacks, with the fields the game reads.
namespace Steamworks
{
	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	public struct NumberOfCurrentPlayers_t
	{
		public byte m_bSuccess;
		public int m_cPlayers;
	}

	public struct RemoteStorageFileWriteAsyncComplete_t
	{
		public EResult m_eResult;
	}

	public struct RemoteStorageFileReadAsyncComplete_t
	{
		public SteamAPICall_t m_hFileReadAsync;
		public EResult m_eResult;
		public uint m_nOffset;
		public uint m_cubRead;
	}
}
