/*
 * Turns left-stick input into the per-frame velocity fields velX and velY, then shapes that
 * velocity with box casts. Each axis is cast on its own: a blocked component is zeroed, and the
 * other axis is nudged by 0.5 so the hero slides around a corner it only partly hits. The same
 * casts time how long the hero keeps pushing into holes, portals or doors; past a threshold that
 * starts a fall or enters an opened door. Walk animator flags, the trail and facing are then set
 * from the stick. Two hole checks sample four diagonal boxes and start the fall tween, which ends
 * in a teleport and fall damage, or in the OnSpecialHoleFall event.
 */
using DG.Tweening;
using DG.Tweening.Core;
using InControl;
using UnityEngine;
using UnityEngine.U2D;

public partial class HeroMerchantController : MonoBehaviour
{
    /// <summary>
    /// Writes velX and velY for this frame. The first branch returns early, so while it applies, no
    /// collision checks, push timers or walk flags are updated.
    /// </summary>
    public void UpdateMoveAnimations()
    {
        // allow changing hero character direction while performing the spear, sword & shield or gloves ability
        if (IsPlayingDirectionableSecondaryAttackAnimation() && !canMove)
        {
            velX = 0;
            velY = 0;

            UpdateAnimationHeroDirection(inputDevice.LeftStick.X, inputDevice.LeftStick.Y);
            return;
        }

        if (canMove)
        {
            // Each axis is gated on its own. When an axis's input is disabled, its velocity keeps
            // whatever value it already had instead of being zeroed.
            if (_isMoveInputEnabled)
            {
                if (_isHorizontalMoveInputEnabled)
                {
                    velX = inputDevice.LeftStick.X;
                }

                if (_isVerticalMoveInputEnabled)
                {
                    velY = inputDevice.LeftStick.Y;
                }
            }

            // These are filled by any of the blocking casts below. doorNear ends up holding the
            // last door that was hit.
            bool isHoleNear = false;
            bool isDoorNear = false;
            GameObject doorNear = null;

            // This path applies when the hero is on foot and either tangible, hole-intangible or
            // playing the damaged effect. All other cases use the god-mode layers below, which
            // have no corner sliding.
            if (!heroMerchant.IsFlying() && (!isIntangible || isHolesIntangible || playingDamagedEffect))
            {
                // The box is cast from the collider centre along the horizontal velocity only, for
                // 4 units. Splitting the axes lets a diagonal move keep its unblocked component.
                moveCollisionInfo = Physics2D.BoxCast(characterCollider.offset + (Vector2)transform.position, characterCollider.size, 0, new Vector2(velX, 0), 4f, collisionDetectionLayers);

                if (moveCollisionInfo.transform != null)
                {
                    Vector2 dir = moveCollisionInfo.point - (Vector2)transform.position;
                    // Only hits on the side the hero is moving toward count. Mathf.Sign returns 1
                    // for zero, so with velX 0 a hit at or right of the hero still passes; velX
                    // stays 0, but the hole and door flags can be set.
                    if (Mathf.Sign(dir.x) == Mathf.Sign(velX))
                    {
                        Debug.DrawRay(transform.position, new Vector2(velX, 0) * 28, Color.red);

                        // adjust vertical movement
                        if (velY == 0 && Mathf.Abs(velX) > 0.5f && moveCollisionInfo.collider.tag != "DungeonLevelDoor")
                        {
                            // The lower probe sits 14*velX ahead and half a tile below the
                            // collider centre. It is full width and half height. For example, with
                            // velX 1 it starts 14 units ahead.
                            Vector2 point = (Vector2)transform.position + new Vector2(Constants.GetFloat("merchantColliderXOffset") + (velX * 14), Constants.GetFloat("merchantColliderYOffset") + (-Constants.GetFloat("tileSize") / 2f));

                            // the collider straight in the way, below the hero's center
                            var colS = Physics2D.OverlapBox(point, new Vector2(characterCollider.size.x, characterCollider.size.y / 2f), 0, slideCollisionDetectionLayers);

                            // the collider in the way, above the hero's center
                            var colU = Physics2D.OverlapBox(
                                (Vector2) transform.position + new Vector2(Constants.GetFloat("merchantColliderXOffset") + (velX * 14),
                                    Constants.GetFloat("merchantColliderYOffset") + (Constants.GetFloat("tileSize") / 2f)),
                                new Vector2(characterCollider.size.x, characterCollider.size.y / 2f), 0,
                                slideCollisionDetectionLayers);

                            // only keep the nearest of two separate walls that are far apart
                            if (colS && colU && colS != colU && !colU.IsTouching(colS)
                                && Vector3.Distance(colS.transform.position, colU.transform.position) >= Constants.GetFloat("tileSize")*2.5f)
                            {
                                // Both probes hit distinct colliders that do not touch and are at
                                // least 2.5 tiles apart. The one farther from the hero is ignored,
                                // so a gap between two walls counts as open on the far side.
                                if (Vector3.Distance(transform.position, colS.transform.position) <
                                    Vector3.Distance(transform.position, colU.transform.position))
                                {
                                    colU = null;
                                }
                                else
                                {
                                    colS = null;
                                }
                            }

                            // velY is 0 in this branch, so these side probes sit at the hero's own
                            // height, half a tile left and half a tile right. Each is half width
                            // and full height.
                            Vector2 pointV = (Vector2) transform.position + new Vector2(Constants.GetFloat("merchantColliderXOffset") + (-Constants.GetFloat("tileSize") / 2f), Constants.GetFloat("merchantColliderYOffset") + (velY * 14));

                            var colVS = Physics2D.OverlapBox(pointV,
                                new Vector2(characterCollider.size.x / 2f, characterCollider.size.y), 0,
                                slideCollisionDetectionLayers);

                            var colVU = Physics2D.OverlapBox(
                                (Vector2) transform.position + new Vector2(
                                    Constants.GetFloat("merchantColliderXOffset") +
                                    Constants.GetFloat("tileSize") / 2f,
                                    Constants.GetFloat("merchantColliderYOffset") + (velY * 14)),
                                new Vector2(characterCollider.size.x / 2f, characterCollider.size.y), 0,
                                slideCollisionDetectionLayers);

                            // only keep the nearest of two separate walls that are far apart
                            if(colVS && colVU && colVS != colVU && !colVS.IsTouching(colVU) 
                                             && Vector3.Distance(colVS.transform.position, colVU.transform.position) >= Constants.GetFloat("tileSize")*2.5f)
                            {
                                // The same nearest-wall rule as above, applied to the left and
                                // right probes.
                                if (Vector3.Distance(transform.position, colVS.transform.position) <
                                    Vector3.Distance(transform.position, colVU.transform.position))
                                {
                                    colVU = null;
                                }
                                else
                                {
                                    colVS = null;
                                }
                            }

                            // s for straight, v for vertical, u for up
                            if (!colS && (!colVS || !colVU))
                            {
                                // If the lower probe is clear and at least one side is clear, the
                                // hero slides down. With both halves clear, this and the next step
                                // cancel out (-0.5 + 0.5 = 0). With only the upper half blocked
                                // and both sides clear, velY ends at -0.5.
                                velY += -0.5f;
                            }

                            if (!colU && (!colVS || !colVU))
                            {
                                // If the upper probe is clear and at least one side is clear, the
                                // hero slides up by 0.5.
                                velY += 0.5f;
                            }
                        }

                        // velX is zeroed only after the slide is worked out, so the vertical cast
                        // below already uses the slide velY.
                        velX = 0;

                        // Holes and portals are in the cast layers, so they block like walls.
                        // Pushing into them is what feeds the fall timer.
                        if (moveCollisionInfo.collider.CompareTag("Hole") || moveCollisionInfo.collider.CompareTag("NextLevelPortal"))
                        {
                            isHoleNear = true;
                        }

                        if (moveCollisionInfo.collider.CompareTag("DungeonLevelDoor"))
                        {
                            isDoorNear = true;
                            doorNear = moveCollisionInfo.collider.gameObject;
                        }
                    }
                }

                // The vertical cast uses the velY left by the horizontal pass, which may be a
                // slide value, and the velX it may have zeroed.
                moveCollisionInfo = Physics2D.BoxCast(characterCollider.offset + (Vector2)transform.position, characterCollider.size, 0, new Vector2(0, velY), 4f, collisionDetectionLayers);

                if (moveCollisionInfo.transform != null)
                {
                    Vector2 dir = moveCollisionInfo.point - (Vector2)transform.position;
                    if (Mathf.Sign(dir.y) == Mathf.Sign(velY))
                    {
                        Debug.DrawRay(transform.position, new Vector2(0, velY) * 28, Color.red);

                        // adjust horizontal movement
                        if (velX == 0 && Mathf.Abs(velY) > 0.5f && moveCollisionInfo.collider.tag != "DungeonLevelDoor")
                        {
                            // This mirrors the horizontal case. velX must be 0 to get here, either
                            // from the stick or because the cast above blocked it. These side
                            // probes are half a tile left and right, shifted 14*velY along the
                            // movement.
                            Vector2 point = (Vector2)transform.position + new Vector2(Constants.GetFloat("merchantColliderXOffset") + (-Constants.GetFloat("tileSize") / 2f), Constants.GetFloat("merchantColliderYOffset") + (velY * 14));

                            // the collider in the way, left of the hero's center
                            var colVS = Physics2D.OverlapBox(point, new Vector2(characterCollider.size.x / 2f, characterCollider.size.y), 0, slideCollisionDetectionLayers);

                            // the collider in the way, right of the hero's center
                            var colVU = Physics2D.OverlapBox(
                                (Vector2) transform.position + new Vector2(Constants.GetFloat("merchantColliderXOffset") + Constants.GetFloat("tileSize") / 2, Constants.GetFloat("merchantColliderYOffset") + (velY * 14)),
                                new Vector2(characterCollider.size.x / 2f, characterCollider.size.y), 0,
                                slideCollisionDetectionLayers);

                            // only keep the nearest of two separate walls that are far apart
                            if(colVS && colVU && colVS != colVU 
                                             && Vector3.Distance(colVS.transform.position, colVU.transform.position) >= Constants.GetFloat("tileSize")*2.5f)
                            {
                                // Keeps only the nearer of the left and right walls when they are
                                // distinct and at least 2.5 tiles apart.
                                if (Vector3.Distance(transform.position, colVS.transform.position) <
                                    Vector3.Distance(transform.position, colVU.transform.position))
                                {
                                    colVU = null;
                                }
                                else
                                {
                                    colVS = null;
                                }
                            }

                            // With velX 0 these probes sit directly below and above the hero's
                            // centre, each half a tile away.
                            Vector2 pointS = (Vector2) transform.position + new Vector2(Constants.GetFloat("merchantColliderXOffset") + (velX * 14), Constants.GetFloat("merchantColliderYOffset") + (-Constants.GetFloat("tileSize") / 2f));

                            var colS = Physics2D.OverlapBox(pointS, new Vector2(characterCollider.size.x, characterCollider.size.y / 2f),
                                0, slideCollisionDetectionLayers);

                            var colU = Physics2D.OverlapBox(
                                (Vector2) transform.position + new Vector2(
                                    Constants.GetFloat("merchantColliderXOffset") + (velX * 14),
                                    Constants.GetFloat("merchantColliderYOffset") + Constants.GetFloat("tileSize") / 2f),
                                new Vector2(characterCollider.size.x, characterCollider.size.y / 2f), 0,
                                slideCollisionDetectionLayers);

                            // only keep the nearest of two separate walls that are far apart
                            if(colS && colU && colS != colU 
                                            && Vector3.Distance(colS.transform.position, colU.transform.position) >= Constants.GetFloat("tileSize")*2.5f)
                            {
                                if (Vector3.Distance(transform.position, colS.transform.position) <
                                    Vector3.Distance(transform.position, colU.transform.position))
                                {
                                    colU = null;
                                }
                                else
                                {
                                    colS = null;
                                }
                            }

                            // s for straight, v for vertical, u for up
                            if (!colVU && (!colS || !colU))
                            {
                                // If the right probe is clear and either the upper or lower probe
                                // is clear, the hero slides right by 0.5. If the left side is also
                                // clear, the next step cancels this out.
                                velX += 0.5f;
                            }

                            if (!colVS && (!colS || !colU))
                            {
                                // If the left probe is clear and either the upper or lower probe
                                // is clear, the hero slides left by 0.5.
                                velX += -0.5f;
                            }
                        }

                        // No cast runs after this one, so a horizontal slide set just above is not
                        // checked against walls this frame.
                        velY = 0;

                        if (moveCollisionInfo.collider.CompareTag("Hole") || moveCollisionInfo.collider.CompareTag("NextLevelPortal"))
                        {
                            isHoleNear = true;
                        }

                        if (moveCollisionInfo.collider.CompareTag("DungeonLevelDoor"))
                        {
                            isDoorNear = true;
                            doorNear = moveCollisionInfo.collider.gameObject;
                        }
                    }
                }
            }
            else
            {
                // When flying or intangible, the god-mode layers are used. Blocking simply zeroes
                // the axis and resets the speed factor, with no sliding.
                moveCollisionInfo = Physics2D.BoxCast(characterCollider.offset + (Vector2)transform.position, characterCollider.size, 0, new Vector2(velX, 0), 4f, godModeCollisionDetectionLayers);

                if (moveCollisionInfo.transform != null)
                {
                    Vector2 dir = moveCollisionInfo.point - (Vector2)transform.position;
                    if (Mathf.Sign(dir.x) == Mathf.Sign(velX))
                    {
                        ResetSpeedFactor();
                        velX = 0f;

                        if (moveCollisionInfo.collider.CompareTag("Hole") || moveCollisionInfo.collider.CompareTag("NextLevelPortal"))
                        {
                            isHoleNear = true;
                        }

                        if (moveCollisionInfo.collider.CompareTag("DungeonLevelDoor"))
                        {
                            isDoorNear = true;
                            doorNear = moveCollisionInfo.collider.gameObject;
                        }
                    }
                }

                moveCollisionInfo = Physics2D.BoxCast(characterCollider.offset + (Vector2)transform.position, characterCollider.size, 0, new Vector2(0, velY), 4f, godModeCollisionDetectionLayers);

                if (moveCollisionInfo.transform != null)
                {
                    Vector2 dir = moveCollisionInfo.point - (Vector2)transform.position;
                    if (Mathf.Sign(dir.y) == Mathf.Sign(velY))
                    {
                        ResetSpeedFactor();
                        velY = 0f;

                        if (moveCollisionInfo.collider.CompareTag("Hole") || moveCollisionInfo.collider.CompareTag("NextLevelPortal"))
                        {
                            isHoleNear = true;
                        }

                        if (moveCollisionInfo.collider.CompareTag("DungeonLevelDoor"))
                        {
                            isDoorNear = true;
                            doorNear = moveCollisionInfo.collider.gameObject;
                        }
                    }
                }
            }

            // The hole timer builds only over consecutive frames of pushing. One frame without a
            // hole hit resets it to 0.
            if (canMove && isHoleNear)
            {
                timePushingHoles += Time.deltaTime;
            }
            else
            {
                timePushingHoles = 0;
            }

            // && binds tighter than ||. A fall starts when the push time is exceeded, or at once
            // on contact while hole-intangible.
            if (timePushingHoles > maxTimePushingHoles || isHolesIntangible && isHoleNear)
            {
                // A hole-intangible fall interrupts the ability, so its weapon animation and trail
                // are cleared before falling.
                if (isHolesIntangible)
                {
                    ResetCurrentWeaponAnimator();
                    DisableAbilityTrail();
                }
                // PlayFallAnimation returns at once when canMove is false.
                PlayFallAnimation();
            }

            if (canMove && isDoorNear)
            {
                timePushingDoors += Time.deltaTime;
            }
            else
            {
                timePushingDoors = 0;
            }

            // Only an opened DungeonDoor is entered. The timer is reset only on entry, so while a
            // closed door is pushed the timer keeps running, and the hero enters as soon as the
            // door opens.
            if (timePushingDoors > maxTimePushingDoors && doorNear != null)
            {
                var dungeonDoorTransport = doorNear.GetComponent<DungeonDoor>();
                if (dungeonDoorTransport && dungeonDoorTransport.isOpened)
                {
                    dungeonDoorTransport.OnPlayerEnter(gameObject);
                    timePushingDoors = 0;
                }
            }
        }

        // Walk flags and facing are left alone during attack or ability states and animator
        // transitions, so those animations are not overridden. This part runs even when canMove is
        // false.
        if (!characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("Ability") &&
            !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SwordAndShieldMainAttack") &&
            !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BigSwordMainAttack") &&
            !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BigSwordSecondaryAttack") &&
            !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SpearMainAttack") &&
            !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("GlovesMainAttack") &&
            !characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("BowMainAttack") &&
            !characterAnimator.IsInTransition(0))
        {
            // While the hero is moved externally, the walk flags keep their current values.
            if (!ismovedExternally)
            {
                // Walking is judged from the raw stick against lowerDeadZone, not from velX or
                // velY. Pushing into a wall therefore still plays the walk animation.
                if (canMove && inputDevice.LeftStick &&
                    (Mathf.Abs(inputDevice.LeftStick.X) >= Constants.GetFloat("lowerDeadZone") ||
                     Mathf.Abs(inputDevice.LeftStick.Y) >= Constants.GetFloat("lowerDeadZone")))
                {
                    characterAnimator.SetBool("Walk", true);
                    SetArmorAnimatorBool("Walk", true);

                    // The trail is started only when it is not already playing, so it is not
                    // restarted every frame.
                    if (!currentHeroMerchantTrail.isPlaying)
                        currentHeroMerchantTrail.Play();

                    if (weaponAnimator != null)
                    {
                        weaponAnimator.SetBool("Walk", true);
                    }
                }
                else
                {
                    SetArmorAnimatorBool("Walk", false);
                    characterAnimator.SetBool("Walk", false);

                    if (currentHeroMerchantTrail.isPlaying)
                        currentHeroMerchantTrail.Stop();

                    if (weaponAnimator != null)
                    {
                        weaponAnimator.SetBool("Walk", false);
                    }
                }
            }

            // Facing is frozen during the sword and shield secondary attack. Elsewhere it follows
            // the stick.
            if (!characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SwordAndShieldSecondaryAttack"))
            {
                UpdateAnimationHeroDirection(inputDevice.LeftStick.X, inputDevice.LeftStick.Y);
            }
        }
    }

    /// <summary>
    /// Draws the four slide probes using the current velocities. Red is the right probe, magenta
    /// the left, green the upper and blue the lower.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (HeroMerchant.Instance != null)
        {
            if (characterCollider != null)
            {
                if (transform != null)
                {
                    Gizmos.color = new Color(1f, 0, 0, 0.5f);
                    Gizmos.DrawCube((Vector2)transform.position + new Vector2(Constants.GetFloat("merchantColliderXOffset") + (Constants.GetFloat("tileSize") / 2f), Constants.GetFloat("merchantColliderYOffset") + (velY * 14)), new Vector2(characterCollider.size.x / 2f, characterCollider.size.y));
                    Gizmos.color = new Color(1f, 0, 1f, 0.5f);
                    Gizmos.DrawCube((Vector2)transform.position + new Vector2(Constants.GetFloat("merchantColliderXOffset") + (-Constants.GetFloat("tileSize") / 2f), Constants.GetFloat("merchantColliderYOffset") + (velY * 14)), new Vector2(characterCollider.size.x / 2f, characterCollider.size.y));
                    Gizmos.color = new Color(0, 1f, 0, 0.5f);
                    Gizmos.DrawCube((Vector2)transform.position + new Vector2(Constants.GetFloat("merchantColliderXOffset") + (velX * 14), Constants.GetFloat("merchantColliderYOffset") + (Constants.GetFloat("tileSize") / 2f)), new Vector2(characterCollider.size.x, characterCollider.size.y / 2f));
                    Gizmos.color = new Color(0, 0, 1f, 0.5f);
                    Gizmos.DrawCube((Vector2)transform.position + new Vector2(Constants.GetFloat("merchantColliderXOffset") + (velX * 14), Constants.GetFloat("merchantColliderYOffset") + (-Constants.GetFloat("tileSize") / 2f)), new Vector2(characterCollider.size.x, characterCollider.size.y / 2f));
                }
            }
        }
    }

