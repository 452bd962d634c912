/*
 * Opens the Steam overlay store page for the configured app id, and does nothing when the Steam
 * client is not running.
 */
using UnityEngine;
using Steamworks;

public class SteamStoreController : EvsaLin.Platforms.IStoreController
{
    private const uint DlcStoreAppId = 0u;

    public void OpenStoreToDLC()
    {
        if(SteamAPI.IsSteamRunning())
        {
            SteamFriends.ActivateGameOverlayToStore(new AppId_t(DlcStoreAppId), EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
        }
    }
}
