/*
 * Plays culture-specific dungeon sounds through MasterAudio. Door opening, door closing, boss-door
 * closing and falling floors each pick a sound group by culture and play it once, and a culture
 * with no case plays nothing. The Wanderer culture has only the normal door sounds. The class also
 * sets the dialogue group's volume and plays the UI selector sound, and callers reach it through a
 * singleton found in the scene on first access.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundManager : MonoBehaviour
{
    static SoundManager _instance;

    /// <summary>
    /// Finds the first SoundManager in the scene on first use and caches it. It yields null if none
    /// is loaded, so calls through it then throw.
    /// </summary>
    public static SoundManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<SoundManager>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// The Tech culture maps to the tesla_ sound groups, and Wanderer uses differently styled
    /// names, so group names do not follow the enum names.
    /// </summary>
    public void PlayNormalDoorOppening(ItemMaster.Culture culture)
    {
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                MasterAudio.PlaySound("golem_dungeon_normal_door_opening");
                break;
            case ItemMaster.Culture.Forest:
                MasterAudio.PlaySound("forest_dungeon_normal_door_opening");
                break;
            case ItemMaster.Culture.Desert:
                MasterAudio.PlaySound("desert_dungeon_normal_door_opening");
                break;
            case ItemMaster.Culture.Tech:
                MasterAudio.PlaySound("tesla_dungeon_normal_door_opening");
                break;
            case ItemMaster.Culture.Wanderer:
                MasterAudio.PlaySound("Wanderer_door_open");
                break;
        }
    }

    public void PlayNormalDoorClosing(ItemMaster.Culture culture)
    {
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                MasterAudio.PlaySound("golem_dungeon_normal_door_closing");
                break;
            case ItemMaster.Culture.Forest:
                MasterAudio.PlaySound("forest_dungeon_normal_door_closing");
                break;
            case ItemMaster.Culture.Desert:
                MasterAudio.PlaySound("desert_dungeon_normal_door_closing");
                break;
            case ItemMaster.Culture.Tech:
                MasterAudio.PlaySound("tesla_dungeon_normal_door_closing");
                break;
            case ItemMaster.Culture.Wanderer:
                MasterAudio.PlaySound("Wanderer_door_close");
                break;
        }
    }

    /// <summary>
    /// There is no Wanderer case, so boss doors in that culture play no closing sound here.
    /// </summary>
    public void PlayBossDoorClosing(ItemMaster.Culture culture)
    {
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                MasterAudio.PlaySound("golem_dungeon_boss_door_closing");
                break;
            case ItemMaster.Culture.Forest:
                MasterAudio.PlaySound("forest_dungeon_boss_door_closing");
                break;
            case ItemMaster.Culture.Desert:
                MasterAudio.PlaySound("desert_dungeon_boss_door_closing");
                break;
            case ItemMaster.Culture.Tech:
                MasterAudio.PlaySound("tesla_dungeon_boss_door_closing");
                break;
        }
    }

    /// <summary>
    /// Only the four original cultures have falling-floor sounds, so any other culture plays
    /// nothing.
    /// </summary>
    public void PlayFallingFloor(ItemMaster.Culture culture)
    {
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                MasterAudio.PlaySound("golem_dungeon_fallingfloor");
                break;
            case ItemMaster.Culture.Forest:
                MasterAudio.PlaySound("forest_dungeon_fallingfloor");
                break;
            case ItemMaster.Culture.Desert:
                MasterAudio.PlaySound("desert_dungeon_fallingfloor");
                break;
            case ItemMaster.Culture.Tech:
                MasterAudio.PlaySound("tesla_dungeon_fallingfloor");
                break;
        }
    }

    /// <summary>
    /// Sets the volume of the whole citizen dialogue group. vol is passed to MasterAudio unchanged,
    /// with no clamping.
    /// </summary>
    public void SetDialogueVolume(float vol)
    {
        MasterAudio.SetGroupVolume("gui_citizen_dialogue", vol);
    }

    #region UI Sounds
    /// <summary>
    /// Plays the GUI selector movement sound once for each call.
    /// </summary>
    public void PlayUIMovement()
    {
        MasterAudio.PlaySound("gui_selector_movement");
    }
    #endregion

}