    /// <summary>
    /// Samples four 1x1 boxes at (+2.5,+2.5), (-2.5,-2.5), (-2.5,+2.5) and (+2.5,-2.5) from the
    /// raised position. A fall starts only when all four overlap holes, so a hero with one corner
    /// on ground stays up.
    /// </summary>
    private bool CheckForHoles()
    {
        Vector2 pos = transform.position + (Constants.GetFloat("merchantColliderYOffset") * Vector3.up);
        Vector2 boxSize = Vector2.one;
        float boxDistance = 2.5f;

        Collider2D nextHoleLTR = Physics2D.OverlapBox(pos + (Vector2.one * boxDistance), boxSize, 0f, holesMask);
        Collider2D nextHoleRTL = Physics2D.OverlapBox(pos - (Vector2.one * boxDistance), boxSize, 0f, holesMask);
        Collider2D nextHoleBTT = Physics2D.OverlapBox(pos + ((-Vector2.right + Vector2.up) * boxDistance), boxSize, 0f, holesMask);
        Collider2D nextHoleTTB = Physics2D.OverlapBox(pos + ((Vector2.right - Vector2.up) * boxDistance), boxSize, 0f, holesMask);

        // When every box is a hole but the fall is suppressed (already falling, intangible or god
        // mode), lastHolesFreePosition is not updated.
        if (nextHoleLTR != null && nextHoleRTL != null && nextHoleBTT != null && nextHoleTTB != null)
        {
            if (!isFalling)
            {
                if (!isIntangible || isHolesIntangible)
                {
                    if (!heroMerchant.isGodModeEnabled)
                    {
                        PlayFallAnimation();
                        return true;
                    }
                }
            }
        }
        else
        {
            // This is the respawn point that PlayFallAnimation uses when the room is initialised.
            lastHolesFreePosition = transform.position;
        }
        return false;
    }
    
