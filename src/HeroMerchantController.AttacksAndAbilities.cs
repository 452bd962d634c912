/*
 * Drives the hero's combat actions, turning each action's start and end calls into animator
 * parameters, input locks, sounds and calls on the equipped weapon. The actions come in paired
 * calls: main attack start and end; secondary attack start, charge ready, charge release and end;
 * ability start and end; trick start and end; and a miss or roll-back followed by its finish. Most
 * parameters set on the character animator are also sent to the armor animators, and to the weapon
 * animator when one exists. The pairs share state through comboCounter, secondaryAttackReady,
 * trickWeaponActivated, isMissed and the damaged-effect tween fields, so each end call undoes what
 * its start call set. Two vision checks compare the angle to another object against the direction
 * the hero is facing or blocking.
 */
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;

public partial class HeroMerchantController : MonoBehaviour
{
    /// <summary>
    /// While the damaged flash is still playing, each pending tween is killed and its field
    /// cleared, so none of their delayed steps runs after the ability begins. The flag, shader and
    /// art are then restored directly instead of waiting for those tweens.
    /// </summary>
    public void UseAbility()
    {
        if (playingDamagedEffect)
        {
            if (_tweenColorWhite != null)
            {
                _tweenColorWhite.Kill();
            }
            if (_tweenColorRed != null)
            {
                _tweenColorRed.Kill();
            }
            if (_tweenColorDefault != null)
            {
                _tweenColorDefault.Kill();
            }
            if (_tweenHidePlayerFromInvincible != null)
            {
                _tweenHidePlayerFromInvincible.Kill();
            }
            if (_tweenSetPlayerDamagedEffectToFalse != null)
            {
                _tweenSetPlayerDamagedEffectToFalse.Kill();
            }

            // Clearing the fields lets later null checks treat these tweens as finished.
            _tweenColorWhite = null;
            _tweenColorRed = null;
            _tweenColorDefault = null;
            _tweenHidePlayerFromInvincible = null;
            _tweenSetPlayerDamagedEffectToFalse = null;
            SetPlayingDamagedEffectToFalse();
            SetPlayerShaderToDefault();
            EnableHeroMerchantArt(true);
        }

        if (weaponAnimator != null)
        {
            // Puts the weapon animator back to its base state so a half-played attack does not
            // carry into the ability.
            weaponAnimator.SetTrigger("ResetWeapon");
        }

        // Facing is taken from the current input before the ability fires, so the ability goes the
        // way the player is pressing.
        SetDirection(inputDirection);
        currentEquipedAbility.SendUseAbility();
        characterAnimator.SetTrigger("Ability");
        SetArmorAnimatorTrigger("Ability");
    }

    /// <summary>
    /// The callback is kept until OnUsedPendant runs. Effects are destroyed and movement is locked
    /// for the length of the pendant animation.
    /// </summary>
    public void UsePendant(Action callback)
    {
        OnUsedPendantCallback = callback;
        characterAnimator.SetTrigger("UsePendant");
        SetArmorAnimatorTrigger("UsePendant");
        heroMerchant.DestroyEffects();
        DisableMoveInput();
        ForbidMovement();
        PlayPendantAbsorbSound();
        _isPlayingPendantAnimation = true;
    }

    /// <summary>
    /// The stored callback is not cleared after it runs; the next UsePendant call replaces it.
    /// </summary>
    private void OnUsedPendant()
    {
        _isPlayingPendantAnimation = false;
       

        if (OnUsedPendantCallback != null)
        {
            OnUsedPendantCallback.Invoke();
        }
    }

