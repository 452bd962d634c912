/*
 * A portal in a dungeon room that draws the hero in when the player interacts with it. Start
 * caches the room, its culture, the animator and the action trigger, and places the portal
 * opposite the room's secret rope now and on every later room entry. OnWillInteract locks the UI,
 * pause and movement, walks the hero to willAbsorbPoint, and plays the absorb animation once that
 * move completes. LoadIntermediateDungeon passes the room culture, the current dungeon level and
 * the Wanderer culture to the DLC controller. Some of the public methods are marked as animation
 * events.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin;
using EvsaLin.Languages.I2;
using UnityEngine;
using Moonlighter.DLC.WandererDungeon;

public class HolePortalToIntermediateLevel : MonoBehaviour, IActionable
{
    [SerializeField] Transform willAbsorbPoint;
    [SerializeField] ParticleSystem warpParticleSystem;

    ItemMaster.Culture _culture;
    DungeonRoom _room;
    Animator _animator;
    ActionTrigger _actionTrigger;

    void Start()
    {
        _room = GetComponentInParent<DungeonRoom>();
        _culture = _room.roomInfo.culture;

        _animator = GetComponent<Animator>();
        _actionTrigger = GetComponentInChildren<ActionTrigger>();

        // Placement runs again each time the room is entered, and once now for the current state.
        _room.OnRoomEnter += () => { StartCoroutine(Reposition()); };
        StartCoroutine(Reposition());

        _animator.Play("Idle");
    }

    IEnumerator Reposition()
    {
        DungeonRoomSecretRope rope = null;

        // The rope may appear after this component starts, so the loop checks once per frame and
        // keeps waiting while no child rope exists.
        while (rope == null)
        {
            rope = _room.GetComponentInChildren<DungeonRoomSecretRope>();
            yield return null;
        }

        // Mirroring the rope through the room's local origin puts the portal on the opposite side.
        // For example, a rope at (30, -12) puts the portal at (-30, 12).
        Vector3 position = -rope.transform.localPosition;

        // If the mirrored point is within 10 units of the origin, a random point is used instead:
        // x runs from 10 to width/2 + 10, and y the same way with the height. For example, a width
        // of 40 gives an x between 10 and 30.
        if (position.magnitude < 10)
            position = new Vector2(UnityEngine.Random.value * (_room.roomFloorWidth * 0.5f) + 10, UnityEngine.Random.value * (_room.roomFloorHeight * 0.5f) + 10);

        transform.localPosition = position;
    }

    public void LoadIntermediateDungeon()
    {
        WandererDLCController.Instance.StartIntermediateDungeonGeneration(_culture,
            DungeonManager.Instance.level , ItemMaster.Culture.Wanderer);
    }

    #region IActionable Members

    public void OnWillInteract()
    {
        // Moves to the normal mixer snapshot over 0.2 seconds before the sequence starts.
        GlobalAudioManager.Instance.masterMixer.FindSnapshot("Mixer_Normal").TransitionTo(.2f);

        GUIManager.Instance.DisableCurrentPanel();
        GUIManager.Instance.canOpenPanels = false;
        GUIManager.Instance.canOpenPause = false;
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        // The absorb animation begins only when the automatic move reaches willAbsorbPoint.
        HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(willAbsorbPoint.position, 0.5f)
            .OnComplete(PlayAbsorbAnimation);
        CameraManager.Instance.StopFollowingTarget();
        // Turning off the trigger and its collider keeps the portal from being used again during
        // the sequence.
        _actionTrigger.DeactivateWithCollider();
    }

    void PlayAbsorbAnimation()
    {
        MasterAudio.PlaySound("dungeon_entrance_slime_door_absorb");
        _animator.Play("WillAbsorb");
        HeroMerchant.Instance.heroMerchantController.OnExitGrass();
        HeroMerchant.Instance.canUsePendant = true;
        HeroMerchant.Instance.heroMerchantController.HideHeroMerchantArmor();
    }

    public void DisableHeroMerchantArtFromPortalAnimation()
    {
        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
    }

    //Animation Event
    public void EnableHeroMerchantArtFromPortalAnimation()
    {
        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
    }

    //Animation Event
    public void FinishedPlayingAbsorbAnimation()
    {
        warpParticleSystem.Stop();
    }

    #endregion

    /// <summary>
    /// The instant action is never blocked. There is no long-press action, so its text is empty.
    /// </summary>
    public bool IsInstantActionBlocked() => false;

    public string GetInstantActionText() => Localization.Get("GUI/ACTION_TRIGGER_ENTER");

    public bool IsLongPressedActionBlocked() => false;

    public string GetLongPressedActionText() => string.Empty;
}
