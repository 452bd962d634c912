/*
 * Door to the next dungeon level. Init picks the animator controller, sets the floor and starts
 * the particle effect. When the player arrives and the room is either cleared or unlocked outside
 * combat, the door locks the GUI, plays CloseSpecial, walks the hero through and hides the hero's
 * art. OnDoorClosed then checks the room again and loads the next level. Opening and closing
 * manage the effect and a single looping 3D sound handle.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class NextLevelDoor : DungeonDoor
{
    public ItemMaster.Culture culture;

    public Animator doorAnimator;

    DungeonRoom _room;


    public ParticleSystem effect;

    public RuntimeAnimatorController level1Animator;

    public RuntimeAnimatorController level2Animator;

	bool onPlayerEnter;

    PlaySoundResult doorOpenned;

	public override bool CanBeConnected {
		get {
			return false;
		}
	}

    public void Init (int level, DungeonRoom room){
		// The controller is chosen from DungeonManager's level, not from the level parameter: 0
		// uses level1Animator and any other value uses level2Animator; the parameter only feeds
		// Floor.
		if (DungeonManager.Instance.level == 0) {
			doorAnimator.runtimeAnimatorController = level1Animator;
		} else {
			doorAnimator.runtimeAnimatorController = level2Animator;
		}
        _room = room;
        if(doorAnimator.gameObject.activeSelf)
            doorAnimator.SetInteger("Floor", level);

        if (effect == null)
        {
            effect = GetComponentInChildren<ParticleSystem>();
        }

        if (effect != null)
        {
            effect.Play();
        }

		// Resets the latch so the entry sequence can run once after each Init.
		onPlayerEnter = false;
	}

    public override void OnPlayerEnter(GameObject player)
    {
		if (_room.AreAllEnemiesDefeated() || (!HeroMerchant.Instance.IsInCombat && !_room.isLocked)) {
			
				// Repeated enter events while the sequence is running are ignored through this
				// latch.
				if (!onPlayerEnter) {
			
					GUIManager.Instance.DisableCurrentPanel ();
					GUIManager.Instance.canOpenPanels = false;
					GUIManager.Instance.canOpenPause = false;

					if (doorRoom != null)
						doorRoom.TriggerOnExitRoom ();

					print ("CLOSE SPECIAL");
					PlaylistManager.Instance.PauseAllPlaylists ();
					doorAnimator.SetTrigger ("CloseSpecial");
					HeroMerchant.Instance.heroMerchantController.ForbidMovement ();
					// Target is 16 units past the door, on the line from the room center through
					// the door; with the room at (0,0) and the door at (0,100), it is (0,116).
					HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint ((Vector2)(transform.position + (transform.position - this._room.transform.position).normalized * 16f), 0.5f, true, false);

					// Invoke takes the method name, so the hero's art is hidden after a 0.05
					// second delay.
					Invoke ("DisableHeroMerchantArt", 0.05f);

					DungeonManager.Instance.RemoveWandererFromDungeon ();

					onPlayerEnter = true;

				}
		}
    }

	void DisableHeroMerchantArt(){
		HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt ();
	}

	/// <summary>
	/// The closing sound always plays; the scene loads only if the entry sequence started and the
	/// room condition still holds.
	/// </summary>
	public void OnDoorClosed(){
		Debug.Log ("OnDoorClosed");
        SoundManager.Instance.PlayNormalDoorClosing(DungeonManager.Instance.culture);
		if (onPlayerEnter) {
			if (_room.AreAllEnemiesDefeated () || (!HeroMerchant.Instance.IsInCombat && !_room.isLocked)) {

				GUIManager.Instance.DisableCurrentPanel ();
				GUIManager.Instance.canOpenPanels = false;
				GUIManager.Instance.canOpenPause = false;

                HeroMerchant.Instance.heroMerchantController.ForbidMovement();
                // Intermediate dungeons continue with intermediateCulture instead of the dungeon's
                // own culture.
                if (DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate)
                {
                    HeroMerchant.Instance.LoadNextLevelDungeonScene(DungeonManager.Instance.intermediateInfo.intermediateCulture, false);
                }else{
                    HeroMerchant.Instance.LoadNextLevelDungeonScene(DungeonManager.Instance.culture, false);
                }
			}
		}
	}

    public override void CloseDoor()
    {
        // Stops the looping open sound before the base close runs.
        if(doorOpenned != null)
        {
            doorOpenned.ActingVariation.Stop();
        }
        base.CloseDoor();

        if (effect != null)
        {
            effect.Stop();
        }
    }

    public void PlayPortalDoorOpenedSound()
    {
        // The previous loop is stopped first, so only one instance plays.
        if(doorOpenned != null)
        {
            doorOpenned.ActingVariation.Stop();
        }

        doorOpenned = MasterAudio.PlaySound3DAtTransform("dungeon_entrance_slime_door_opened_loop", transform);
    }

    void OnDestroy()
    {
        // Stops the loop so it does not outlive the door.
        if(doorOpenned != null)
        {
            doorOpenned.ActingVariation.Stop();
        }
    }

    void OnDisable()
    {
        if (doorOpenned != null)
        {
            doorOpenned.ActingVariation.Stop();
        }
    }

    /// <summary>
    /// Opening restarts the effect and the looping open sound.
    /// </summary>
    public override void OpenDoor()
    {
        base.OpenDoor();

        if (effect != null)
        {
            effect.Play();
        }

        PlayPortalDoorOpenedSound();
    }
}