    /// <summary>
    /// Uses the same four-box sampling as CheckForHoles, but intangibility does not prevent the
    /// fall here.
    /// </summary>
    public bool CheckForHolesAfterPush()
    {
        Vector2 pos = transform.position + (Constants.GetFloat("merchantColliderYOffset") * Vector3.up);
        Vector2 boxSize = Vector2.one;
        float boxDistance = 2.5f;

        Collider2D nextHoleLTR = Physics2D.OverlapBox(pos + (Vector2.one * boxDistance), boxSize, 0f, holesMask);
        Collider2D nextHoleRTL = Physics2D.OverlapBox(pos - (Vector2.one * boxDistance), boxSize, 0f, holesMask);
        Collider2D nextHoleBTT = Physics2D.OverlapBox(pos + ((-Vector2.right + Vector2.up) * boxDistance), boxSize, 0f, holesMask);
        Collider2D nextHoleTTB = Physics2D.OverlapBox(pos + ((Vector2.right - Vector2.up) * boxDistance), boxSize, 0f, holesMask);

        if (nextHoleLTR != null && nextHoleRTL != null && nextHoleBTT != null && nextHoleTTB != null)
        {
            if (!isFalling)
            {
                if (!heroMerchant.isGodModeEnabled)
                {
                    PlayFallAnimation();
                    return true;
                }
            }
        }
        else
        {
            lastHolesFreePosition = transform.position;
        }
        return false;
    }