    /// <summary>
    /// Starts one main attack swing and advances the combo that the animators use to choose the
    /// next swing.
    /// </summary>
    public void MainAttackUseStart()
    {
        ResetSpeedFactor();
        DisableMoveInput();
        PlayMainWeaponAttackSound();

        // Every weapon type except the bow lunges toward the way the hero faces, for a time read
        // from Constants.
        if (currentEquippedWeapon.weaponMaster.weaponType != WeaponEquipmentMaster.WeaponType.Bow)
        {
            switch (heroDirection)
            {
                case Direction.Back:
                    MoveUpWithAttackIfInputDirection(Constants.GetFloat("moveTimeWhileAttacking"));
                    break;
                case Direction.Front:
                    MoveDownWithAttackIfInputDirection(Constants.GetFloat("moveTimeWhileAttacking"));
                    break;
                case Direction.Left:
                    MoveLeftWithAttackIfInputDirection(Constants.GetFloat("moveTimeWhileAttacking"));
                    break;
                case Direction.Right:
                    MoveRightWithAttackIfInputDirection(Constants.GetFloat("moveTimeWhileAttacking"));
                    break;
            }
        }

        if (weaponAnimator)
        {
            // Animator triggers stay set until they are consumed, so stale direction triggers are
            // cleared and only the one set below fires.
            weaponAnimator.ResetTrigger("MainAttackUp");
            weaponAnimator.ResetTrigger("MainAttackDown");
            weaponAnimator.ResetTrigger("MainAttackLeft");
            weaponAnimator.ResetTrigger("MainAttackRight");
        }

        // Returns the animator to normal speed, in case AbilityUseStarted had raised it to 1.25.
        characterAnimator.speed = 1;

        if (currentEquippedWeapon)
        {
            currentEquippedWeapon.UseMainAttack();

            if (weaponAnimator)
            {
                switch (heroDirection)
                {
                    case Direction.Back:
                        weaponAnimator.SetTrigger("MainAttackUp");
                        break;
                    case Direction.Front:
                        weaponAnimator.SetTrigger("MainAttackDown");
                        break;
                    case Direction.Left:
                        weaponAnimator.SetTrigger("MainAttackLeft");
                        break;
                    case Direction.Right:
                        weaponAnimator.SetTrigger("MainAttackRight");
                        break;
                }
            }
        }

        // Like the guarded calls above, this is skipped when weaponAnimator is null.
        if (weaponAnimator)
        {
            // The weapon animator gets the combo value from before the increase, while the
            // character and armor animators below get the value after it.
            weaponAnimator.SetInteger("ComboCounter", comboCounter);
        }

        IncreaseComboCounter();

        characterAnimator.SetInteger("ComboCounter", comboCounter);
        SetArmorAnimatorInteger("ComboCounter", comboCounter);
        // Clears any queued secondary attack so it cannot follow this swing.
        ResetCharacterSecondaryAttacks();
    }

    
    /// <summary>
    /// Move input comes back only if no roll or secondary attack is playing, because those keep
    /// input locked themselves.
    /// </summary>
    public void MainAttackUseEnd()
    {
        if (!IsPlayingRollAnimation() && !IsPlayingSecondaryAttackAnimation())
        {
            EnableMoveInput();
        }
        

        if (currentEquippedWeapon)
        {
            currentEquippedWeapon.EndedMainAttack();
        }

        SetDirection(inputDirection);
        
        // The trigger for every weapon type is reset, because any one of them may still be pending
        // from this swing.
        characterAnimator.ResetTrigger("ShortSwordMainAttack");
        characterAnimator.ResetTrigger("BigSwordMainAttack");
        characterAnimator.ResetTrigger("SpearMainAttack");
        characterAnimator.ResetTrigger("GlovesMainAttack");
        characterAnimator.ResetTrigger("BowMainAttack");

        ResetArmorAnimatorTrigger("ShortSwordMainAttack");
        ResetArmorAnimatorTrigger("BigSwordMainAttack");
        ResetArmorAnimatorTrigger("SpearMainAttack");
        ResetArmorAnimatorTrigger("GlovesMainAttack");
        ResetArmorAnimatorTrigger("BowMainAttack");

        if (weaponAnimator)
        {
            weaponAnimator.ResetTrigger("MainAttackUp");
            weaponAnimator.ResetTrigger("MainAttackDown");
            weaponAnimator.ResetTrigger("MainAttackLeft");
            weaponAnimator.ResetTrigger("MainAttackRight");
        }

    }


