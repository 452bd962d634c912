using Steamworks;
using UnityEngine;

namespace EvsaLin.Platforms
{
	/// <summary>
	/// The game's session with the Steam client. The first use of Instance finds the manager in the
	/// scene or creates one; its Awake starts the client and Update runs the client's callbacks
	/// every frame. Platform.Init puts the cloud-save and achievement components on its object.
	/// </summary>
	[DisallowMultipleComponent]
	public class SteamManager : MonoBehaviour, IPlatformController
	{
		private static SteamManager s_instance;

		private bool m_bInitialized;

		public static SteamManager Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = FindObjectOfType<SteamManager>();
				}
				if (s_instance == null)
				{
					s_instance = new GameObject("SteamManager").AddComponent<SteamManager>();
				}
				return s_instance;
			}
		}

		public bool Initialized
		{
			get
			{
				return m_bInitialized;
			}
		}

		private void Awake()
		{
			// A second manager leaves the session to the first one.
			if (s_instance != null && s_instance != this)
			{
				Destroy(this);
				return;
			}
			s_instance = this;

			m_bInitialized = SteamAPI.Init();
			if (!m_bInitialized)
			{
				Debug.LogError("SteamManager - SteamAPI.Init() failed");
			}
		}

		private void Update()
		{
			if (m_bInitialized)
			{
				SteamAPI.RunCallbacks();
			}
		}
	}
}
