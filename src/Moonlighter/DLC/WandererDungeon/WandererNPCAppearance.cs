/*
 * Shows or hides a wanderer NPC sprite as the player enters and leaves its trigger. It plays an
 * appear animation that can be reversed, and while the NPC is shown it plays a random chain of
 * idle animations. The appear tween is flipped mid-play to reverse it. Its start, complete and
 * rewind callbacks all go to AppearCompleted, which waits until the tween stops and then hides the
 * NPC or starts idling, depending on mustDisappear. The OnAppear and OnDisappear animation events
 * block or unblock whichever NPC component sits on the parent.
 */
using System;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon
{
    public class WandererNPCAppearance : MonoBehaviour
    {
        public enum EWandererJob
        {
            None,
            Potions,
            Blueprints,
            Lift
        }

        [BoxGroup("WandererNPC Type")]
        public EWandererJob job;

        [BoxGroup("Components")]
        public SpriteRenderer wandererRenderer;

        /// <summary>
        /// These are cached from the parent in Awake. Block and unblock use the first one present,
        /// in the order blueprints, lift, potions.
        /// </summary>
        private WandererDungeonLiftUnlock _npcLift;
        private WandererInDisguise _npcBlueprints;
        private WitchPortal _npcPotions;

        /// <summary>
        /// Counts idle plays. PlayIDLEAnim increments it and PlaySpecialAnim resets it to zero.
        /// </summary>
        private float _internalIDLEAnimCounter;

        //Animation
        private const string kIdle = "Idle";
        private const string kIdleWeapon = "Idle_Weapon";
        private const string kIdlePotion = "Idle_Potion";
        private const string kIsActive = "IsActive";
        private const string kAppear = "Appear";
        private const string kDisappear = "Disappear";

        [BoxGroup("Components")]
        [BoxGroup("Animation")]
        public float timesToPlayIdleAnimInARow = 8;
        [BoxGroup("Animation")]
        public SpriteAnimationData appearAnimation;
        [BoxGroup("Animation")]
        public SpriteAnimationData idleAnimation;
        [BoxGroup("Animation")]
        public SpriteAnimationData hiddenAnimation;
        [BoxGroup("Animation")]
        public SpriteAnimationData idleBreak01Animation;
        [BoxGroup("Animation")]
        public SpriteAnimationData idleBreak02Animation;
        [BoxGroup("Animation")]
        public SpriteAnimationData idleBreak03Animation;

        [BoxGroup("Animation")]
        public bool canDisappear = true;
        [BoxGroup("Animation")]
        public bool mustDisappear = true;

        private DG.Tweening.Tween appearTween;
        private DG.Tweening.Tween idleTween;

        private void Awake()
        {
            // Requires a parent transform; a root object would throw here.
            var wandererParent = transform.parent.gameObject;
            _npcLift = wandererParent.GetComponent<WandererDungeonLiftUnlock>();
            _npcBlueprints = wandererParent.GetComponent<WandererInDisguise>();
            _npcPotions = wandererParent.GetComponent<WitchPortal>();
        }

        private void Start()
        {
            _internalIDLEAnimCounter = 0;

            // Start resets both flags to true whatever the inspector says, and begins in the
            // hidden pose.
            canDisappear = true;
            mustDisappear = true;
            wandererRenderer.enabled = true;
            hiddenAnimation.PlayOnSpriteRenderer(wandererRenderer);
        }

        public void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.CompareTag("Player"))
            {
                mustDisappear = false;

                wandererRenderer.enabled = true;
                // With no tween yet, this is the first approach, so the appear animation plays
                // forward.
                if (appearTween == null)
                {
                    print("FIRST HELLO WILL!");
                    // The OnStart, OnComplete and OnRewind callbacks all call AppearCompleted.
                    // Only the end callbacks find the tween stopped and act on it.
                    appearTween = appearAnimation.PlayOnSpriteRenderer(wandererRenderer).OnComplete(AppearCompleted).OnStart(AppearCompleted).OnRewind(AppearCompleted);
                }
                else
                {
                    // If the player returns while the reversed disappear is still running,
                    // flipping the tween plays it forward again from its current frame.
                    if (appearTween.IsPlaying())
                    {
                        print("HELLO WILL BACKWARDS!");
                        appearTween.Flip();
                    }
                    else
                    {
                        print("HELLO WILL");
                        appearTween = appearAnimation.PlayOnSpriteRenderer(wandererRenderer).OnComplete(AppearCompleted).OnStart(AppearCompleted).OnRewind(AppearCompleted);
                    }
                }
            }
        }

        private void AppearCompleted()
        {
            print("Appear completed, must hide: " + mustDisappear);
            // OnStart fires while the tween is still playing, so this check ignores it. Only
            // finishing forward (OnComplete) or backward (OnRewind) gets past.
            if (appearTween != null && appearTween.IsPlaying())
            {
                print("Not yet");
                return;
            }
            if (mustDisappear)
            {
                // Killing the idle loop stops its OnComplete from starting idle again over the
                // hidden pose.
                if (idleTween != null) idleTween.Kill();
                hiddenAnimation.PlayOnSpriteRenderer(wandererRenderer);
            }
            else
            {
                PlayIdle();
            }
        }

        public void OnTriggerExit2D(Collider2D collision)
        {
            if (collision.gameObject.CompareTag("Player"))
            {
                mustDisappear = true;

                if (idleTween != null) idleTween.Kill();

                // If the player leaves mid-appear, the tween reverses in place.
                if (appearTween != null && appearTween.IsPlaying())
                {
                    print("Good bye!");
                    appearTween.Flip();
                }
                else
                {
                    print("Clean goodbye");
                    // When no tween is running, a fresh appear tween starts, jumps to 90% of its
                    // length and is flipped. It runs backwards to the hidden start, and OnRewind
                    // then plays the hidden animation.
                    appearTween = appearAnimation.PlayOnSpriteRenderer(wandererRenderer).OnComplete(AppearCompleted).OnStart(AppearCompleted).OnRewind(AppearCompleted);
                    appearTween.fullPosition = appearAnimation.GetAnimationDuration() * 0.9f;
                    appearTween.Flip();
                }
            }
        }

        private void PlayIdle()
        {
            // Weighted pick: values up to 0.7 play the plain idle, and each break animation gets a
            // 0.1 band. For example, 0.85 plays idleBreak02. Each finished tween calls PlayIdle
            // again, so the chain runs until idleTween is killed.
            var result = UnityEngine.Random.value;
            if (result <= 0.7f)
            {
                idleTween = idleAnimation.PlayOnSpriteRenderer(wandererRenderer).OnComplete(PlayIdle);
            }
            else
            {
                if (result > 0.7f && result <= 0.8f)
                {
                    idleTween = idleBreak01Animation.PlayOnSpriteRenderer(wandererRenderer).OnComplete(PlayIdle);
                }

                if (result > 0.8f && result <= 0.9f)
                {
                    idleTween = idleBreak02Animation.PlayOnSpriteRenderer(wandererRenderer).OnComplete(PlayIdle);
                }

                if (result > 0.9f && result <= 1f)
                {
                    idleTween = idleBreak03Animation.PlayOnSpriteRenderer(wandererRenderer).OnComplete(PlayIdle);
                }
            }
        }

        public void AnimationEnded()
        {
            // The int overload of Random.Range excludes the upper bound, so the bonus is 0, 1 or
            // 2. For example, with the counter at 7 and a bonus of 2, the total is 9, which
            // exceeds 8 and resets the counter; otherwise the counter goes up by one.
            float bonusAnimTimes = UnityEngine.Random.Range(0, 3);
            if (_internalIDLEAnimCounter + bonusAnimTimes > timesToPlayIdleAnimInARow)
            {
                PlaySpecialAnim();
            }
            else
            {
                PlayIDLEAnim();
            }                
        }

        //Animation Event
        public void OnAppear()
        {
            wandererRenderer.enabled = true;
            UnblockNPC();
        }

        //Animation Event
        public void OnDisappear()
        {
            wandererRenderer.enabled = false;
            BlockNPC();
        }

        private void PlaySpecialAnim()
        {
            _internalIDLEAnimCounter = 0;
        }

        private void PlayIDLEAnim()
        {
            _internalIDLEAnimCounter++;
        }

        public void ForbidDisappearance()
        {
            canDisappear = false;
        }

        public void AllowDisappearance()
        {
            canDisappear = true;
        }

        private void UnblockNPC()
        {
            // The NPC types are tried in this fixed order, and only the first one found is
            // unblocked.
            if (_npcBlueprints)
                _npcBlueprints.UnblockNPC();
            else if (_npcLift)
                _npcLift.UnblockNPC();
            else if (_npcPotions)
                _npcPotions.UnblockNPC();
        }

        private void BlockNPC()
        {
            // Uses the same order as UnblockNPC, so the same component is blocked.
            if (_npcBlueprints)
                _npcBlueprints.BlockNPC();
            else if (_npcLift)
                _npcLift.BlockNPC();
            else if (_npcPotions)
                _npcPotions.BlockNPC();
        }
    }
}
