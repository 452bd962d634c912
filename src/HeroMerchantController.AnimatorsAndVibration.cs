/*
 * Handles the hero's presentation: sound cues, animator parameters, animation-state queries,
 * trails, a potion effect and controller rumble. Armor animator parameters go out through the
 * SetArmor and ResetArmor helpers to the helmet, chest and boots animators and their optional
 * extra animators, skipping pieces that are not active. The reset methods build on these helpers
 * to return the weapon, armor and character animators to a down-facing, non-attacking state. The
 * IsPlaying queries read only the current state of layer 0 of characterAnimator and compare its
 * tag and normalizedTime against window fields. Every rumble start is gated by the
 * isVibrationAllowed constant and scaled by the Rumble option, and timed rumble is ended by a
 * DOTween delayed call to StopVibration.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using DarkTonic.MasterAudio;
using DG.Tweening;
using InControl;
using System.Linq;

public partial class HeroMerchantController : MonoBehaviour
{
    /// <summary>
    /// Stops every playing instance of this MasterAudio sound group, not just the latest one, so
    /// overlapping swings all cut off together.
    /// </summary>
    public void StopBigSwordSecondarySoundFromAnimation()
    {
        MasterAudio.StopAllOfSound("big_sword_secondary_attack_swing");
    }

    public void StartGlovesSecondaryAttackSoundFromAnimation()
    {
        MasterAudio.PlaySound("gloves_secondary_attack_swing");
    }

    public void PlayBowChargingSecondaryAttackSoundFromAnimation()
    {
        MasterAudio.PlaySound("bow_secondary_attack_charge");
    }

    public void PlayShieldShown()
    {
        MasterAudio.PlaySound("short_sword_secondary_attack_shield");
    }

    /// <summary>
    /// The weapon change cue plays only while the full HUD, the money-only HUD mode and the attack
    /// HUD all report visible. If any one of the three reports hidden, the change is silent.
    /// </summary>
    public void PlayWeaponSetChangeSound()
    {
        if(!HUDManager.Instance.IsHUDHidden() && !HUDManager.Instance.IsHUDHiddenExceptMoney() && !HUDManager.Instance.IsAttackHUDHidden())
        {
            MasterAudio.PlaySound("will_weapon_change");
        }
    }

    /// <summary>
    /// Order matters here. Grass state is cleared and the art re-enabled before the Death triggers
    /// are set at the end, because the armor helpers skip any piece that is not active in the
    /// hierarchy at the moment they run.
    /// </summary>
    public void PlayDeathAnimation()
    {
        if(isInGrass)
        {
            OnExitGrass();

            // Only armor pieces that are active at this point receive the false value.
            SetArmorAnimatorBool("IsInGrass", false);
        }

        // Shows the art and, unless falling, the armor, and ends any invincibility tweens.
        EnableHeroMerchantArt();

        DisableTrickWeaponEffect();

        GameManager.Instance.PauseGame(0);

        GUIManager.Instance.PreventPanelChange();

        // Music fades over half a second; the value is passed straight to PlaylistManager.
        PlaylistManager.Instance.FadeOutAllMusic(0.5f);

        characterAnimator.SetTrigger("Death");

        SetArmorAnimatorTrigger("Death");
    }

    /// <summary>
    /// A piece is touched only if its GameObject is active in the hierarchy and its main animator
    /// is set, and its extra animator gets the trigger only in that same case. Example: helmet
    /// inactive, chest active with an extra animator, boots active without one means chest, chest
    /// extra and boots receive the trigger while the helmet gets nothing. The same gating repeats
    /// in every armor helper below.
    /// </summary>
    public void SetArmorAnimatorTrigger(string parameter)
    {
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.SetTrigger(parameter);

            if(helmetArmorExtraAnimator != null)
            {
                helmetArmorExtraAnimator.SetTrigger(parameter);
            }
        }

        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.SetTrigger(parameter);

            if (chestArmorExtraAnimator != null)
            {
                chestArmorExtraAnimator.SetTrigger(parameter);
            }
        }

        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.SetTrigger(parameter);

            if (bootsArmorExtraAnimator != null)
            {
                bootsArmorExtraAnimator.SetTrigger(parameter);
            }
        }
    }

    /// <summary>
    /// Clears a trigger that was set but not yet consumed by a transition, using the same
    /// active-piece and extra-animator gating. ResetCharacterMainAttacks and
    /// ResetCurrentArmorAnimator rely on it to drop pending attack triggers.
    /// </summary>
    public void ResetArmorAnimatorTrigger(string parameter)
    {
        if(helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.ResetTrigger(parameter);

            if(helmetArmorExtraAnimator != null)
            {
                helmetArmorExtraAnimator.ResetTrigger(parameter);
            }
        }

        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.ResetTrigger(parameter);

            if (chestArmorExtraAnimator != null)
            {
                chestArmorExtraAnimator.ResetTrigger(parameter);
            }
        }

        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.ResetTrigger(parameter);

            if (bootsArmorExtraAnimator != null)
            {
                bootsArmorExtraAnimator.ResetTrigger(parameter);
            }
        }
    }

    /// <summary>
    /// Bools persist until changed, unlike triggers. A piece that is inactive when this runs is not
    /// updated by this call; for example, SetArmorAnimatorBool("Walk", true) with the boots
    /// inactive sends nothing to the boots animators.
    /// </summary>
    public void SetArmorAnimatorBool(string parameter, bool value)
    {
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.SetBool(parameter, value);

            if (helmetArmorExtraAnimator != null)
            {
                helmetArmorExtraAnimator.SetBool(parameter, value);
            }
        }

        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.SetBool(parameter, value);

            if (chestArmorExtraAnimator != null)
            {
                chestArmorExtraAnimator.SetBool(parameter, value);
            }
        }

        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.SetBool(parameter, value);

            if (bootsArmorExtraAnimator != null)
            {
                bootsArmorExtraAnimator.SetBool(parameter, value);
            }
        }
    }

    /// <summary>
    /// Same fan-out for integer parameters; each reached animator receives the value unchanged.
    /// </summary>
    public void SetArmorAnimatorInteger(string parameter, int value)
    {
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.SetInteger(parameter, value);

            if (helmetArmorExtraAnimator != null)
            {
                helmetArmorExtraAnimator.SetInteger(parameter, value);
            }
        }

        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.SetInteger(parameter, value);

            if (chestArmorExtraAnimator != null)
            {
                chestArmorExtraAnimator.SetInteger(parameter, value);
            }
        }

        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.SetInteger(parameter, value);

            if (bootsArmorExtraAnimator != null)
            {
                bootsArmorExtraAnimator.SetInteger(parameter, value);
            }
        }
    }

    /// <summary>
    /// Same fan-out for float parameters.
    /// </summary>
    public void SetArmorAnimatorFloat(string parameter, float value)
    {
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.SetFloat(parameter, value);

            if (helmetArmorExtraAnimator != null)
            {
                helmetArmorExtraAnimator.SetFloat(parameter, value);
            }
        }

        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.SetFloat(parameter, value);

            if (chestArmorExtraAnimator != null)
            {
                chestArmorExtraAnimator.SetFloat(parameter, value);
            }
        }

        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.SetFloat(parameter, value);

            if (bootsArmorExtraAnimator != null)
            {
                bootsArmorExtraAnimator.SetFloat(parameter, value);
            }
        }
    }

    /// <summary>
    /// Sets Animator.speed, a property rather than a parameter: 0 freezes the reached animators and
    /// 1 is normal rate. Skipped pieces keep their previous speed.
    /// </summary>
    public void SetArmorAnimatorSpeed(float value)
    {
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.speed = value;

            if (helmetArmorExtraAnimator != null)
            {
                helmetArmorExtraAnimator.speed = value;
            }
        }

        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.speed = value;

            if (chestArmorExtraAnimator != null)
            {
                chestArmorExtraAnimator.speed = value;
            }
        }

        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.speed = value;

            if (bootsArmorExtraAnimator != null)
            {
                bootsArmorExtraAnimator.speed = value;
            }
        }
    }

    /// <summary>
    /// Unlike the armor helpers, there is no null check here, so weaponAnimator must be assigned
    /// before this is called.
    /// </summary>
    public void SetWeaponAnimatorSpeed(float value)
    {
        weaponAnimator.speed = value;
    }

    /// <summary>
    /// Main attacks are triggers and are reset; secondary attacks are bools and are set false. Both
    /// are cleared for all four directions.
    /// </summary>
    public void ResetCurrentWeaponAnimator()
    {
        if(weaponAnimator != null)
        {
            weaponAnimator.ResetTrigger("MainAttackDown");
            weaponAnimator.SetBool("SecondaryAttackDown", false);

            weaponAnimator.ResetTrigger("MainAttackLeft");
            weaponAnimator.SetBool("SecondaryAttackLeft", false);

            weaponAnimator.ResetTrigger("MainAttackUp");
            weaponAnimator.SetBool("SecondaryAttackUp", false);

            weaponAnimator.ResetTrigger("MainAttackRight");
            weaponAnimator.SetBool("SecondaryAttackRight", false);

            // The default-reset trigger is fired only when the current weapon's controller
            // declares it, since SetTrigger on a missing parameter makes Unity log a warning.
            if (weaponAnimator.parameters.Any(x => x.name == "ResetWeaponAnimationToDefault"))
            {
                weaponAnimator.SetTrigger("ResetWeaponAnimationToDefault");
            }
        }
    }

    /// <summary>
    /// Clears pending main-attack triggers for the four listed weapons on the character and the
    /// armor. SpearMainAttack is not reset here, while ResetCurrentArmorAnimator does reset it on
    /// the armor.
    /// </summary>
    public void ResetCharacterMainAttacks()
    {
        characterAnimator.ResetTrigger("ShortSwordMainAttack");
        characterAnimator.ResetTrigger("BigSwordMainAttack");
        characterAnimator.ResetTrigger("GlovesMainAttack");
        characterAnimator.ResetTrigger("BowMainAttack");

        ResetArmorAnimatorTrigger("ShortSwordMainAttack");
        ResetArmorAnimatorTrigger("BigSwordMainAttack");
        ResetArmorAnimatorTrigger("GlovesMainAttack");
        ResetArmorAnimatorTrigger("BowMainAttack");
    }

    /// <summary>
    /// Secondary attacks are held bools, so they are set false rather than reset, for all five
    /// weapon types on the character and the armor.
    /// </summary>
    public void ResetCharacterSecondaryAttacks()
    {
        characterAnimator.SetBool("ShortSwordSecondaryAttack", false);
        characterAnimator.SetBool("BigSwordSecondaryAttack", false);
        characterAnimator.SetBool("SpearSecondaryAttack", false);
        characterAnimator.SetBool("GlovesSecondaryAttack", false);
        characterAnimator.SetBool("BowSecondaryAttack", false);

        SetArmorAnimatorBool("ShortSwordSecondaryAttack", false);
        SetArmorAnimatorBool("BigSwordSecondaryAttack", false);
        SetArmorAnimatorBool("SpearSecondaryAttack", false);
        SetArmorAnimatorBool("GlovesSecondaryAttack", false);
        SetArmorAnimatorBool("BowSecondaryAttack", false);
    }

    /// <summary>
    /// Touches the armor animators only. It clears attack state for all five weapons plus the
    /// Ability trigger, and sets armor Walk to false.
    /// </summary>
    public void ResetCurrentArmorAnimator()
    {
        ResetArmorAnimatorTrigger("ShortSwordMainAttack");
        SetArmorAnimatorBool("ShortSwordSecondaryAttack", false);

        ResetArmorAnimatorTrigger("BigSwordMainAttack");
        SetArmorAnimatorBool("BigSwordSecondaryAttack", false);

        ResetArmorAnimatorTrigger("SpearMainAttack");
        SetArmorAnimatorBool("SpearSecondaryAttack", false);

        ResetArmorAnimatorTrigger("GlovesMainAttack");
        SetArmorAnimatorBool("GlovesSecondaryAttack", false);

        ResetArmorAnimatorTrigger("BowMainAttack");
        SetArmorAnimatorBool("BowSecondaryAttack", false);

        ResetArmorAnimatorTrigger("Ability");
        SetArmorAnimatorBool("Walk", false);
    }

    /// <summary>
    /// Resets in this order: combo counter, weapon, armor, then character attack parameters,
    /// followed by facing down, not walking and the ChangeToDungeonMode trigger. Armor attack
    /// parameters get cleared twice, through the armor reset and again through the character
    /// resets, which changes nothing further. The direction bools, Walk and the mode trigger are
    /// set on characterAnimator only.
    /// </summary>
    public void ResetHeroMerchantAnimator()
    {
        ResetComboCounter();

        ResetCurrentWeaponAnimator();

        ResetCurrentArmorAnimator();

        ResetCharacterMainAttacks();

        ResetCharacterSecondaryAttacks();

        // Exactly one direction bool is left true, facing down.
        characterAnimator.SetBool("DownDirection", true);
        characterAnimator.SetBool("UpDirection", false);
        characterAnimator.SetBool("LeftDirection", false);
        characterAnimator.SetBool("RightDirection", false);
        characterAnimator.SetBool("Walk", false);
        characterAnimator.SetTrigger("ChangeToDungeonMode");

        secondaryAttackReady = false;
    }

    /// <summary>
    /// Reads only the current state of layer 0, so during a transition the destination state is not
    /// checked. Each weapon tag has its own window. Example: with
    /// bigSwordAttackToAttackNormalizedTimeWindow at 0.7, a BigSwordMainAttack state at
    /// normalizedTime 0.5 gives false and at 0.75 gives true. normalizedTime's integer part counts
    /// loops, so a looped state at 1.2 also passes.
    /// </summary>
    public bool IsPlayingMainAttackAnimationWithAttackTimeWindow()
    {
        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SwordAndShieldMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= shortSwordAttackToAttackNormalizedTimeWindow ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BigSwordMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= bigSwordAttackToAttackNormalizedTimeWindow ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SpearMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= spearAttackToAttackNormalizedTimeWindow ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("GlovesMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= glovesAttackToAttackNormalizedTimeWindow ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BowMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= bowAttackToAttackNormalizedTimeWindow)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Clamp01 keeps the mark in 0..1. A mark of 1.4 becomes 1, true only once the state has played
    /// through at least once; a mark of -0.3 becomes 0, true for any main attack. True means
    /// normalizedTime is at or past the mark.
    /// </summary>
    public bool IsPlayingMainAttackAnimationUnderNormalizedTimemark(float timeMark)
    {
        timeMark = Mathf.Clamp01(timeMark);

        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SwordAndShieldMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= timeMark ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BigSwordMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= timeMark ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SpearMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= timeMark ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("GlovesMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= timeMark ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BowMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= timeMark)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// True whenever the current layer 0 state carries any of the five main-attack tags, whatever
    /// its progress.
    /// </summary>
    public bool IsPlayingMainAttackAnimation()
    {
        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SwordAndShieldMainAttack") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BigSwordMainAttack") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SpearMainAttack") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("GlovesMainAttack") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BowMainAttack"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Same tag set as the other main-attack queries, but one shared window,
    /// mainAttackToSecondaryAttackNormalizedTimeWindow, applies to every weapon.
    /// </summary>
    public bool IsPlayingMainAttackAnimationToSecondaryAttackTimeWindow()
    {
        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SwordAndShieldMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= mainAttackToSecondaryAttackNormalizedTimeWindow ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BigSwordMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= mainAttackToSecondaryAttackNormalizedTimeWindow ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SpearMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= mainAttackToSecondaryAttackNormalizedTimeWindow ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("GlovesMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= mainAttackToSecondaryAttackNormalizedTimeWindow ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BowMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= mainAttackToSecondaryAttackNormalizedTimeWindow)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Checks the five secondary-attack tags with no time window.
    /// </summary>
    public bool IsPlayingSecondaryAttackAnimation()
    {
        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SwordAndShieldSecondaryAttack") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BigSwordSecondaryAttack") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SpearSecondaryAttack") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("GlovesSecondaryAttack") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BowSecondaryAttack"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Only the spear, gloves and bow secondary tags count; sword-and-shield and big sword
    /// secondary states return false.
    /// </summary>
    public bool IsPlayingDirectionableSecondaryAttackAnimation()
    {
        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SpearSecondaryAttack") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("GlovesSecondaryAttack") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BowSecondaryAttack"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Bow main attacks are left out. A bow main attack returns false here while
    /// IsPlayingMainAttackAnimation returns true.
    /// </summary>
    public bool IsPlayingMovingMainAttackAnimation()
    {
        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SwordAndShieldMainAttack") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BigSwordMainAttack") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SpearMainAttack") ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("GlovesMainAttack"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The roll state is recognised by the Ability tag, with no time window.
    /// </summary>
    public bool IsPlayingRollAnimation()
    {
        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("Ability"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Checks only the TrickAbility tag, with no time window.
    /// </summary>
    public bool IsPlayingTrickAbilityAnimation()
    {
        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("TrickAbility"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// One shared window, mainAttackToTrickAbilityNormalizedTimeWindow, applies across all five
    /// main-attack tags.
    /// </summary>
    public bool IsPlayingMainAttackAnimationToTrickAnimationTimeWindow()
    {
        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SwordAndShieldMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= mainAttackToTrickAbilityNormalizedTimeWindow ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BigSwordMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= mainAttackToTrickAbilityNormalizedTimeWindow ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SpearMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= mainAttackToTrickAbilityNormalizedTimeWindow ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("GlovesMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= mainAttackToTrickAbilityNormalizedTimeWindow ||
            characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BowMainAttack") && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= mainAttackToTrickAbilityNormalizedTimeWindow)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// True once the TrickAbility state reaches trickAbilityToMainAttackNormalizedTimeWindow.
    /// </summary>
    public bool IsPlayingTrickAnimationToMainAttackAnimationTimeWindow()
    {
        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("TrickAbility")
            && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= trickAbilityToMainAttackNormalizedTimeWindow)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Besides the roll tag and window, the result is false whenever
    /// CheckIfPlayerIsInASunkenObstacle reports true, so this window never opens there.
    /// </summary>
    public bool IsPlayingRollAnimationToTrickAnimationTimeWindow()
    {
        if (IsPlayingRollAnimation() &&
            characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= rollToTrickAbilityNormalizedTimeWindow && !CheckIfPlayerIsInASunkenObstacle())
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Mirrors the roll-to-trick check in the other direction, with the same sunken-obstacle
    /// exclusion.
    /// </summary>
    public bool IsPlayingTrickAnimationToRollAnimationTimeWindow()
    {
        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("TrickAbility") 
            && characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= trickAbilityToRollNormalizedTimeWindow && !CheckIfPlayerIsInASunkenObstacle())
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Switches the active trail: the previous one is stopped and deactivated, then the one chosen
    /// by culture is activated and played. Only Forest picks the forest trail; every other culture
    /// value falls to the default. Calling again with the same culture stops and restarts the same
    /// trail.
    /// </summary>
    public void UpdateTrailByCulture(ItemMaster.Culture type)
    {
        // On the first call no trail has been chosen yet, so this guard skips the stop.
        if(currentHeroMerchantTrail != null)
        {
            currentHeroMerchantTrail.Stop();
            currentHeroMerchantTrail.gameObject.SetActive(false);
        }
            

        switch (type)
        {
            case ItemMaster.Culture.Forest:
                currentHeroMerchantTrail = foresHeroMerchantTrail;
                break;

            default:
                currentHeroMerchantTrail = MerchantHeroMerchantTrail;
                break;
        }

        currentHeroMerchantTrail.gameObject.SetActive(true);

        currentHeroMerchantTrail.Play();
    }

    /// <summary>
    /// DOVirtual.DelayedCall ignores Time.timeScale by default, so the delay runs in unscaled
    /// seconds. The returned tween is not stored, so this delay cannot be cancelled from here.
    /// </summary>
    public void PlayWarningAnimationAfterTime(float time)
    {
        DOVirtual.DelayedCall(time, PlayWarningAnimation);
    }

    /// <summary>
    /// The bubble animator is checked at the moment of the call, including when the call runs after
    /// the delay.
    /// </summary>
    public void PlayWarningAnimation()
    {
        if(bubble != null)
        {
            bubble.SetTrigger("Warning");
        }
    }

    /// <summary>
    /// The effect prefab needs a ParticleSystem on its root, or GetComponent returns null and Play
    /// throws. The effect is spawned in world space at the controller's position and then parented,
    /// which keeps its world position and makes it follow this transform afterwards.
    /// </summary>
    public void InstantiatePotionVisualEffect()
    {
        Vector3 spawnPosition = transform.position;

        GameObject potionVisualEffect = Instantiate(potionGameObjectEffect, spawnPosition, Quaternion.identity);

        potionVisualEffect.GetComponent<ParticleSystem>().Play();

        potionVisualEffect.transform.parent = transform;
    }

    /// <summary>
    /// Armor is shown only when heroMerchantArt is assigned and showArmor is true, and
    /// ShowHeroMerchantArmor then also skips while falling. Invincibility tweens are killed in
    /// every case, even when the art is not assigned.
    /// </summary>
    public void EnableHeroMerchantArt(bool showArmor = true)
    {
        if(heroMerchantArt)
        {
            heroMerchantArt.SetActive(true);

            if (showArmor) ShowHeroMerchantArmor();
        }

        KillInvencibleEffectTweens();
    }

    /// <summary>
    /// Counterpart of EnableHeroMerchantArt. Armor hiding has no falling check, and the tweens are
    /// always killed.
    /// </summary>
    public void DisableHeroMerchantArt()
    {
        if (heroMerchantArt)
        {
            heroMerchantArt.SetActive(false);

            HideHeroMerchantArmor();
        }

        KillInvencibleEffectTweens();
    }

    public void ShowHeroMerchantArmor()
    {
        if(heroMerchant && heroMerchant.heroMerchantInventory && isFalling == false)
        {
            heroMerchant.heroMerchantInventory.ShowArmor();
        }
    }

    public void HideHeroMerchantArmor()
    {
        if (heroMerchant && heroMerchant.heroMerchantInventory)
        {
            heroMerchant.heroMerchantInventory.HideArmor();
        }
    }

    /// <summary>
    /// InControl's single-value Vibrate drives both motors. Intensity is scaled by the Rumble
    /// option, default 1, so intensity 0.8 with Rumble 0.5 gives 0.4. Stops are not tracked per
    /// call, so any pending stop silences whatever rumble is running when it fires. Example: a 1 s
    /// call at t=0 followed by a 3 s call at t=0.5 ends all rumble at t=1.
    /// </summary>
    public void VibrateForTime(float intensity, float time)
    {
        if(Constants.GetBool("isVibrationAllowed") && inputDevice.ActiveDevice != null)
        {
            inputDevice.ActiveDevice.Vibrate(intensity * OptionsManager.Get("GAME", "Rumble", 1));

            DOVirtual.DelayedCall(time, StopVibration);
        }
    }

    /// <summary>
    /// Each motor gets the same Rumble scale: values 1 and 0.2 with Rumble 0.5 become 0.5 and 0.1.
    /// </summary>
    public void VibrateForTime(float intensityLeftMotor, float intensityRightMotor, float time)
    {
        if (Constants.GetBool("isVibrationAllowed") && inputDevice.ActiveDevice != null)
        {
            inputDevice.ActiveDevice.Vibrate(intensityLeftMotor * OptionsManager.Get("GAME", "Rumble", 1), intensityRightMotor * OptionsManager.Get("GAME", "Rumble", 1));

            DOVirtual.DelayedCall(time, StopVibration);
        }
    }

    public void VibrateDirectionallyForTime(float directionalIntensity, float time)
    {
    }

    /// <summary>
    /// No timer is set, so the rumble continues until StopVibration or another Vibrate call changes
    /// it; whoever starts it must stop it.
    /// </summary>
    public void StartVibration(float intensityLeftMotor, float intensityRightMotor)
    {
        if (Constants.GetBool("isVibrationAllowed") && inputDevice.Device != null)
        {
            InputManager.ActiveDevice.Vibrate(intensityLeftMotor * OptionsManager.Get("GAME", "Rumble", 1), intensityRightMotor * OptionsManager.Get("GAME", "Rumble", 1));
        }
    }

    /// <summary>
    /// Zero on the single-value overload sets both motors to 0. This is not gated by
    /// isVibrationAllowed, so it can always clear rumble.
    /// </summary>
    public void StopVibration()
    {
        if (InputManager.ActiveDevice != null)
        {
            InputManager.ActiveDevice.Vibrate(0);
        }
    }

    /// <summary>
    /// Uses the weak constant for both motors. The allowed flag is checked here and again inside
    /// StartVibration, and the rumble stays on until StopVibration.
    /// </summary>
    public void StartVibrationFromSecondaryAttackNotReady()
    {
        if (Constants.GetBool("isVibrationAllowed"))
        {
            StartVibration(Constants.GetFloat("secondaryAttackChargeWeakVibrationIntensity"), Constants.GetFloat("secondaryAttackChargeWeakVibrationIntensity"));
        }
    }

    /// <summary>
    /// Strong counterpart of the weak charge rumble; it also stays on until StopVibration.
    /// </summary>
    public void StartVibrationFromSecondaryAttackReady()
    {
        if (Constants.GetBool("isVibrationAllowed"))
        {
            StartVibration(Constants.GetFloat("secondaryAttackChargeStrongVibrationIntensity"), Constants.GetFloat("secondaryAttackChargeStrongVibrationIntensity"));
        }
    }

    /// <summary>
    /// Has no check of its own and relies on StartVibration's isVibrationAllowed check.
    /// </summary>
    public void StartVibrationFromAbilityAnimation()
    {
        StartVibration(Constants.GetFloat("abilityUsedVibrationIntensity"), Constants.GetFloat("abilityUsedVibrationIntensity"));
    }

    /// <summary>
    /// Calls VibrateForTime on the controller held by HeroMerchant.Instance rather than on this
    /// instance, with intensity and duration both read from Constants.
    /// </summary>
    public void DoDeathVibration()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("willDeathVibrationIntensity"), Constants.GetFloat("willDeathVibrationDuration"));
    }
}
