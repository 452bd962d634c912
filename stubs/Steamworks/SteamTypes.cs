// Stand-in for the Steamworks.NET plug-in (Steamworks value types): app ids, game ids, call handles
// and the result/flag enums that the game reads.
using System;

namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}

		public override string ToString()
		{
			return m_AppId.ToString();
		}
	}

	// A game id of an app: the app id in the low bits.
	public struct CGameID
	{
		public ulong m_GameID;

		public CGameID(AppId_t nAppID)
		{
			m_GameID = nAppID.m_AppId & 0xFFFFFFUL;
		}

		public static explicit operator ulong(CGameID that)
		{
			return that.m_GameID;
		}

		public override string ToString()
		{
			return m_GameID.ToString();
		}
	}

	public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
	{
		public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0xFFFFFFFFFFFFFFFFUL);

		public ulong m_SteamAPICall;

		public SteamAPICall_t(ulong value)
		{
			m_SteamAPICall = value;
		}

		public static bool operator ==(SteamAPICall_t x, SteamAPICall_t y)
		{
			return x.m_SteamAPICall == y.m_SteamAPICall;
		}

		public static bool operator !=(SteamAPICall_t x, SteamAPICall_t y)
		{
			return !(x == y);
		}

		public bool Equals(SteamAPICall_t other)
		{
			return m_SteamAPICall == other.m_SteamAPICall;
		}

		public override bool Equals(object other)
		{
			return other is SteamAPICall_t && Equals((SteamAPICall_t)other);
		}

		public override int GetHashCode()
		{
			return m_SteamAPICall.GetHashCode();
		}

		public override string ToString()
		{
			return m_SteamAPICall.ToString();
		}
	}

	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultFail = 2,
		k_EResultInvalidParam = 8,
		k_EResultFileNotFound = 9
	}

	public enum EOverlayToStoreFlag
	{
		k_EOverlayToStoreFlag_None = 0,
	}
}