    /// <summary>
    /// secondaryAttackReady stays false until SecondaryAttackChargeReady sets it. A short sword
    /// lets the hero move during the attack, and every other weapon type plays the charging sound
    /// instead.
    /// </summary>
    public void SecondaryAttackUseStart()
    {
        secondaryAttackReady = false;
        

        switch (currentEquippedWeapon.weaponMaster.weaponType)
        {
            case WeaponEquipmentMaster.WeaponType.None:
                break;
            case WeaponEquipmentMaster.WeaponType.ShortSword:
                EnableMoveInput();
                break;
            case WeaponEquipmentMaster.WeaponType.BigSword:
                PlaySecondaryAttackChargingSound();
                break;
            case WeaponEquipmentMaster.WeaponType.Spear:
                PlaySecondaryAttackChargingSound();
                break;
            case WeaponEquipmentMaster.WeaponType.Gloves:
                PlaySecondaryAttackChargingSound();
                break;
            case WeaponEquipmentMaster.WeaponType.Bow:
                PlaySecondaryAttackChargingSound();
                break;
        }

        // Resetting the combo makes the next main attack start from its first swing.
        ResetComboCounter();
        characterAnimator.SetInteger("ComboCounter", comboCounter);
        SetArmorAnimatorInteger("ComboCounter", comboCounter);

        if (currentEquippedWeapon && weaponAnimator)
        {
            // Exactly one direction bool is true after this switch, so the weapon animator cannot
            // blend two directions.
            switch (heroDirection)
            {
                case Direction.Back:
                    weaponAnimator.SetBool("SecondaryAttackUp", true);
                    weaponAnimator.SetBool("SecondaryAttackDown", false);
                    weaponAnimator.SetBool("SecondaryAttackLeft", false);
                    weaponAnimator.SetBool("SecondaryAttackRight", false);
                    break;
                case Direction.Front:
                    weaponAnimator.SetBool("SecondaryAttackDown", true);
                    weaponAnimator.SetBool("SecondaryAttackUp", false);
                    weaponAnimator.SetBool("SecondaryAttackLeft", false);
                    weaponAnimator.SetBool("SecondaryAttackRight", false);
                    break;
                case Direction.Left:
                    weaponAnimator.SetBool("SecondaryAttackLeft", true);
                    weaponAnimator.SetBool("SecondaryAttackUp", false);
                    weaponAnimator.SetBool("SecondaryAttackRight", false);
                    weaponAnimator.SetBool("SecondaryAttackDown", false);
                    break;
                case Direction.Right:
                    weaponAnimator.SetBool("SecondaryAttackRight", true);
                    weaponAnimator.SetBool("SecondaryAttackUp", false);
                    weaponAnimator.SetBool("SecondaryAttackLeft", false);
                    weaponAnimator.SetBool("SecondaryAttackDown", false);
                    break;
            }
        }
    }

    /// <summary>
    /// Marks the charge as complete and sets the weapon animator's direction again, in case the
    /// facing changed while charging.
    /// </summary>
    public void SecondaryAttackChargeReady()
    {
        secondaryAttackReady = true;
        StopSecondaryAttackChargingSound();
        if (currentEquippedWeapon && weaponAnimator)
        {
            // Only weapon animators that define this parameter are given it, so a controller
            // without it is never asked to set an unknown name.
            if (weaponAnimator.parameters.Any(x => x.name == "secondaryAttackReady"))
            {
                weaponAnimator.SetBool("secondaryAttackReady", true);
            }
            switch (heroDirection)
            {
                case Direction.Back:
                    weaponAnimator.SetBool("SecondaryAttackUp", true);
                    weaponAnimator.SetBool("SecondaryAttackDown", false);
                    weaponAnimator.SetBool("SecondaryAttackLeft", false);
                    weaponAnimator.SetBool("SecondaryAttackRight", false);
                    break;
                case Direction.Front:
                    weaponAnimator.SetBool("SecondaryAttackDown", true);
                    weaponAnimator.SetBool("SecondaryAttackUp", false);
                    weaponAnimator.SetBool("SecondaryAttackLeft", false);
                    weaponAnimator.SetBool("SecondaryAttackRight", false);
                    break;
                case Direction.Left:
                    weaponAnimator.SetBool("SecondaryAttackLeft", true);
                    weaponAnimator.SetBool("SecondaryAttackUp", false);
                    weaponAnimator.SetBool("SecondaryAttackRight", false);
                    weaponAnimator.SetBool("SecondaryAttackDown", false);
                    break;
                case Direction.Right:
                    weaponAnimator.SetBool("SecondaryAttackRight", true);
                    weaponAnimator.SetBool("SecondaryAttackUp", false);
                    weaponAnimator.SetBool("SecondaryAttackLeft", false);
                    weaponAnimator.SetBool("SecondaryAttackDown", false);
                    break;
            }
        }

        // The weapon is told the charge is full whether or not an animator is present.
        currentEquippedWeapon.SecondaryAttackFullyCharged();
    }

