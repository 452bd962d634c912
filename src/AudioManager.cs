/*
 * Plays UI, effect and music clips through two pools of AudioSources owned by a single
 * AudioManager. MyAudioClip wraps a clip with a volume and asks the manager to play it on the
 * first idle source of the FX or looped pool, remembering that source so Stop can halt it. The
 * manager builds both pools in Start, honors separate mute flags for effects and music, and writes
 * those flags to PlayerPrefs when toggled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class MyAudioClip
{
	public AudioClip clip;
	[HideInInspector] public AudioSource currentAudioSource;
	[Range(0f, 1f)] public float volume =1f;

	/// <summary>
	/// FXPlay uses the FX pool under FXMute; MusicPlay and LoopedPlay both use the looped pool
	/// under musicMute and differ only in the loop flag.
	/// </summary>
	public void FXPlay()
	{
		AudioManager.Instance.playInFreeAudioSource(this, AudioManager.Instance.FXAudioSources, volume, false, AudioManager.Instance.FXMute);
	}
	public void MusicPlay()
	{
		AudioManager.Instance.playInFreeAudioSource(this, AudioManager.Instance.LoopedAudioSource, volume, false, AudioManager.Instance.musicMute);
	}
	public void LoopedPlay()
	{
		AudioManager.Instance.playInFreeAudioSource(this, AudioManager.Instance.LoopedAudioSource, volume, true, AudioManager.Instance.musicMute);
	}
	/// <summary>
	/// Does nothing if the clip was never played.
	/// </summary>
	public void Stop()
	{
		if (currentAudioSource != null)
		{
		    currentAudioSource.Stop();
		}
	}


}


public class AudioManager : MonoBehaviour {
    private static AudioManager _instance;
 
    public int MAX_AUDIOSOURCES = 10;
    Camera audioCamera;
    [HideInInspector] public List<AudioSource> LoopedAudioSource;
    [HideInInspector] public  List<AudioSource> FXAudioSources;

    //SCENE
    public MyAudioClip mainMenuMusic;
    //UI
    public MyAudioClip acceptButton;
    public MyAudioClip changeButton;
    public MyAudioClip gameStartButton;
    public MyAudioClip mainMenuChangeButton;
    //INVENTORY
    public MyAudioClip openInventory;
    public MyAudioClip closeInventory;
    //BOOK
    public MyAudioClip openBook;
    public MyAudioClip closeBook;
    //SHOP
    public MyAudioClip cashRegister;
    public MyAudioClip openShop;
    public MyAudioClip closeShop;
    //DUNGEON ENTRANCE
    public MyAudioClip openDoor;
    public MyAudioClip closeDoor;
    //BOSS GOLEM
    public MyAudioClip bossGolemMusic;
    public MyAudioClip bossGolemWakeUpSound;
    public MyAudioClip bossGolemDoorClosing;
    //WILL
    public MyAudioClip shortSwordHitHardEnemy;
    public MyAudioClip shortSwordHitSoftEnemy;
    public MyAudioClip shortSwordWoosh;
    public MyAudioClip shieldHitHard;
    public MyAudioClip shieldHitSoft;
    public MyAudioClip bigSwordHitHardEnemy;
    public MyAudioClip bigSwordHitSoftEnemy;
    public MyAudioClip bigSwordMainAttackWoosh;
    public MyAudioClip bigSwordSpinAttackWoosh;

    public MyAudioClip abilityDash;

    public MyAudioClip potionUsed;

    public MyAudioClip willDamaged;
    public MyAudioClip willDeath;
    //ENEMIES
    public MyAudioClip tangleDeath;
    public MyAudioClip golemButlerDisarm;
    public MyAudioClip golemButlerDeath;
    public MyAudioClip golemButlerDamaged;
    public MyAudioClip golemButlerInvencibilityHit;
    public MyAudioClip flyingRepairGolemDeath;
    public MyAudioClip golemHeadSlam;
    public MyAudioClip golemHeadDeath;
    public MyAudioClip golemTurretShoot;
    public MyAudioClip golemTurretDeath;
    public MyAudioClip slimeDeath;
    //SCRAP
    public MyAudioClip craftSuccessful;

    //LIST OF SOUNDS
    //AMBIENT
    public List<MyAudioClip> dungeonEntranceZoneWind;
    //MUSIC
    public List<MyAudioClip> golemDungeonMusicLoops;
    public List<MyAudioClip> shopMusicLoops;


    public Coroutine secondayAmbientCoroutine;
    public bool musicMute = false;
    public bool FXMute = false;
    bool toggleValueChangeByCode = false;

    /// <summary>
    /// Lazily finds a scene AudioManager on first access; returns null if none exists.
    /// </summary>
    public static  AudioManager Instance
    {
        get {
            if (_instance == null)
            {

                _instance = FindObjectOfType<AudioManager>();
            }

            return _instance;
        }
    }
 
    /// <summary>
    /// The first AudioManager to wake becomes the instance and any later one destroys its
    /// GameObject; the event reset runs in every Awake, duplicates included.
    /// </summary>
    void Awake()
    {
        if (_instance == null)
        {
            _instance = gameObject.GetComponent<AudioManager>();
        }
        else if (this != _instance)
        {
            Destroy(gameObject);
        }
        EventDispatcher.ResetEvents();
    }
    //GETTERS AND SETTERS

    public bool ToggleValueChangeByCode
    {
        get
        {
            return toggleValueChangeByCode;
        }
        set
        {
            toggleValueChangeByCode = value;
        }
    }

	// Use this for initialization
	void Start () {

        // Each loop adds one FX and one looped source, so the default MAX_AUDIOSOURCES of 10 puts
        // 20 AudioSources on this GameObject; FXAudioSources is replaced while looped sources are
        // appended to the existing list.
        FXAudioSources = new List<AudioSource>(MAX_AUDIOSOURCES);

        for (int i = 0; i < MAX_AUDIOSOURCES; i++)
        {
            FXAudioSources.Add(gameObject.AddComponent<AudioSource>());
            LoopedAudioSource.Add(gameObject.AddComponent<AudioSource>());
        }

    }

    /// <summary>
    /// When muted nothing plays at all. Otherwise the first source not currently playing takes the
    /// clip, loop flag and volume, and is recorded on the clip; if every source is busy the request
    /// is dropped with no error.
    /// </summary>
    public void playInFreeAudioSource(MyAudioClip myClip,List<AudioSource> audioSourceList,float volume,bool looped,bool muted)
    {
        if (muted == false)
        {
            foreach (AudioSource source in audioSourceList)
            {

                if ( source.isPlaying == false)
                {

                    source.clip = myClip.clip;
                    source.loop = looped;

                    myClip.currentAudioSource = source;

                    source.volume = volume;
                    source.Play();

                    break;

                }
            }
        }
    }



    /// <summary>
    /// Muting zeroes every source in the pool and unmuting sets each back to 1 regardless of the
    /// per-clip volume, which is applied again only the next time a clip plays.
    /// </summary>
    public void MuteMusic()
    {
        Debug.Log("mute Music");
        musicMute = true;
        PlayerPrefs.SetInt("MusicMute", 1);
        foreach (AudioSource source in LoopedAudioSource)
        {
            source.volume = 0f;
        }

    }

    public void MuteSounds()
    {
        Debug.Log("mute Sound");
        FXMute = true;
        PlayerPrefs.SetInt("SoundMute", 1);
        foreach (AudioSource source in FXAudioSources)
        {
            source.volume = 0f;
        }

    }

    public void UnmuteMusic()
    {
        Debug.Log("Unmute Music");
        musicMute = false;
        PlayerPrefs.SetInt("MusicMute", 0);
        foreach (AudioSource source in LoopedAudioSource)
        {
            source.volume = 1f;
        }

  
    }

    public void UnmuteSounds()
    {
        Debug.Log("Unmute Sound");
        FXMute = false;
        PlayerPrefs.SetInt("SoundMute", 0);
        foreach (AudioSource source in FXAudioSources)
        {
            source.volume = 1f;
        }

    }

    /// <summary>
    /// Stops only the golem dungeon and shop music loops; other clips keep playing.
    /// </summary>
    public void StopAudioSources()
    {

        foreach (MyAudioClip ambient in golemDungeonMusicLoops)
            ambient.Stop();

        foreach (MyAudioClip ambient in shopMusicLoops)
            ambient.Stop();

    }
}