    /// <summary>
    /// When point is Vector3.zero, the hero falls toward its own position. It returns immediately
    /// if movement is already forbidden.
    /// </summary>
    public void PlayFallAnimation(Vector3 point = default)
    {
        if (!canMove)
            return;
        
        ForbidMovement();
        DisableMoveInput();
        HideHeroMerchantArmor();
        ResetSpeedFactor();

        // The room's OnPlayerFallsOnHole result decides whether the usual respawn and damage
        // happen at the end of the fall; when it is false only OnSpecialHoleFall is raised.
        bool notASpecialRoom = DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom &&
                               DungeonManager.Instance.currentDungeonRoom.OnPlayerFallsOnHole();

        GUIManager.Instance.DisableCurrentPanel();

        // The panel permission is read before PreventPanelChange, so the callback restores panel
        // changes only if they were allowed before.
        bool canChangePanels = GUIManager.Instance.canOpenPanels;
        GUIManager.Instance.PreventPanelChange();

        characterAnimator.SetTrigger("BeginFall");
        SetArmorAnimatorTrigger("BeginFall");
        // isFalling stops both hole checks from starting another fall until the completion
        // callback clears it.
        isFalling = true;
        timePushingHoles = 0;
        DisableMoveInput();
        SetIntangibleMode(0);
        // Invincibility lasts until SetVencible in the completion callback.
        heroMerchant.heroMerchantStats.SetInvencible(0f);

        ResetCurrentWeaponAnimator();
        ResetCharacterSecondaryAttacks();

        // Timeline: the snap move runs from 0.06 s for 0.54 s, the fade from 0.2 s for 0.4 s, and
        // the scale over 0.6 s. The spin starts at 0.2 s and lasts 0.6 s, so the callback fires at
        // about 0.8 s.
        float time = 0.6f;

        var willRender = heroMerchantArt.GetComponentInChildren<SpriteRenderer>();
        var lastWillColor = willRender.color;
        // The original material is restored in the completion callback.
        var originalMaterial = willRender.material;
        willRender.material = fallMaterial;

        if (DungeonManager.Instance != null && DungeonManager.Instance.currentDungeonRoom != null)
        {
            DOVirtual.DelayedCall(time * 0.1f, () =>
            {
                // Because zero means no point was given, a fall aimed at the world origin uses the
                // hero's position instead.
                Vector2 fallingPoint = point != Vector3.zero ? point : transform.position;

                float ts = Constants.GetFloat("tileSize");
                
                float totalOffset = ts / 2;
                Vector2 offset = Vector2.zero;
                //Left
                if(heroDirection == Direction.Left)
                {
                    // % keeps the sign of the dividend. With tileSize 16 the modulus is 16, so x =
                    // 100 gives 4 when facing right, and x = -100 gives -4.
                    offset.x = -fallingPoint.x % (totalOffset * 2);
                }
                //Front
                if (heroDirection == Direction.Front)
                {
                    offset.y = -fallingPoint.y % (totalOffset * 2);
                }
                //Back
                if (heroDirection == Direction.Back)
                {
                    offset.y = fallingPoint.y % (totalOffset * 2);
                }
                //Right
                if (heroDirection == Direction.Right)
                {
                    offset.x = fallingPoint.x % (totalOffset * 2);
                }
                
                // A snap offset smaller than half a tile is enlarged by one tile, in the direction
                // returned by NormalizeOneDimensional.
                if (Mathf.Max(Mathf.Abs(offset.x), Mathf.Abs(offset.y)) < ts * 0.5f)
                    offset += ts * offset.NormalizeOneDimensional();
                
                fallingPoint += offset;

                transform.DOMove(fallingPoint, time * 0.9f);
            });
        }
        
        // A fall cancels any pendant charge in progress.
        if (HUDManager.Instance.pendantShortcutHUD.IsChargingPendant)
        {
            HUDManager.Instance.pendantShortcutHUD.StopChargingPendant();
        }

        willRender.DOFade(0f, time - 0.2f)
            .SetDelay(0.2f)
            .SetEase(Ease.Linear)
            .SetUpdate(false);

        // DOKill stops earlier tweens on the art, so they do not fight the scale and spin.
        heroMerchantArt.transform.DOKill();
        heroMerchantArt.transform.DOScale(0f, time).SetEase(Ease.InCirc).SetUpdate(false);
        // Spins 500 degrees, counter-clockwise unless velX is negative. velX is often zeroed by a
        // blocking cast earlier in the frame, and then the positive direction is used.
        heroMerchantArt.transform.DORotate(
                new Vector3(0, 0, velX < 0f ? -(360 + 140) : (360 + 140)), time, RotateMode.FastBeyond360)
            .SetDelay(0.2f)
            .SetEase(Ease.InCubic)
            .OnComplete(() =>
            {
                // Undoes the fall's changes: invincibility, panel lock, armor, scale, rotation,
                // colour, material and move input.
                heroMerchant.heroMerchantStats.SetVencible();

                if (canChangePanels)
                {
                    GUIManager.Instance.AllowPanelChange();
                }

                ShowHeroMerchantArmor();

                characterAnimator.SetTrigger("EndFall");
                SetArmorAnimatorTrigger("EndFall");
                willRender.color = lastWillColor;
                heroMerchantArt.transform.localScale = Vector3.one;
                heroMerchantArt.transform.eulerAngles = Vector3.zero;
                isFalling = false;
                EnableMoveInput();
                willRender.material = originalMaterial;

                // When the room hook returned false, AllowMovement is not called here, and
                // movement stays forbidden after the fall.
                if (notASpecialRoom)
                {
                    AllowMovement();
                    // In an uninitialised room the hero goes back to the last door used, or to the
                    // room centre in a boss room. Otherwise it returns to lastHolesFreePosition.
                    if (DungeonManager.Instance != null && !DungeonManager.Instance.currentDungeonRoom.isInit)
                    {
                        if(DungeonManager.Instance.currentDungeonRoom is DungeonBossRoom)
                            TeleportTo(DungeonManager.Instance.currentDungeonRoom.transform.position);
                        else
                            DungeonManager.Instance.TeleportHeroToLastDoorUsed();
                    }
                    else
                    {
                        TeleportTo(lastHolesFreePosition);
                    }

                    // Damage is max(1, (int)(maxHealth * willFallDamage + maxHealth *
                    // percentMoreFallDamage)). For example, 100 * 0.1 + 100 * 0.05 gives 15. With
                    // maxHealth 5 and 0.1, the result 0.5 truncates to 0 and is raised to 1.
                    if (MoonlighterEffectRegistry.GetEffect<BlackCatAmuletEffect>() == null)
                    {
                        float additionalDamage = 0f;
                        if (MoonlighterEffectRegistry.GetEffect<ArmorAmuletEffect>() != null)
                        {
                            additionalDamage =
                                MoonlighterEffectRegistry.GetEffect<ArmorAmuletEffect>().percentMoreFallDamage *
                                (float) heroMerchant.heroMerchantStats.currentHealth.maxValue;
                        }

                        int dmg = Mathf.Max(1,
                            (int) (heroMerchant.heroMerchantStats.currentHealth.maxValue *
                                   Constants.GetFloat("willFallDamage") + additionalDamage));
                        heroMerchant.DealDamageToPlayer(dmg, "Fall", HeroMerchant.DamageType.Normal, null);
                    }
                }
                else
                {
                    OnSpecialHoleFall?.Invoke();
                }
            
                // Runs in both the normal and special-room outcomes, after the teleport and
                // damage.
                SetDefaultMode();
            })
            .SetUpdate(false);
    }
}