    /// <summary>
    /// On release, every weapon type except the bow sets currentHealth.variableStat to false and
    /// enters intangible mode. OnChargingCycleExit reverses both.
    /// </summary>
    public void SecondaryAttackChargeRelease()
    {
        secondaryAttackReady = false;
        StopSecondaryAttackChargingSound();
        StopSecondaryAttackReadySound();

        if (currentEquippedWeapon && currentEquippedWeapon.weaponMaster.weaponType != WeaponEquipmentMaster.WeaponType.Bow)
        {
            heroMerchant.heroMerchantStats.currentHealth.variableStat = false;
            SetIntangibleMode();
        }

        if (currentEquippedWeapon && weaponAnimator)
        {
            if (weaponAnimator.parameters.Any(x => x.name == "secondaryAttackReady"))
            {
                weaponAnimator.SetBool("secondaryAttackReady", false);
            }
        }
    }

    /// <summary>
    /// Flashes the hero white, and a delayed call puts the shader back after enemyDamagedWhiteTime.
    /// The handle goes into _tweenColorDefault, the same field UseAbility kills, and it replaces
    /// any earlier handle stored there.
    /// </summary>
    public void PlaySecondaryAttackReadyEffect()
    {
        SetPlayerShaderFlashAmount(1f);
        SetPlayerShaderColorToWhite();
        PlaySecondaryAttackReadySound();
        _tweenColorDefault = DOVirtual.DelayedCall(Constants.GetFloat("enemyDamagedWhiteTime"),
            SetPlayerShaderToDefault);
    }

    /// <summary>
    /// Undoes SecondaryAttackChargeRelease by setting variableStat back to true and moving the hero
    /// back to the default layer.
    /// </summary>
    private void OnChargingCycleExit()
    {
        heroMerchant.heroMerchantStats.currentHealth.variableStat = true;
        SetDefaultLayer();
    }

    public void SecondaryAttackUseEnd()
    {
        StopSecondaryAttackChargingSound();
        StopSecondaryAttackReadySound();


        // Move input and the speed factor are left alone while a roll is playing, so the roll
        // keeps control of them.
        if (!IsPlayingRollAnimation())
        {
            EnableMoveInput();
            ResetSpeedFactor();
        }

        if (currentEquippedWeapon)
        {
            currentEquippedWeapon.EndedSecondaryAttack();
        }
        

        SetDirection(inputDirection);
        
        Debug.Log("Enabling move input after secondary attack");
        
        // These are skipped when weaponAnimator is null, like the guarded uses above.
        if (weaponAnimator)
        {
            weaponAnimator.SetBool("SecondaryAttackUp", false);
            weaponAnimator.SetBool("SecondaryAttackDown", false);
            weaponAnimator.SetBool("SecondaryAttackLeft", false);
            weaponAnimator.SetBool("SecondaryAttackRight", false);
        }
        // Main attack triggers are reset as well, so a main attack queued during the secondary
        // attack does not start by itself afterward.
        ResetCurrentWeaponAnimator();
        ResetCharacterMainAttacks();

        currentEquippedWeapon.SecondaryAttackFinished();
    }

