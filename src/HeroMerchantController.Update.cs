/*
 * Runs the hero's per-frame behaviour: pulling nearby loot toward the hero, movement and facing
 * animations, attacks, rolls and abilities, weapon-set swaps, menu shortcuts, interaction with
 * action areas, and the held-button pendant and mirror shortcut. Everything except the pendant
 * shortcut runs only while the game is unpaused and `_init` is set. The pendant shortcut runs on
 * every frame. The actionable-area result computed at the start of a frame is reused to deactivate
 * triggers, to keep Action1 from starting an attack, and to drive interactions. Most player
 * actions work by setting triggers or bools on the character animator and, through
 * `SetArmorAnimatorBool` and `SetArmorAnimatorTrigger`, on the armor animator, so both animators
 * stay in step. `ResetChargingPendant` returns the shortcut's timers, slot cursor and HUD to their
 * starting state whenever charging stops early.
 */
using DG.Tweening;
using Moonlighter;
using Moonlighter.Weapons;
using UnityEngine;

public partial class HeroMerchantController : MonoBehaviour
{
    /// <summary>
    /// Handles one frame of input and state for the hero. Branches later in the method read
    /// animator states and flags that earlier branches may have just changed in the same frame, so
    /// reordering the blocks changes which actions can chain.
    /// </summary>
    private void Update()
    {
        if (!GameManager.Instance.isGamePaused)
        {
            // Nothing below this line, up to the pause-panel check, runs until initialisation has
            // set `_init`. The pendant block at the end of the method does not depend on this
            // flag.
            if (!_init) return;

            // Evaluated once per frame and reused further down, so trigger deactivation,
            // main-attack suppression and interaction handling all agree on whether an action area
            // is active.
            bool isActionableAreaActive = CheckActionableObject();
            if (_activatedTrigger)
            {
                // Deactivates the stored trigger when the hero is no longer inside it or no action
                // area is active. `DontRequireReceiver` lets triggers without a `Deactivate`
                // handler be cleared without an error, and nulling the field stops the message
                // being sent again on the next frame.
                if (!_activatedTrigger.IsInside || !isActionableAreaActive)
                {
                    _activatedTrigger.SendMessage("Deactivate", SendMessageOptions.DontRequireReceiver);
                    _activatedTrigger = null;
                }
            }
            // Item attraction applies only to a living hero.
            if (!heroMerchant.heroMerchantStats.isDead)
            {
                // Finds item colliders within `itemAttrackRadius` that sit on the layers in the
                // `items` mask. The local array hides the mask field of the same name, which is
                // why the mask is read through `this.items`.
                Collider2D[] items = Physics2D.OverlapCircleAll(transform.position, itemAttrackRadius, this.items);
                for (int i = 0; i < items.Length; i++)
                {
                    ItemStack itemStack = items[i].transform.GetComponent<ItemStack>();
                    // Only items the inventory can accept, and only while they are more than 5
                    // units from the hero, are pulled along. Items within 5 units are not moved by
                    // this loop.
                    if (heroMerchant.heroMerchantInventory.CanPlaceItem(itemStack) && Vector3.Distance(
                            transform.position,
                            items[i].transform.position) > 5f)
                    {
                        // A stuck item gets a multiplier of 0, so it stays in place, yet the next
                        // line still flags it as being attracted.
                        float multiplier = !itemStack.IsStuck ? 1f : 0f;
                        // Moves the item along the unit vector toward the hero at
                        // `itemMoveToWillForce` units per second. For example, a force of 10 at 60
                        // fps moves it about 0.17 units a frame, whatever the distance.
                        items[i].transform.Translate((Vector2)(transform.position - items[i].transform.position).normalized *
                            Constants.GetFloat("itemMoveToWillForce") * multiplier * Time.deltaTime);
                        itemStack.pickOnWalk.isBeingAttracted = true;
                    }
                }
            }

            // Turns the left-stick axes into one of the `Direction` values. Only the four cases
            // below update the facing bools; any other value leaves them as they were on the
            // previous frame.
            inputDirection = ParseInputToDirection(inputDevice.LeftStick.X, inputDevice.LeftStick.Y);

            switch (inputDirection)
            {
                // Each case sets exactly one of the four direction bools to true on both
                // animators, so the animator never sees two facings at once.
                case Direction.Back:
                    characterAnimator.SetBool("UpInput", true);
                    characterAnimator.SetBool("DownInput", false);
                    characterAnimator.SetBool("LeftInput", false);
                    characterAnimator.SetBool("RightInput", false);
                    SetArmorAnimatorBool("UpInput", true);
                    SetArmorAnimatorBool("DownInput", false);
                    SetArmorAnimatorBool("LeftInput", false);
                    SetArmorAnimatorBool("RightInput", false);
                    break;
                case Direction.Front:
                    characterAnimator.SetBool("UpInput", false);
                    characterAnimator.SetBool("DownInput", true);
                    characterAnimator.SetBool("LeftInput", false);
                    characterAnimator.SetBool("RightInput", false);
                    SetArmorAnimatorBool("UpInput", false);
                    SetArmorAnimatorBool("DownInput", true);
                    SetArmorAnimatorBool("LeftInput", false);
                    SetArmorAnimatorBool("RightInput", false);
                    break;
                case Direction.Left:
                    characterAnimator.SetBool("UpInput", false);
                    characterAnimator.SetBool("DownInput", false);
                    characterAnimator.SetBool("LeftInput", true);
                    characterAnimator.SetBool("RightInput", false);
                    SetArmorAnimatorBool("UpInput", false);
                    SetArmorAnimatorBool("DownInput", false);
                    SetArmorAnimatorBool("LeftInput", true);
                    SetArmorAnimatorBool("RightInput", false);
                    break;
                case Direction.Right:
                    characterAnimator.SetBool("UpInput", false);
                    characterAnimator.SetBool("DownInput", false);
                    characterAnimator.SetBool("LeftInput", false);
                    characterAnimator.SetBool("RightInput", true);
                    SetArmorAnimatorBool("UpInput", false);
                    SetArmorAnimatorBool("DownInput", false);
                    SetArmorAnimatorBool("LeftInput", false);
                    SetArmorAnimatorBool("RightInput", true);
                    break;
            }

            // Movement is applied when either velocity component reaches the lower dead zone, or
            // while a directionable secondary attack, a moving main attack or a roll is playing.
            // During those animations the hero keeps moving by whatever `velX` and `velY` hold,
            // even if the stick is idle.
            if (Mathf.Abs(velX) >= Constants.GetFloat("lowerDeadZone") || Mathf.Abs(velY) >=
                    Constants.GetFloat("lowerDeadZone") || IsPlayingDirectionableSecondaryAttackAnimation() ||
                IsPlayingMovingMainAttackAnimation() || IsPlayingRollAnimation())
            {
                var move = new Vector3(velX, velY, 0f);
                // Clamping the magnitude to 0.75 caps diagonal speed. Input of (1, 1) has
                // magnitude about 1.41, so it becomes about (0.53, 0.53), then is scaled by move
                // speed, speed factor and frame time.
                this.move = Vector3.ClampMagnitude(move, 0.75f) * currentPlayerMoveSpeed * speedFactor * Time.deltaTime;
                transform.Translate(this.move);
            }
            // Hole checks are throttled to once every `checkForHolesTimerStep` seconds. The timer
            // is reset to 0 rather than reduced by the step, so any overshoot in a frame is
            // dropped.
            checkForHolesTimer += Time.deltaTime;
            if (checkForHolesTimer > checkForHolesTimerStep)
            {
                CheckForHoles();
                checkForHolesTimer = 0f;
            }

            // Movement animations are refreshed when the current layer-0 state carries one of the
            // listed tags, or when the hero is in grass and the equipped ability is not in use. In
            // both cases the animator must not be mid-transition.
            if (!(!characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("IdleShop") && 
                  !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("WalkShop") &&
                  !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("Idle") &&
                  !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("Walk") &&
                  !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SwordAndShieldSecondaryAttack") &&
                  !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("GlovesSecondaryAttack") &&
                  !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SpearSecondaryAttack") &&
                  !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BowSecondaryAttack") &&
                  !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("Ability") &&
                  !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("WalkGrass") &&
                  (!isInGrass || _currentEquipedAbility.isInUse))
                && (!characterAnimator.IsInTransition(0) && !GameManager.Instance.isGamePaused))
            {
                UpdateMoveAnimations();
            }

            // Debug-only keyboard shortcuts for testing scripted movement and axis locks.
            if (GameManager.IsDebugEnabled)
            {
                if (Input.GetKeyDown(KeyCode.Y))
                {
                    // Y sends the hero 100 units to the right through `MoveAutomaticallyToPoint`,
                    // passing 2 as its second argument.
                    MoveAutomaticallyToPoint(transform.position + Vector3.right * 100, 2f);
                }

                // Ctrl with Up or Down disables vertical move input, Ctrl with Left or Right
                // disables horizontal move input, and 0 re-enables both.
                if (Input.GetKey(KeyCode.LeftControl))
                {
                    if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))
                    {
                        DisableVerticalMoveInput();
                    }
                }

                if (Input.GetKey(KeyCode.LeftControl))
                {
                    if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.LeftArrow))
                    {
                        DisableHorizontalMoveInput();
                    }
                }

                if (Input.GetKeyDown(KeyCode.Alpha0))
                {
                    EnableMoveInput();
                }
            }

            // Action1 starts a main attack only when no action area is active. Inside an action
            // area the same button is handled as interaction further down.
            if (inputDevice.Action1.WasPressed && !isActionableAreaActive)
            {
                // The attack needs the hero able to move and attack, with attack input on, and not
                // falling, missed or in grass. A press inside the trick-to-main-attack window is
                // accepted regardless of those flags.
                if ((canMove && canAttack && attackInputEnabled && !isFalling && !isMissed && !isInGrass) ||
                    IsPlayingTrickAnimationToMainAttackAnimationTimeWindow())
                {
                    // With no weapon equipped the hero punches with gloves, and move input is
                    // disabled for that attack.
                    if (currentEquippedWeapon == null)
                    {
                        characterAnimator.SetTrigger("GlovesMainAttack");
                        SetArmorAnimatorTrigger("GlovesMainAttack");
                        DisableMoveInput();
                    }
                    else if (!((characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SwordAndShieldMainAttack") &&
                                characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <=
                                shortSwordAttackToAttackNormalizedTimeWindow) ||
                               characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag(
                                   "SwordAndShieldSecondaryAttack") ||
                               (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BigSwordMainAttack") &&
                                characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <=
                                bigSwordAttackToAttackNormalizedTimeWindow) ||
                               characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag(
                                   "BigSwordSecondaryAttack") ||
                               (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SpearMainAttack") &&
                                characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <=
                                spearAttackToAttackNormalizedTimeWindow) ||
                               characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag(
                                   "SpearSecondaryAttack") ||
                               (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("GlovesMainAttack") &&
                                characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <=
                                glovesAttackToAttackNormalizedTimeWindow) ||
                               characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag(
                                   "GlovesSecondaryAttack") ||
                               characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BowMainAttack") ||
                               IsPlayingRollAnimation() ||
                               characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BowSecondaryAttack") ||
                               IsPlayingRollAnimation() ||
                               (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("TrickAbility") &&
                                characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <=
                                trickAbilityToMainAttackNormalizedTimeWindow)))
                        switch (currentEquippedWeapon.weaponMaster.weaponType)
                        {
                            // Each weapon type fires its own main-attack trigger on both the
                            // character and armor animators.
                            case WeaponEquipmentMaster.WeaponType.ShortSword:
                                characterAnimator.SetTrigger("ShortSwordMainAttack");
                                SetArmorAnimatorTrigger("ShortSwordMainAttack");
                                break;
                            case WeaponEquipmentMaster.WeaponType.BigSword:
                                characterAnimator.SetTrigger("BigSwordMainAttack");
                                SetArmorAnimatorTrigger("BigSwordMainAttack");
                                break;
                            case WeaponEquipmentMaster.WeaponType.Gloves:
                                characterAnimator.SetTrigger("GlovesMainAttack");
                                SetArmorAnimatorTrigger("GlovesMainAttack");
                                break;
                            case WeaponEquipmentMaster.WeaponType.Spear:
                                characterAnimator.SetTrigger("SpearMainAttack");
                                SetArmorAnimatorTrigger("SpearMainAttack");
                                break;
                            case WeaponEquipmentMaster.WeaponType.Bow:
                                characterAnimator.SetTrigger("BowMainAttack");
                                SetArmorAnimatorTrigger("BowMainAttack");
                                break;
                            // Reached when the weapon type has no main-attack animation mapping.
                            // An error is logged and no trigger is set.
                            default:
                                Debug.LogError("No weapon type supported in animations");
                                break;
                        }
                }
            }

            if (!heroMerchant.heroMerchantStats.isDead)
            {
                // Secondary attacks and the trick ability need the hero able to act, unless a
                // directionable secondary attack is already playing. They must also not be
                // rolling, falling, missed or in grass, except inside the roll-to-trick window.
                if ((canMove && canAttack && attackInputEnabled) || IsPlayingDirectionableSecondaryAttackAnimation())
                {
                    if ((!IsPlayingRollAnimation() && !isFalling && !isMissed && !isInGrass) ||
                        IsPlayingRollAnimationToTrickAnimationTimeWindow())
                    {
                        if (currentEquippedWeapon)
                        {
                            // Taken as a whole, this passes unless a main attack is playing
                            // outside both its secondary-attack window and its trick window, and
                            // the roll-to-trick window is also closed.
                            if ((IsPlayingMainAttackAnimation() && IsPlayingMainAttackAnimationToSecondaryAttackTimeWindow()) ||
                                (!IsPlayingMainAttackAnimation() ||
                                 IsPlayingMainAttackAnimation() && IsPlayingMainAttackAnimationToTrickAnimationTimeWindow() ||
                                 IsPlayingRollAnimationToTrickAnimationTimeWindow()))
                            {
                                // A confused effect anywhere among the hero's children forces the
                                // secondary-attack bool on below, whether or not Action3 is held.
                                var hasConfusedEffect = GetComponentInChildren<ConfusedEffect>() != null;
                                // A trick weapon replaces the held secondary attack with a
                                // single-press trick ability.
                                if (_currentTrickEquippedWeapon)
                                {
                                    // A new press fires the trick only if the trick animation is
                                    // not already playing, so holding or mashing the button cannot
                                    // restart it.
                                    if (inputDevice.Action3.WasPressed && !IsPlayingTrickAbilityAnimation())
                                    {
                                        Debug.Log("Activating trick ability");

                                        characterAnimator.SetTrigger("TrickAbility");
                                        weaponAnimator.SetTrigger("TrickAbility");

                                        SetArmorAnimatorTrigger("TrickAbility");

                                        // `IsTrickAbilityEnabled` is set to the opposite of the
                                        // weapon's current effect state on all three animators, so
                                        // each activation switches the trick effect on or off.
                                        // Weapon toggling and movement are then locked for the
                                        // animation.
                                        characterAnimator.SetBool("IsTrickAbilityEnabled",
                                            !_currentTrickEquippedWeapon._isTrickEffectActive);
                                        weaponAnimator.SetBool("IsTrickAbilityEnabled",
                                            !_currentTrickEquippedWeapon._isTrickEffectActive);
                                        
                                        SetArmorAnimatorBool("IsTrickAbilityEnabled",
                                            !_currentTrickEquippedWeapon._isTrickEffectActive);

                                        _canToggleWeapon = false;
                                        _canMove = false;
                                    }
                                }
                                else
                                {
                                    // `UseSecondaryAttack` is called on every frame the button is
                                    // held, not only on the first press, and weapon swapping is
                                    // blocked meanwhile.
                                    if (inputDevice.Action3.IsPressed)
                                    {
                                        currentEquippedWeapon.UseSecondaryAttack();
                                        _canToggleWeapon = false;
                                    }

                                    // While inside the main-to-secondary window, the weapon
                                    // animator also gets a trigger to blend from the main attack
                                    // into the secondary one.
                                    if (IsPlayingMainAttackAnimationToSecondaryAttackTimeWindow())
                                    {
                                        weaponAnimator.SetTrigger("mainAttackToSecondaryAttack");
                                    }

                                    // Each weapon type's secondary-attack bool follows the held
                                    // state, so the secondary attack lasts as long as Action3 is
                                    // held or the confusion effect is present.
                                    switch (currentEquippedWeapon.weaponMaster.weaponType)
                                    {
                                        case WeaponEquipmentMaster.WeaponType.ShortSword:
                                            characterAnimator.SetBool("ShortSwordSecondaryAttack",
                                                inputDevice.Action3.IsPressed || hasConfusedEffect);
                                            SetArmorAnimatorBool("ShortSwordSecondaryAttack",
                                                inputDevice.Action3.IsPressed || hasConfusedEffect);
                                            break;
                                        case WeaponEquipmentMaster.WeaponType.BigSword:
                                            characterAnimator.SetBool("BigSwordSecondaryAttack",
                                                inputDevice.Action3.IsPressed || hasConfusedEffect);
                                            SetArmorAnimatorBool("BigSwordSecondaryAttack",
                                                inputDevice.Action3.IsPressed || hasConfusedEffect);
                                            break;
                                        case WeaponEquipmentMaster.WeaponType.Gloves:
                                            characterAnimator.SetBool("GlovesSecondaryAttack",
                                                inputDevice.Action3.IsPressed || hasConfusedEffect);
                                            SetArmorAnimatorBool("GlovesSecondaryAttack",
                                                inputDevice.Action3.IsPressed || hasConfusedEffect);
                                            break;
                                        case WeaponEquipmentMaster.WeaponType.Spear:
                                            characterAnimator.SetBool("SpearSecondaryAttack",
                                                inputDevice.Action3.IsPressed || hasConfusedEffect);
                                            SetArmorAnimatorBool("SpearSecondaryAttack",
                                                inputDevice.Action3.IsPressed || hasConfusedEffect);
                                            break;
                                        case WeaponEquipmentMaster.WeaponType.Bow:
                                            characterAnimator.SetBool("BowSecondaryAttack",
                                                inputDevice.Action3.IsPressed || hasConfusedEffect);
                                            SetArmorAnimatorBool("BowSecondaryAttack",
                                                inputDevice.Action3.IsPressed || hasConfusedEffect);
                                            break;
                                        default:
                                            Debug.LogError("No weapon type supported in animations");
                                            break;
                                    }
                                }
                            }
                        }
                        
                        // Weapon swapping is released again only once Action3 is up and the trick
                        // animation has ended. This re-enables toggling after both the held
                        // secondary attack and the trick ability.
                        if (!inputDevice.Action3.IsPressed && !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("TrickAbility"))
                        {
                            _canToggleWeapon = true;
                        }
                    }
                }
            }

            // Because `&&` binds tighter than `||`, there are two ways to roll. One is a
            // LeftTrigger press while the hero can move, can attack or is in shop mode, and is not
            // falling. The other is a LeftTrigger press inside the trick-to-roll window while not
            // falling and not in grass.
            if (canMove &&
                ((canAttack || heroMerchant.currentMode == HeroMerchant.HeroMerchantMode.ShopMode) &&
                 (inputDevice.LeftTrigger.WasPressed && !isFalling)) ||
                (inputDevice.LeftTrigger.WasPressed && IsPlayingTrickAnimationToRollAnimationTimeWindow() &&
                 !isFalling && !isInGrass))
            {
                // Attacks share one normalized-time threshold for rolling out of a main attack;
                // only the trick ability has its own window, checked further down.
                var standardRollTimeWindow = Constants.GetFloat("attackToRollNormalizedTimeWindow");
                if (currentEquipedAbility != null && currentEquipedAbility.CanUseAbility())
                {
                    // The ability is refused during the early part of a main attack, before
                    // `standardRollTimeWindow`, and during most secondary attacks. For example,
                    // with a threshold of 0.5, a roll at normalized time 0.3 of a spear main
                    // attack is ignored and one at 0.6 goes through.
                    if (!((characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SwordAndShieldMainAttack") &&
                           characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <
                           standardRollTimeWindow) ||
                          characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag(
                              "SwordAndShieldSecondaryMainAttack") ||
                          (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BigSwordMainAttack") &&
                           characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <
                           standardRollTimeWindow) ||
                          characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag(
                              "BigSwordSecondaryAttack") ||
                          (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SpearMainAttack") &&
                           characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <
                           standardRollTimeWindow) ||
                          characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SpearSecondaryAttack") ||
                          (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("GlovesMainUp") &&
                           characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <
                           standardRollTimeWindow) ||
                          characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("GlovesSecondaryAttack") ||
                          (characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BowMainAttack") &&
                           characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <
                           standardRollTimeWindow)))
                    {
                        // Also refused during a bow secondary attack, while another ability is
                        // playing, and during the trick ability up to its roll window.
                        if (!characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BowSecondaryAttack") &&
                            !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("Ability") &&
                            !(characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("TrickAbility") &&
                              characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <=
                              trickAbilityToRollNormalizedTimeWindow))
                            UseAbility();
                    }
                }
            }

            // Action4 opens the hero inventory panel. Every path that opens it also resets the
            // combo counter, the weapon animator and the main and secondary attack states, so no
            // attack is left half-played behind the menu.
            if (inputDevice.Action4.WasPressed)
            {
                // In town the bag always opens. Elsewhere it is refused during combat or while the
                // HUD blocks the bag.
                if (GameManager.Instance.IsTownSceneLoaded())
                {
                    GUIManager.Instance.GoToHeroInventoryPanel();
                    ResetComboCounter();
                    ResetCurrentWeaponAnimator();
                    ResetCharacterMainAttacks();
                    ResetCharacterSecondaryAttacks();
                }
                else
                {
                    if (heroMerchant.IsInCombat || HUDManager.Instance.isBagBlocked)
                    {
                        HUDManager.Instance.ShowForbiddenBagInfo();
                    }
                    else
                    {
                        // `panelChangedDuringInput` is raised only on the non-town path, before
                        // the panel switch.
                        GUIManager.Instance.panelChangedDuringInput = true;

                        GUIManager.Instance.GoToHeroInventoryPanel();
                        ResetComboCounter();
                        ResetCurrentWeaponAnimator();
                        ResetCharacterMainAttacks();
                        ResetCharacterSecondaryAttacks();
                    }
                }
            }

            GUIActions guiInput = GUIManager.Instance.input;
            // Interaction input is ignored entirely while a citizen conversation is open.
            if (!CitizenDialog.conversationOpened)
            {
                if (isActionableAreaActive)
                {
                    // Holding Action1 in an action area charges the first long-press trigger. If
                    // the area has none, the timer stays at 0 and a release counts as a tap.
                    if (guiInput.Action1.IsPressed && !_isAction1Blocked)
                    {
                        ActionTrigger longPressActionTrigger =
                            GetCurrentActionArea().GetComponent<ActionArea>().GetFirstLongPressActionTrigger();
                        if (longPressActionTrigger)
                        {
                            // The charged action is started only on the first held frame, while
                            // the timer is still exactly 0, and is given a 1-second duration that
                            // matches the threshold below.
                            if (timeAction1IsPressed == 0f)
                            {
                                longPressActionTrigger.StartChargedAction(1f);
                            }

                            timeAction1IsPressed += Time.deltaTime;
                            // After one second of holding, the long-press interaction fires and
                            // Action1 is blocked until released, so the same hold neither fires
                            // again nor counts as a tap on release.
                            if (timeAction1IsPressed >= 1f)
                            {
                                InteractWithLongPressActionableObject();
                                timeAction1IsPressed = 0f;
                                _isAction1Blocked = true;
                            }
                        }
                    }

                    if (guiInput.Action1.WasReleased)
                    {
                        // A release counts as a tap only if it was not blocked and the button was
                        // held for less than 0.2 seconds. A 0.5-second release on a long-press
                        // trigger therefore does nothing except stop the charge.
                        if (!_isAction1Blocked && timeAction1IsPressed < 0.2f)
                        {
                            InteractWithInstantActionableObject();
                        }

                        // A partial hold tells the stored trigger to stop its charge animation.
                        if (timeAction1IsPressed > 0f && _activatedTrigger)
                        {
                            _activatedTrigger.SendMessage("StopChargedAction", SendMessageOptions.DontRequireReceiver);
                        }

                        timeAction1IsPressed = 0f;
                        _isAction1Blocked = false;
                    }
                }
                else
                {
                    // Outside action areas the block mirrors the button state. A press begun
                    // elsewhere and carried into an area then neither charges nor taps until the
                    // button is released.
                    _isAction1Blocked = guiInput.Action1.IsPressed;
                    timeAction1IsPressed = 0f;
                }
            }

            // The hotkey item is used only while the hero has health left and no inventory panel
            // is open.
            if (inputDevice.RightTrigger.WasPressed
                && heroMerchant.heroMerchantStats.currentHealth.Value > 0
                && GUIManager.Instance.currentInventory == null)
            {
                ConsumeHotkeyItem();
            }

            // Either bumper swaps the weapon set. Any refused swap plays a weapon rumble on the
            // HUD, passing an empty name.
            if (inputDevice.LeftBumper.WasPressed || inputDevice.RightBumper.WasPressed)
            {
                // A swap needs no open inventory, attack input on, toggling not locked by a
                // secondary or trick action, the tutorial weapon flag set, no active trick weapon,
                // and no secondary attack playing.
                if (GUIManager.Instance.currentInventory == null && attackInputEnabled &&
                    _canToggleWeapon && TutorialScene1.isWeaponActive && !trickWeaponActivated &&
                    !IsPlayingSecondaryAttackAnimation())
                {
                    // During a main attack the swap is allowed only inside the main attack's
                    // attack window; outside a main attack it is always allowed.
                    if (IsPlayingMainAttackAnimation() && IsPlayingMainAttackAnimationWithAttackTimeWindow() ||
                        !IsPlayingMainAttackAnimation())
                    {
                        heroMerchant.heroMerchantInventory.ToggleWeaponSet();

                        PlayWeaponSetChangeSound();

                        // A swap made mid-combo immediately fires a main-attack trigger.
                        // `currentEquippedWeapon` is read after `ToggleWeaponSet`, so the trigger
                        // follows whichever weapon that call leaves equipped.
                        if (IsPlayingMainAttackAnimationWithAttackTimeWindow())
                        {
                            switch (currentEquippedWeapon.weaponMaster.weaponType)
                            {
                                case WeaponEquipmentMaster.WeaponType.ShortSword:
                                    characterAnimator.SetTrigger("ShortSwordMainAttack");
                                    SetArmorAnimatorTrigger("ShortSwordMainAttack");
                                    break;
                                case WeaponEquipmentMaster.WeaponType.BigSword:
                                    characterAnimator.SetTrigger("BigSwordMainAttack");
                                    SetArmorAnimatorTrigger("BigSwordMainAttack");
                                    break;
                                case WeaponEquipmentMaster.WeaponType.Gloves:
                                    characterAnimator.SetTrigger("GlovesMainAttack");
                                    SetArmorAnimatorTrigger("GlovesMainAttack");
                                    break;
                                case WeaponEquipmentMaster.WeaponType.Spear:
                                    characterAnimator.SetTrigger("SpearMainAttack");
                                    SetArmorAnimatorTrigger("SpearMainAttack");
                                    break;
                                case WeaponEquipmentMaster.WeaponType.Bow:
                                    characterAnimator.SetTrigger("BowMainAttack");
                                    SetArmorAnimatorTrigger("BowMainAttack");
                                    break;
                                default:
                                    Debug.LogError("No weapon type supported in animations");
                                    break;
                            }
                        }
                    }
                    else
                    {
                        HUDManager.Instance.PlayWeaponRumble(string.Empty);
                    }
                }
                else
                {
                    HUDManager.Instance.PlayWeaponRumble(string.Empty);
                }
            }

            if (GUIManager.Instance.input.ButtonStart.WasPressed)
            {
                GUIManager.Instance.GoToPausePanel();
            }
        }

        // The pendant shortcut runs outside the pause check above, so it is evaluated on every
        // frame. Holding Action2 starts charging only if no pendant animation is playing, the hero
        // is alive, no scene is loading, the hero is in the dungeon, no inventory is open and the
        // mirror shortcut is allowed.
        if (inputDevice.Action2.IsPressed)
        {
            if (!_isPlayingPendantAnimation && !heroMerchant.heroMerchantStats.isDead &&
                GameManager.Instance.NotLoadingScene && GameManager.Instance.IsWillInDungeon() &&
                GUIManager.Instance.CurrentInventory == null && canUseMirrorShortcut)
            {
                _isChargingPendant = true;
            }
            else
            {
                // If any of those conditions fails while charging is under way, charging is
                // cancelled and its timers and HUD are reset.
                if (_isChargingPendant)
                {
                    _isChargingPendant = false;
                    ResetChargingPendant();
                }
            }
        }

        // Releasing Action2 early cancels the charge the same way.
        if (inputDevice.Action2.WasReleased && _isChargingPendant)
        {
            _isChargingPendant = false;
            ResetChargingPendant();
        }

        if (_isChargingPendant)
        {
            // The first countdown only runs while positive. `ResetChargingPendant` seeds it with
            // `quickConsumeFirstDelay`, and each thrown item sets it to `quickConsumeItemDelay`,
            // which spaces out successive throws.
            if (_quickConsumeItemDelay > 0f) _quickConsumeItemDelay -= Time.deltaTime;

            if (_quickConsumeItemDelay <= 0f)
            {
                // With the pendant usable, a second countdown of `quickConsumeUsePendantDelay`
                // runs before the pendant fires.
                if (heroMerchant.CanUsePendant)
                {
                    if (_quickConsumeUsePendantDelay > 0f)
                    {
                        // The exact float comparison succeeds only on the first countdown frame,
                        // because every reset assigns this same constant and any decrement moves
                        // the value below it. The HUD charge animation therefore starts once per
                        // charge.
                        if (_quickConsumeUsePendantDelay == Constants.GetFloat("quickConsumeUsePendantDelay"))
                        {
                            HUDManager.Instance.pendantShortcutHUD.StartChargingPendant();
                        }

                        _quickConsumeUsePendantDelay -= Time.deltaTime;
                    }

                    // When the countdown expires, the pendant is used, its delay is reloaded, and
                    // charging ends without calling `ResetChargingPendant`.
                    if (_quickConsumeUsePendantDelay <= 0f)
                    {
                        heroMerchant.UseMerchantPendant();
                        _quickConsumeUsePendantDelay = Constants.GetFloat("quickConsumeUsePendantDelay");
                        _isChargingPendant = false;
                    }
                }
                else
                {
                    // Without a usable pendant, the mirror path runs only in the dungeon, with the
                    // mirror unlocked and usable, and when gold is below the pendant cost.
                    int pendantCost = HeroMerchant.GetPendantCost();
                    if (GameManager.Instance.IsWillInDungeon() && heroMerchant.UnlockedMirror &&
                        heroMerchant.canUseMirror &&
                        heroMerchant.heroMerchantStats.gold.Value < pendantCost)
                    {
                        if (!HUDManager.Instance.pendantShortcutHUD.IsMirrorPrepared)
                        {
                            HUDManager.Instance.pendantShortcutHUD.ActiveMirror();
                        }

                        HeroMerchantInventory inventory = heroMerchant.heroMerchantInventory;

                        // `_quickConsumeLastIndex` is a cursor that walks the inventory slots from
                        // the end toward the start. Starting from -1 after a reset, the decrement
                        // gives -2, which wraps to the last slot; with 20 slots the scan starts at
                        // 19.
                        _quickConsumeLastIndex--;

                        if (_quickConsumeLastIndex < 0)
                        {
                            _quickConsumeLastIndex = inventory.slots.Length - 1;
                        }

                        // Scans downward for the next occupied slot. If the hero holds items in
                        // slots 15 and 4, the first throw takes 15, and the next one starts at 14
                        // and takes 4.
                        for (; _quickConsumeLastIndex >= 0; _quickConsumeLastIndex--)
                        {
                            if (inventory.slots[_quickConsumeLastIndex].item != null)
                            {
                                break;
                            }
                        }

                        // If the scan reaches -1 because every slot is empty, nothing is thrown
                        // and the item delay stays at or below zero. The cursor then wraps again,
                        // so the scan repeats on every frame while the button is held.
                        if (_quickConsumeLastIndex >= 0)
                        {
                            ItemStack item = inventory.slots[_quickConsumeLastIndex].item;

                            // An effect attached to the item is destroyed before the item goes
                            // into the mirror.
                            if (item.effect != null)
                            {
                                item.effect.Destroy();
                            }

                            heroMerchant.UseMerchantMirror(item);

                            HUDManager.Instance.pendantShortcutHUD.ThrowItemIntoMirror(item);

                            // The slot is cleared at once, while destroying the item's object is
                            // delayed by 1 second, which leaves the object in the scene for that
                            // second after `ThrowItemIntoMirror` receives it.
                            inventory.SetItem(null, _quickConsumeLastIndex);

                            Destroy(item.gameObject, 1f);

                            // Both delays are reloaded after each throw, so the next item waits
                            // `quickConsumeItemDelay` seconds.
                            _quickConsumeItemDelay = Constants.GetFloat("quickConsumeItemDelay");

                            _quickConsumeUsePendantDelay = Constants.GetFloat("quickConsumeUsePendantDelay");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the pendant shortcut to its starting state when charging is cancelled. It is called
    /// only from the cancel paths in `Update`.
    /// </summary>
    private void ResetChargingPendant()
    {
        // Setting the cursor to -1 makes the next mirror scan wrap to the last inventory slot.
        _quickConsumeLastIndex = -1;
        // The first throw of a new charge waits the longer first delay, not the per-item delay.
        _quickConsumeItemDelay = Constants.GetFloat("quickConsumeFirstDelay");
        _quickConsumeUsePendantDelay = Constants.GetFloat("quickConsumeUsePendantDelay");
        // The HUD is stopped only if it is charging or has the mirror prepared, so these calls are
        // skipped when the HUD is already idle.
        if (HUDManager.Instance.pendantShortcutHUD.IsChargingPendant)
        {
            HUDManager.Instance.pendantShortcutHUD.StopChargingPendant();
        }

        if (HUDManager.Instance.pendantShortcutHUD.IsMirrorPrepared)
        {
            HUDManager.Instance.pendantShortcutHUD.DeactiveMirror();
        }
    }
}
