/*
 * Runs the game's music through MasterAudio PlaylistControllers, one for each context: main menu,
 * town and its character layers, shop, credits, each dungeon culture and its boss, the onsen and
 * the DLC areas. A switch usually snaps the new controller to volume 0, starts a named playlist on
 * it, and fades it up while the previous context fades out. Town and shop keep several controllers
 * playing at once and choose what is heard by volume instead of restarting playback. Callers reach
 * it through a lazily found singleton. Start subscribes the delayed shop start to the town-loaded
 * event and mutes the dungeon controllers. Several entry points stop every playlist through
 * StopAllMusic before they start their own.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class PlaylistManager : MonoBehaviour
{
    static PlaylistManager _instance;

    /// <summary>
    /// Searches the scene for the first PlaylistManager on first access and caches it. It yields
    /// null if none is loaded. Unity's overloaded == treats a destroyed object as null, so a
    /// destroyed instance triggers a new search.
    /// </summary>
    public static PlaylistManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PlaylistManager>();
            }

            return _instance;
        }
    }



    #region Playlist Controllers
    /// <summary>
    /// The controllers are assigned in the Inspector and used without null checks, so a missing
    /// assignment throws when a method that uses it runs.
    /// </summary>
    public PlaylistController mainMenuPlaylistController;
    public PlaylistController townPlaylistController;
    /// <summary>
    /// The five character layers play alongside the day or night town track. StartTownPlaylist
    /// starts them at zero volume, and TownResetVolumes fades them back out.
    /// </summary>
    public PlaylistController townBlacksmithPlaylistController;
    public PlaylistController townWitchPlaylistController;
    public PlaylistController townRivalPlaylistController;
    public PlaylistController townHawkerPlaylistController;
    public PlaylistController townBankerPlaylistController;
    /// <summary>
    /// The shop and open-shop controllers both keep playing, and StartOpenShopTrack and
    /// StartCloseShopTrack crossfade between them.
    /// </summary>
    public PlaylistController shopPlaylistController;
    public PlaylistController shopOpenPlaylistController;
    public PlaylistController townNightPlaylistController;
    public PlaylistController creditsPlaylistController;
    public PlaylistController introPlaylistController;
    /// <summary>
    /// Carries the onsen playlist. StartDungeonPlaylist treats its Playing state as onsen music
    /// that must be faded out.
    /// </summary>
    public PlaylistController genericDungeonPlaylistController;
    public PlaylistController golemDungeonPlaylistController;
    public PlaylistController golemBossPlaylistController;
    public PlaylistController forestDungeonPlaylistController;
    public PlaylistController forestBossPlaylistController;
    public PlaylistController desertDungeonPlaylistController;
    public PlaylistController desertBossPlaylistController;
    public PlaylistController techDungeonPlaylistController;
    public PlaylistController techBossPlaylistController;
    public PlaylistController unknownDungeonPlaylistController;
    public PlaylistController unknownBoss1PlaylistController;
    public PlaylistController unknownBoss2PlaylistController;
    /// <summary>
    /// Reused for the wanderer dungeon floors, the wanderer room playlist and both DLC boss phases,
    /// so starting one of these replaces whichever of them was playing.
    /// </summary>
    public PlaylistController wandererDungeonPlaylistController;
    #endregion



    private void Start()
    {
        // Whenever the town is loaded from the main menu, the shop music starts after a fixed
        // delay.
        GameManager.Instance.OnTownLoadedFromMainMenu += StartShopPlaylistInFixedTime;

        // Muting these five up front makes the first FadeToVolume(1, .5f) in StartDungeonPlaylist
        // rise from silence. It also keeps them from counting as audible in that method's
        // early-return check.
        golemDungeonPlaylistController.PlaylistVolume = 0f;
        golemBossPlaylistController.PlaylistVolume = 0f;
        forestDungeonPlaylistController.PlaylistVolume = 0f;
        desertDungeonPlaylistController.PlaylistVolume = 0f;
        techDungeonPlaylistController.PlaylistVolume = 0f;

    }
    public void StartMainMenuPlaylist()
    {
        // The zero-time fades reset the controller to silence and then to full volume, so any fade
        // left from an earlier visit to the menu cannot keep it quiet.
        StopAllMusic();
        mainMenuPlaylistController.FadeToVolume(0, 0, null);
        mainMenuPlaylistController.StartPlaylist("MainMenuPlaylist");
        mainMenuPlaylistController.FadeToVolume(1, 0, null);
    }

    /// <summary>
    /// Returns the town to its base mix. The day and night tracks are cut at once, the character
    /// layers fade out over one second, and the track for the current time of day fades back in
    /// over one second. Zeroing both base tracks first leaves only one of them audible after a
    /// day/night change.
    /// </summary>
    public void TownResetVolumes()
    {
        townPlaylistController.FadeToVolume(0, 0);
        townNightPlaylistController.FadeToVolume(0, 0);

        townBlacksmithPlaylistController.FadeToVolume(0, 1);
        townWitchPlaylistController.FadeToVolume(0, 1);
        townRivalPlaylistController.FadeToVolume(0, 1);
        townHawkerPlaylistController.FadeToVolume(0, 1);
        townBankerPlaylistController.FadeToVolume(0, 1);
        if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Day)
        {
            townPlaylistController.FadeToVolume(1, 1f);
        }
        else
        {
            townNightPlaylistController.FadeToVolume(1, 1f);
        }
    }

    /// <summary>
    /// Starts every town layer and then mutes all of them except the day or night track. The muted
    /// layers keep running, so raising one is a volume fade rather than a restart. When the hero is
    /// dead nothing starts, and since StopAllMusic has already run, the town stays silent.
    /// </summary>
    public void StartTownPlaylist()
    {
        StopAllMusic();
        if(!HeroMerchant.Instance.heroMerchantStats.isDead)
        {
            townBlacksmithPlaylistController.StartPlaylist("TownBlacksmithPlaylist");
            townWitchPlaylistController.StartPlaylist("TownWitchPlaylist");
            townRivalPlaylistController.StartPlaylist("TownRivalPlaylist");
            townHawkerPlaylistController.StartPlaylist("TownHawkerPlaylist");
            townBankerPlaylistController.StartPlaylist("TownBankerPlaylist");
            if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Day)
            {
                townPlaylistController.StartPlaylist("TownPlaylist");
            }
            else
            {
                townNightPlaylistController.StartPlaylist("TownNightPlaylist");
            }

            // These fades come after StartPlaylist, so their zero-time volumes override whatever
            // volume each controller starts with.
            townBlacksmithPlaylistController.FadeToVolume(0, 0);
            townWitchPlaylistController.FadeToVolume(0, 0);
            townRivalPlaylistController.FadeToVolume(0, 0);
            townHawkerPlaylistController.FadeToVolume(0, 0);
            townBankerPlaylistController.FadeToVolume(0, 0);
            townPlaylistController.FadeToVolume(0, 0);
            townNightPlaylistController.FadeToVolume(0, 0);
            if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Day)
            {
                townPlaylistController.FadeToVolume(1, 0);
            }
            else
            {
                townNightPlaylistController.FadeToVolume(1, 0);
            }
        }
    }

    /// <summary>
    /// MonoBehaviour.Invoke finds the method by its name string, so renaming StartShopPlaylist
    /// breaks this 3-second delayed call without a compile error.
    /// </summary>
    public void StartShopPlaylistInFixedTime()
    {
        Invoke("StartShopPlaylist", 3);
    }
    /// <summary>
    /// Starts both shop playlists together and makes one of them audible with a zero-length
    /// crossfade, chosen by whether the shop is open right now.
    /// </summary>
    public void StartShopPlaylist()
    {
        StopAllMusic();
        shopOpenPlaylistController.StartPlaylist("ShopOpenPlaylist");
        shopPlaylistController.StartPlaylist("ShopPlaylist");


        if (ShopManager.Instance.IsShopOpen())
            StartOpenShopTrack(0);
        else
            StartCloseShopTrack(0);
    }

    /// <summary>
    /// Crossfades from the closed-shop track to the open-shop track over fadeTime seconds. The open
    /// track is snapped to 0 first, so its fade always starts from silence. StartShopPlaylist
    /// passes 0 to make the switch immediate.
    /// </summary>
    public void StartOpenShopTrack(float fadeTime = 1f)
    {
        shopPlaylistController.FadeToVolume(0, fadeTime);
        shopOpenPlaylistController.FadeToVolume(0, 0f);
        shopOpenPlaylistController.FadeToVolume(1, fadeTime);

    }

    /// <summary>
    /// Mirror of StartOpenShopTrack: the open-shop track fades out, and the closed-shop track is
    /// snapped to 0 and faded up over fadeTime.
    /// </summary>
    public void StartCloseShopTrack(float fadeTime = 1f)
    {
        shopOpenPlaylistController.FadeToVolume(0, fadeTime);
        shopPlaylistController.FadeToVolume(0, 0f);
        shopPlaylistController.FadeToVolume(1, fadeTime);

    }

    #region Dungeon And Boss Playlist Calls
    /// <summary>
    /// Fades the current culture's dungeon controller out over one second and starts the wanderer
    /// playlist from silence, raising it over one second. A culture with no case here, such as
    /// Wanderer or Unknown, leaves previousPlaylist null, so only the new track starts.
    /// </summary>
    public void StartWandererPlaylist(int dungeonLevel, ItemMaster.Culture culture)
    {
        PlaylistController previousPlaylist = null;
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                previousPlaylist = golemDungeonPlaylistController;
                break;
            case ItemMaster.Culture.Forest:
                previousPlaylist = forestDungeonPlaylistController;
                break;
            case ItemMaster.Culture.Desert:
                previousPlaylist = desertDungeonPlaylistController;
                break;
            case ItemMaster.Culture.Tech:
                previousPlaylist = techDungeonPlaylistController;
                break;
        }

        // Unity's bool conversion is false for a null or destroyed controller, so the fade-out is
        // skipped when no culture matched.
        if (previousPlaylist)
        {
            previousPlaylist.FadeToVolume(0f, 1f); //setvol to 0 because we will use this function when stopping a playlist
        }

        wandererDungeonPlaylistController.FadeToVolume(0, 0);
        wandererDungeonPlaylistController.StartPlaylist("WandererPlaylist");
        wandererDungeonPlaylistController.FadeToVolume(1, 1f);
    }

    /// <summary>
    /// Works like StartWandererPlaylist, but it also fades out the Wanderer culture's controller,
    /// and the onsen playlist plays on the generic dungeon controller.
    /// </summary>
    public void StartOnsenPlaylist(int dungeonLevel, ItemMaster.Culture culture)
    {
        PlaylistController previousPlaylist = null;
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                previousPlaylist = golemDungeonPlaylistController;
                break;
            case ItemMaster.Culture.Forest:
                previousPlaylist = forestDungeonPlaylistController;
                break;
            case ItemMaster.Culture.Desert:
                previousPlaylist = desertDungeonPlaylistController;
                break;
            case ItemMaster.Culture.Tech:
                previousPlaylist = techDungeonPlaylistController;
                break;
            case ItemMaster.Culture.Wanderer:
                previousPlaylist = wandererDungeonPlaylistController;
                break;
        }

        if (previousPlaylist)
        {
            previousPlaylist.FadeToVolume(0f, 1f); //setvol to 0 because we will use this function when stopping a playlist
        }

        genericDungeonPlaylistController.FadeToVolume(0, 0);
        genericDungeonPlaylistController.StartPlaylist("OnsenPlaylist");
        genericDungeonPlaylistController.FadeToVolume(1, 1f);
    }

    /// <summary>
    /// Fades the onsen music out over one second and stops the playlist only in the fade's
    /// completion callback, so playback ends after the music is silent instead of being cut off.
    /// </summary>
    public void StopOnsenPlaylist(int dungeonLevel, ItemMaster.Culture culture)
    {
        genericDungeonPlaylistController.FadeToVolume(0, 1f, 
            delegate {
                genericDungeonPlaylistController.StopPlaylist();
            });
    }


    /// <summary>
    /// Starts or resumes the dungeon music for a culture and floor. Any running onsen music is
    /// faded out first. If a dungeon controller is already playing at a nonzero volume, the method
    /// returns without changing anything. Otherwise the floor selects a playlist name, which is
    /// started only if that controller is not already playing, and the controller then fades to
    /// full volume over half a second. Example: Golem at level 1 with the golem controller stopped
    /// starts GolemDungeonLevel1Playlist and fades it in.
    /// </summary>
    public void StartDungeonPlaylist(int dungeonLevel, ItemMaster.Culture culture)
    {
        // The onsen fade-out takes one second and finishes later, so the dungeon music below can
        // start while the onsen is still fading.
        if(genericDungeonPlaylistController.PlaylistState == PlaylistController.PlaylistStates.Playing)
        {
            StopOnsenPlaylist(dungeonLevel, culture);
        }

        //Shouldnt happend, but this will serve as a control to know if any of other tracks are being played
        if ((golemDungeonPlaylistController.PlaylistState == PlaylistController.PlaylistStates.Playing && golemBossPlaylistController.PlaylistVolume != 0) ||
            (forestDungeonPlaylistController.PlaylistState == PlaylistController.PlaylistStates.Playing && forestDungeonPlaylistController.PlaylistVolume != 0) ||
            (desertDungeonPlaylistController.PlaylistState == PlaylistController.PlaylistStates.Playing && desertDungeonPlaylistController.PlaylistVolume != 0) ||
            (techDungeonPlaylistController.PlaylistState == PlaylistController.PlaylistStates.Playing && techDungeonPlaylistController.PlaylistVolume != 0) ||
            (wandererDungeonPlaylistController.PlaylistState == PlaylistController.PlaylistStates.Playing && wandererDungeonPlaylistController.PlaylistVolume != 0))
        {
            // Returning leaves the current music as it is. A controller that is playing at volume
            // 0, such as one cut by StartBossPlaylist, does not block this method.
            Debug.Log("Some playlist is currentlyPlaying.");
            return;
        }

        // Each culture then switches on dungeonLevel. A level with no case starts nothing, but the
        // culture's fade to 1 still runs, which brings back a controller that is playing but
        // muted.
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                switch (dungeonLevel)
                {
                    case 0:
                        // Because of this Playing check, moving from level 0 to level 1 keeps the
                        // level 0 playlist running unless the controller was stopped in between.
                        if (golemDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            golemDungeonPlaylistController.StartPlaylist("GolemDungeonPlaylist");
                        }
                        break;
                    case 1:
                        if (golemDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            golemDungeonPlaylistController.StartPlaylist("GolemDungeonLevel1Playlist");
                        }
                        break;
                    case 2:
                        if (golemDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            golemDungeonPlaylistController.StartPlaylist("GolemDungeonLevel2Playlist");
                        }
                        break;
                }
                // Runs for every level of this culture, including unmatched ones. It restores the
                // volume after a zero fade from StartBossPlaylist, StartWandererPlaylist or the
                // Start method.
                golemDungeonPlaylistController.FadeToVolume(1f, .5f);
                break;
            case ItemMaster.Culture.Forest:
                switch (dungeonLevel)
                {
                    case 0:
                        if (forestDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            forestDungeonPlaylistController.StartPlaylist("ForestDungeonPlaylist");
                        }
                        break;
                    case 1:
                        if (forestDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            forestDungeonPlaylistController.StartPlaylist("ForestDungeonLevel1Playlist");
                        }
                        break;
                    case 2:
                        if (forestDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            forestDungeonPlaylistController.StartPlaylist("ForestDungeonLevel2Playlist");
                        }
                        break;
                }
                forestDungeonPlaylistController.FadeToVolume(1f, .5f);
                break;
            case ItemMaster.Culture.Desert:
                switch (dungeonLevel)
                {
                    case 0:
                        if (desertDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            desertDungeonPlaylistController.StartPlaylist("DesertDungeonPlaylist");
                        }
                        break;
                    case 1:
                        if (desertDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            desertDungeonPlaylistController.StartPlaylist("DesertDungeonLevel1Playlist");
                        }
                        break;
                    case 2:
                        if (desertDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            desertDungeonPlaylistController.StartPlaylist("DesertDungeonLevel2Playlist");
                        }
                        break;
                }
                desertDungeonPlaylistController.FadeToVolume(1f, .5f);
                break;
            case ItemMaster.Culture.Tech:
                switch (dungeonLevel)
                {
                    case 0:
                        if (techDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            techDungeonPlaylistController.StartPlaylist("TechDungeonPlaylist");
                        }
                        break;
                    case 1:
                        if (techDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            techDungeonPlaylistController.StartPlaylist("TechDungeonLevel1Playlist");
                        }
                        break;
                    case 2:
                        if (techDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            techDungeonPlaylistController.StartPlaylist("TechDungeonLevel2Playlist");
                        }
                        break;
                }
                techDungeonPlaylistController.FadeToVolume(1f, .5f);
                break;
            // Wanderer floors map to playlists two at a time: floors 0 and 1 play DLC_Floor_1-2,
            // floors 8 and 9 play DLC_Floor_9-10, and floor 10 or above starts nothing new.
            case ItemMaster.Culture.Wanderer:
                switch (dungeonLevel)
                {
                    case 0:
                    case 1:
                        if (wandererDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            wandererDungeonPlaylistController.StartPlaylist("DLC_Floor_1-2");
                        }
                        break;
                    case 2:
                    case 3:
                        if (wandererDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            wandererDungeonPlaylistController.StartPlaylist("DLC_Floor_3-4");
                        }
                        break;
                    case 4:
                    case 5:
                        if (wandererDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            wandererDungeonPlaylistController.StartPlaylist("DLC_Floor_5-6");
                        }
                        break;
                    case 6:
                    case 7:
                        if (wandererDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            wandererDungeonPlaylistController.StartPlaylist("DLC_Floor_7-8");
                        }
                        break;
                    case 8:
                    case 9:
                        if (wandererDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
                        {
                            wandererDungeonPlaylistController.StartPlaylist("DLC_Floor_9-10");
                        }
                        break;
                }
                
                wandererDungeonPlaylistController.FadeToVolume(1f, .5f);
                break;

        }
    }

    /// <summary>
    /// Cuts the culture's dungeon music to silence and starts its boss playlist at full volume with
    /// no fade. The dungeon controller is muted but not stopped, so a later StartDungeonPlaylist
    /// only fades it back in instead of restarting it. Unknown, Wanderer and any other culture
    /// leave the music unchanged.
    /// </summary>
    public void StartBossPlaylist(ItemMaster.Culture culture)
    {
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                golemDungeonPlaylistController.FadeToVolume(0f, 0f); // Switching from Dungeons to Boss must be instantaneus
                golemBossPlaylistController.StartPlaylist("GolemBossPlaylist");
                golemBossPlaylistController.FadeToVolume(1f, 0f);
                break;
            case ItemMaster.Culture.Forest:
                forestDungeonPlaylistController.FadeToVolume(0f, 0f);
                forestBossPlaylistController.StartPlaylist("ForestBossPlaylist");
                forestBossPlaylistController.FadeToVolume(1f, 0f);
                break;
            case ItemMaster.Culture.Desert:
                desertDungeonPlaylistController.FadeToVolume(0f, 0f);
                desertBossPlaylistController.StartPlaylist("DesertBossPlaylist");
                desertBossPlaylistController.FadeToVolume(1f, 0f);
                break;
            case ItemMaster.Culture.Tech:
                techDungeonPlaylistController.FadeToVolume(0f, 0f);
                techBossPlaylistController.StartPlaylist("TechBossPlaylist");
                techBossPlaylistController.FadeToVolume(1f, 0f);
                break;
            case ItemMaster.Culture.Unknown:
                break;
        }
    }

    /// <summary>
    /// Stops every playlist and then plays the chosen boss phase on the wanderer controller at full
    /// volume at once. Phase two replaces phase one rather than playing on top of it.
    /// </summary>
    public void StartDLCBossPlaylist(bool isPhaseOne)
    {
        StopAllPlaylists();

        if (isPhaseOne)
        {
            wandererDungeonPlaylistController.FadeToVolume(0f, 0f);
            wandererDungeonPlaylistController.StartPlaylist("DLC_Boss_Phase1");
            wandererDungeonPlaylistController.FadeToVolume(1f, 0f);
        }
        else
        {
            wandererDungeonPlaylistController.FadeToVolume(0f, 0f);
            wandererDungeonPlaylistController.StartPlaylist("DLC_Boss_Phase2");
            wandererDungeonPlaylistController.FadeToVolume(1f, 0f);
        }
    }
    /// <summary>
    /// Stops all playlists and starts the credits. The zero-time fade to 1 puts them at full volume
    /// immediately.
    /// </summary>
    public void StartCreditsPlaylist()
    {
        StopAllMusic(false);
        creditsPlaylistController.StartPlaylist("CreditsPlaylist");
        creditsPlaylistController.FadeToVolume(1, 0f);
    }
    #endregion

    #region Playlist and Ambient stoppers and pausers
    /// <summary>
    /// Stops every playlist MasterAudio knows of, not only the controllers listed in this class.
    /// </summary>
    public void StopAllPlaylists()
    {
        MasterAudio.StopAllPlaylists();
    }

    /// <summary>
    /// Fades the six dungeon-side controllers, and then every MasterAudio playlist, to volume 0
    /// over the given time (0.5 seconds by default). Nothing is stopped, so the playlists keep
    /// running and can be faded back up.
    /// </summary>
    public void FadeOutAllMusic(float time = 0.5f)
    {
        genericDungeonPlaylistController.FadeToVolume(0f, time);
        golemDungeonPlaylistController.FadeToVolume(0f, time);
        forestDungeonPlaylistController.FadeToVolume(0f, time);
        desertDungeonPlaylistController.FadeToVolume(0f, time);
        techDungeonPlaylistController.FadeToVolume(0f, time);
        wandererDungeonPlaylistController.FadeToVolume(0f, time);
        MasterAudio.FadeAllPlaylistsToVolume(0, time);
    }

    /// <summary>
    /// Stops every MasterAudio playlist at once, whereas FadeOutAllMusic only silences them.
    /// </summary>
    public void StopAllMusic(bool stopAmbients = true)
    {
        MasterAudio.StopAllPlaylists();
    }

    /// <summary>
    /// Fades all playlists to silence over one second without stopping them, and stops the current
    /// ambient sound through AmbientSoundManager.
    /// </summary>
    public void PauseAllPlaylists()
    {
        MasterAudio.FadeAllPlaylistsToVolume(0f, 1f);
        AmbientSoundManager.StopCurrentAmbient();
    }
    #endregion

    #region Miniboss DLC
    public PlaylistController minibossDLCFightPlaylistController;

    /// <summary>
    /// Fades the other music out over half a second while the miniboss playlist starts from silence
    /// and rises over one second, so the two overlap briefly.
    /// </summary>
    public void StartMinibossFightPlaylist()
    {
        FadeOutAllMusic();
        minibossDLCFightPlaylistController.FadeToVolume(0, 0);
        minibossDLCFightPlaylistController.StartPlaylist("DLC_Miniboss");
        minibossDLCFightPlaylistController.FadeToVolume(1, 1);
    }

    #region Stinger
    MasterAudio.Playlist currentPlaylistPlayingDLC;

    /// <summary>
    /// Both flags are set when either stinger starts and are cleared only by
    /// StopMinibossStingerDLC.
    /// </summary>
    bool stingerPlayed = false;
    bool stingerPlaying = false;
    /// <summary>
    /// Fades all music out over half a second and the miniboss fight track faster, over 0.2
    /// seconds, then plays the stinger as a one-shot sound over the silence.
    /// </summary>
    public void PlayMinibossStingerDLC()
    {
        stingerPlayed = true;
        stingerPlaying = true;
        FadeOutAllMusic();
        minibossDLCFightPlaylistController.FadeToVolume(0, 0.2f, () => {
        });
        MasterAudio.PlaySound("DLC_Stinger_Miniboss");
    }
    /// <summary>
    /// Stops every playing instance of the miniboss stinger and clears both flags. The music is not
    /// brought back here.
    /// </summary>
    public void StopMinibossStingerDLC()
    {
        stingerPlayed = false;
        stingerPlaying = false;
        MasterAudio.StopAllOfSound("DLC_Stinger_Miniboss");
    }

    /// <summary>
    /// No fade is applied, so the room stinger plays on top of whatever music is running.
    /// </summary>
    public void PlayShopStingerDLC()
    {
        stingerPlayed = true;
        stingerPlaying = true;
        MasterAudio.PlaySound("DLC_Stinger_WandererRoom");
    }
    /// <summary>
    /// Stops every instance of the room stinger. Unlike StopMinibossStingerDLC, it leaves both
    /// stinger flags set.
    /// </summary>
    public void StopShopStingerDLC()
    {
        MasterAudio.StopAllOfSound("DLC_Stinger_WandererRoom");
    }
    #endregion
    #endregion
}