    /// <summary>
    /// Speeds the character animator up to 1.25 for the ability. Each armor animator follows only
    /// if its armor object is active in the hierarchy, and its extra animator only if the main
    /// armor animator exists.
    /// </summary>
    public void AbilityUseStarted()
    {
        characterAnimator.speed = 1.25f;
        characterAnimator.speed.DoFloat(1, characterAnimator.GetCurrentAnimatorStateInfo(0).length);

        // An armor piece hidden at this point keeps its old speed. AbilityUseEnded applies the
        // same check before setting speeds back to 1.
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.speed = 1.25f;
            if (helmetArmorExtraAnimator != null)
            {
                helmetArmorExtraAnimator.speed = 1.25f;
            }
        }

        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.speed = 1.25f;
            if (chestArmorExtraAnimator != null)
            {
                chestArmorExtraAnimator.speed = 1.25f;
            }
        }

        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.speed = 1.25f;
            if (bootsArmorExtraAnimator != null)
            {
                bootsArmorExtraAnimator.speed = 1.25f;
            }
        }


        ResetCharacterSecondaryAttacks();
    }

    /// <summary>
    /// Sets every animator changed by AbilityUseStarted back to speed 1, then gives control back to
    /// the player facing the current input.
    /// </summary>
    public void AbilityUseEnded()
    {
        characterAnimator.speed = 1;
        
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.speed = 1f;
            if (helmetArmorExtraAnimator != null)
            {
                helmetArmorExtraAnimator.speed = 1f;
            }
        }

        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.speed = 1f;
            if (chestArmorExtraAnimator != null)
            {
                chestArmorExtraAnimator.speed = 1f;
            }
        }

        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.speed = 1f;
            if (bootsArmorExtraAnimator != null)
            {
                bootsArmorExtraAnimator.speed = 1f;
            }
        }
        
        ResetCharacterSecondaryAttacks();
        SetDirection(inputDirection);
        EnableMoveInput();
        StopMovingVerticalyAndHorizontaly();
        SetDefaultMode();

        // In shop mode the shop's speed factor is applied again after the resets above.
        if (heroMerchant.currentMode == HeroMerchant.HeroMerchantMode.ShopMode)
        {
            ShopManager.Instance.ApplySpeedFactor();
        }
        
    }


    /// <summary>
    /// Each call to TrickAbilityStart and then TrickAbilityEnd sends exactly one Change trigger.
    /// For example, with trickWeaponActivated false, Start sends nothing, End sends Change and the
    /// flag becomes true. On the next use Start sends Change, End sends nothing and the flag
    /// becomes false.
    /// </summary>
    public void TrickAbilityStart()
    {
        if (trickWeaponActivated)
        {
            trickEnabledAnimator.SetTrigger("Change");
        }
        StopMovement();
        ForbidMovement();
        ForbidAttack();
    }

    public void TrickAbilityEnd()
    {
        // The trick fires the weapon's secondary attack before movement and attacking are allowed
        // again.
        _currentEquippedWeapon.UseSecondaryAttack();
        AllowAttack();
        AllowMovement();

        if (!trickWeaponActivated)
        {
            trickEnabledAnimator.SetTrigger("Change");
        }

        trickWeaponActivated = !trickWeaponActivated;
    }

    /// <summary>
    /// Entering idle ends any combo, so the next attack starts from its first swing. Each animator
    /// that exists gets the reset value.
    /// </summary>
    public void IdleStateStart()
    {
        ResetComboCounter();
        if (characterAnimator != null)
        {
            characterAnimator.SetInteger("ComboCounter", comboCounter);
        }

        if (weaponAnimator != null)
        {
            weaponAnimator.SetInteger("ComboCounter", comboCounter);
        }
        
        SetArmorAnimatorInteger("ComboCounter", comboCounter);
    }

    public void WalkStateStart()
    {
        IdleStateStart();
    }

    /// <summary>
    /// Locks attack and move input until OnFinishedMissedAttack gives both back. isMissed stays
    /// true for that whole time.
    /// </summary>
    public void ApplyMissedAttack()
    {
        isMissed = true;
        DisableAttackInput();
        DisableMoveInput();
        ResetSpeedFactor();
        characterAnimator.SetTrigger("MissHit");
        SetArmorAnimatorTrigger("MissHit");
        ResetCurrentWeaponAnimator();
        ResetCharacterSecondaryAttacks();
    }

    public void OnFinishedMissedAttack()
    {
        isMissed = false;
        EnableMoveInput();
        EnableAttackInput();
    }

    /// <summary>
    /// Follows the same steps as ApplyMissedAttack, adds a push backward, and leaves queued
    /// secondary attacks in place.
    /// </summary>
    public void ApplyRollBack()
    {
        isMissed = true;
        DisableAttackInput();
        DisableMoveInput();
        ResetSpeedFactor();
        PushPlayerBackwards();
        characterAnimator.SetTrigger("MissHit");
        SetArmorAnimatorTrigger("MissHit");
        ResetCurrentWeaponAnimator();
    }

    /// <summary>
    /// Pushes the hero against the facing direction with a force of 150. For example, facing Back
    /// (up) gives (0, -1) * 150. The facing is read from the singleton's controller rather than
    /// this instance's field.
    /// </summary>
    public void PushPlayerBackwards()
    {
        Vector2 force = Vector2.zero;
        switch (HeroMerchant.Instance.heroMerchantController.heroDirection)
        {
            case Direction.Back:
                force = new Vector2(0, -1);
                break;
            case Direction.Front:
                force = new Vector2(0, 1);
                break;
            case Direction.Left:
                force = new Vector2(1, 0);
                break;
            case Direction.Right:
                force = new Vector2(-1, 0);
                break;
        }

        // Each case already gives a unit vector. With no match the force stays zero, and Normalize
        // leaves a zero vector, so no push is applied.
        force.Normalize();
        AddForce(force * 150f);
    }

    /// <summary>
    /// Returns true only when the weapon is a short sword and the enemy lies inside the current
    /// blocking cone.
    /// </summary>
    public bool CheckIfPlayerIsShieldProtected(GameObject enemy)
    {
        bool isProtected = false;
        if (currentEquippedWeapon && currentEquippedWeapon.weaponMaster.weaponType == WeaponEquipmentMaster.WeaponType.ShortSword && IsEnemyInFieldOfVisionWhileBlocking(enemy))
        {
            isProtected = true;
        }
        else
        {
            isProtected = false;
        }

        return isProtected;

    }

    private bool IsEnemyInFieldOfVisionWhileBlocking(GameObject enemy)
    {
        Vector3 viewVector = Vector3.zero;
        // Only layer 0's current state is checked. If no blocking state matches, viewVector stays
        // zero.
        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("BlockPunchUp") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("BlockingUpMove") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("BlockingUp"))
        {
            viewVector = Vector3.up;
        }

        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("BlockPunchkDown") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("BlockingDownMove") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("BlockingDown"))
        {
            viewVector = -1 * Vector3.up;
        }

        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("BlockPunchRight") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("BlockingRightMove") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("BlockingRight"))
        {
            viewVector = Vector3.right;
        }

        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("BlockPunchLeft") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("BlockingLeftMove") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("BlockingLeft"))
        {
            viewVector = -1 * Vector3.right;
        }

        // Vector3.Angle gives degrees from 0 to 180. For example, blocking right with the enemy at
        // (+1, +1) from the hero gives 45, which counts as protected when
        // defensiveFieldOfVisionAngle is above 45.
        if (Vector3.Angle(viewVector, enemy.transform.position - transform.position) <
            defensiveFieldOfVisionAngle)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A 90 degree limit means the object counts as seen anywhere in the half-plane in front of the
    /// hero. As in the blocking check, "UpDirection" maps to +up and "DownDirection" to -up. If no
    /// direction bool is set, the result is true.
    /// </summary>
    public bool IsObjectInFieldOfVision(GameObject otherObject)
    {
        Vector3 viewVector = Vector3.zero;
        // The checks run in order and a later match overrides an earlier one. If both UpDirection
        // and LeftDirection are true, the hero is treated as facing left.
        if (characterAnimator.GetBool("UpDirection"))
        {
            viewVector = Vector3.up;
        }

        if (characterAnimator.GetBool("DownDirection"))
        {
            viewVector = -1 * Vector3.up;
        }

        if (characterAnimator.GetBool("RightDirection"))
        {
            viewVector = Vector3.right;
        }

        if (characterAnimator.GetBool("LeftDirection"))
        {
            viewVector = -1 * Vector3.right;
        }

        if (Vector3.Angle(viewVector, otherObject.transform.position - transform.position) < 90f)
        {
            return true;
        }

        return false;
    }
}
