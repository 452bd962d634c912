/*
 * Portal door into the Wanderer dungeon, built on WorldDungeonDoor. Awake sets its culture to
 * Wanderer. LoadDungeon sets the merchant's step sound for that culture and raises the static
 * OnDungeonPortalActivate with the culture and defaultDungeonLevel, and the spit methods move the
 * hero out of the portal. A looping idle sound is tracked, so closing or replaying stops the
 * previous one.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using Object = System.Object;
using Random = UnityEngine.Random;

public class WandererWorldDungeonDoor : WorldDungeonDoor
{
    /// <summary>
    /// Handle of the idle loop; it stays null until PlayPortalDoorOpenedSound first runs and is
    /// checked before every Stop.
    /// </summary>
    private DarkTonic.MasterAudio.PlaySoundResult doorOpenned;

    public override void Awake()
    {
        base.Awake();

        // Assigned after base.Awake, so this is the value LoadDungeon switches on unless it is
        // changed later.
        dungeonType = ItemMaster.Culture.Wanderer;
        SetDistanceToOpenPortal(distanceToOpenPortal);
    }

    /* Sets the step sound for the dungeon Will is traveling to */
    public override void LoadDungeon()
    {
        // Merchant and Developer keep the current step sound; Unknown reuses the desert sound and
        // Wanderer the golem one.
        switch (dungeonType)
        {
            case ItemMaster.Culture.Merchant:                                                
                break;
            case ItemMaster.Culture.Golem:
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_golem_dungeon");
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_golem_dungeon");
                break;
            case ItemMaster.Culture.Forest:
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_forest_dungeon");
                break;
            case ItemMaster.Culture.Desert:
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_desert_dungeon");
                break;
            case ItemMaster.Culture.Tech:
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_tech_dungeon");
                break;
            case ItemMaster.Culture.Unknown:
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_desert_dungeon");
                break;
            case ItemMaster.Culture.Wanderer:
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_golem_dungeon");
                break;
            case ItemMaster.Culture.Developer:                                                
                break;
        }

        // Listeners receive the culture and defaultDungeonLevel; nothing is raised when there are
        // no subscribers.
        if (OnDungeonPortalActivate != null)
            OnDungeonPortalActivate(dungeonType, defaultDungeonLevel);
    }

    public void SpitWil()
    {
        // Makes the equipped ability usable, places the hero at pointToSpitPlayerFrom facing
        // right, uses the ability and tweens the hero to pointToSpitPlayer over half a second.
        HeroMerchant.Instance.heroMerchantController.currentEquipedAbility.MakeAbilityAvailable();
        HeroMerchant.Instance.heroMerchantController.TeleportTo(pointToSpitPlayerFrom.position);
        HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(true);
        HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Right);
        HeroMerchant.Instance.heroMerchantController.UseAbility();
        HeroMerchant.Instance.transform.DOMove(pointToSpitPlayer.transform.position, .5f);
    }
    
    public void WandererPortalFinishSpit()
    {
        HeroMerchantController heroMerchantController = HeroMerchant.Instance.heroMerchantController;
        OnFinishedSpitAnimation();
        // During a cinematic the hero is left in place; otherwise they snap to the landing point,
        // face front, and regain movement, input and panel changes.
        if (!isCinematic)
        {
            heroMerchantController.TeleportTo(pointToSpitPlayer.position);
            heroMerchantController.EnableHeroMerchantArt(true);
            heroMerchantController.AllowMovement();
            heroMerchantController.EnableMoveInput();
            heroMerchantController.SetDirection(HeroMerchantController.Direction.Front);
            GUIManager.Instance.AllowPanelChange();
        }
    }

    public override void OpenPortal()
    {
        base.OpenPortal();
        MasterAudio.PlaySound("wanderer_entrance_open");
    }

    public override void ClosePortal()
    {
        base.ClosePortal();
        
        MasterAudio.PlaySound("wanderer_entrance_close");
        if(doorOpenned != null) doorOpenned.ActingVariation.Stop();
    }

    public override void PlayPortalDoorOpenedSound()
    {
        // Stops any earlier idle loop first, so a replay never overlaps two copies.
        if(doorOpenned != null) doorOpenned.ActingVariation.Stop();
        doorOpenned = MasterAudio.PlaySound("wanderer_entrance_idle");
    }

    public void StopPortalDoorOpenedSound()
    {
        if(doorOpenned != null) doorOpenned.ActingVariation.Stop();
    }

    public int defaultDungeonLevel;

    public static Action<ItemMaster.Culture, int> OnDungeonPortalActivate;

    public Transform pointToSpitPlayerFrom;
    public Transform pointToSpitPlayer;
}
