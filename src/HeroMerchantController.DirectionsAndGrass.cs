/*
 * Handles the hero walking into and out of grass. Entering stores the equipped ability in
 * OnGrassEnteredAbility and hooks OnEnterGrass to that ability's OnAbilityUsedEnd, so grass mode
 * is applied again once the ability finishes. Leaving removes that hook and clears the field. Both
 * paths switch the character and armor animators, change the sprite sorting layer and toggle the
 * emblem, pendant and mirror flags. OnDisable removes the dungeon portal and floor change
 * handlers.
 */
using UnityEngine;

public partial class HeroMerchantController : MonoBehaviour
{
    public enum Direction
    {
        Left = 0,
        Right = 1,
        Back = 2,
        Front = 3
    }

    public enum EightDirection
    {
        Left = 0,
        Right = 1,
        Back = 2,
        Front = 3,
        LeftUp = 4,
        LeftDown = 5,
        RightUp = 6,
        RightDown = 7
    }

    #region Events

    public void OnEnterGrass()
    {
        // Setup runs only while no ability is stored, so repeat calls during one stay (including
        // the call from OnAbilityUsedEnd) skip it and the handler is attached just once.
        if(OnGrassEnteredAbility == null)
        {
            isInGrass = true;

            ResetCurrentWeaponAnimator();

            DisableAbilityTrail();

            EnableMoveInput();

            ResetSpeedFactor();

            HideHeroMerchantArmor();

            OnGrassEnteredAbility = this.currentEquipedAbility;
            OnGrassEnteredAbility.OnAbilityUsedEnd += OnEnterGrass;

        }

        // While the ability is still in use, the animator switch is put off; the OnAbilityUsedEnd
        // hook calls this method again to apply it later.
        if(!_currentEquipedAbility.isInUse)
        {
            characterAnimator.ResetTrigger("ChangeToDungeonMode");
            // IsInGrass is true only when grassTag is exactly "Grass"; any other tag still
            // switches to grass mode, but with the bool false.
            characterAnimator.SetBool("IsInGrass", grassTag == "Grass");
            characterAnimator.SetTrigger("ChangeToGrassMode");

            ResetArmorAnimatorTrigger("ChangeToDungeonMode");
            SetArmorAnimatorBool("IsInGrass", grassTag == "Grass");
            SetArmorAnimatorTrigger("ChangeToGrassMode");

            heroMerchantArt.GetComponentInChildren<SpriteRenderer>().sortingLayerName = "UpperDefault";
        }

        canUseMirrorShortcut = false;

        heroMerchant.canUseEmblem = false;
        heroMerchant.canUsePendant = false;
        heroMerchant.canUseMirror = false;
    }

    public void OnExitGrass()
    {
        if(OnGrassEnteredAbility != null)
        {
            isInGrass = false;
            ShowHeroMerchantArmor();
            OnGrassEnteredAbility.OnAbilityUsedEnd -= OnEnterGrass;
            OnGrassEnteredAbility = null;
        }

        // Clears any pending grass trigger so it cannot fire after the hero has left.
        characterAnimator.ResetTrigger("ChangeToGrassMode");
        ResetArmorAnimatorTrigger("ChangeToGrassMode");

        // isDead is an ObscuredBool, hence the cast; no dungeon-mode trigger is set while an
        // ability is in use or the hero is dead.
        if (!_currentEquipedAbility.isInUse &&
            !(bool)heroMerchant.heroMerchantStats.isDead)
        {
            characterAnimator.SetTrigger("ChangeToDungeonMode");
            SetArmorAnimatorTrigger("ChangeToDungeonMode");
        }
        // Unlike entering, the sorting layer is restored whether or not an ability is in use.
        heroMerchantArt.GetComponentInChildren<SpriteRenderer>().sortingLayerName = "Default";

        canUseMirrorShortcut = true;

        heroMerchant.canUseEmblem = true;
        heroMerchant.canUsePendant = true;
        heroMerchant.canUseMirror = true;
    }

    #endregion

    #region OnDisable

    public void OnDisable()
    {
        WorldDungeonDoor.OnDungeonPortalActivate -= OnDungeonEnter;
        HeroMerchant.OnFloorChange -= OnFloorChanged;
    }
    #endregion
}
