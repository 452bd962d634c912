/*
 * Plays the crafting animation for one blueprint slot. StartAnimation turns on the Animator and
 * Image, stores the completion callback and pulses ItemImage's scale. DoItemSwapForCraftingSlot
 * passes straight to the parent panel. AnimationEnded hides the Animator and Image again, stops
 * the pulse and invokes the stored callback.
 */
using System;
using DG.Tweening;
using Moonlighter;
using Moonlighter.DLC.WandererDungeon;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Moonlighter.DLC.WandererDungeon
{
    public class WandererBlueprintSlotCraftAnimationController : MonoBehaviour
    {
        [BoxGroup("References")]
        public WandererShopperPanel ParentPanel;
        
        [BoxGroup("ItemToAnimate")]
        public Image ItemImage;

        [BoxGroup("ItemScaleAnimation")]
        public Vector3 ScaleTarget = new Vector3(1.3f, 1.3f, 1f);
        [BoxGroup("ItemScaleAnimation")]
        public float ScaleDuration = 0.2f;
        
        private Animator _animator;
        private Image _image;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _image = GetComponent<Image>();
        }
        
        private void Start()
        {
            // Both stay hidden until StartAnimation. This runs in Start, so Awake has already
            // cached the components.
            _animator.enabled = false;
            _image.enabled = false;
        }

        private Action _onComplete;

        public void StartAnimation(Action OnComplete)
        {
            _animator.enabled = true;
            _image.enabled = true;

            _onComplete = OnComplete;

            // A pulse left from an earlier call is killed first, so two scale tweens don't compete
            // for the same transform.
            ItemImage.transform.DOKill();

            // Two yoyo loops grow the item to ScaleTarget and then shrink it back, for example 0.2
            // s up and 0.2 s down.
            ItemImage.transform
                .DOScale(ScaleTarget, ScaleDuration)
                .SetLoops(2, LoopType.Yoyo)
                .Play();
        }

        public void DoItemSwapForCraftingSlot()
        {
            ParentPanel.DoItemSwapForCraftingSlot();
        }
        
        public void AnimationEnded()
        {
            _animator.enabled = false;
            _image.enabled = false;

            ItemImage.transform.DOKill();

            // The callback may be null. It is not cleared, so a second AnimationEnded would invoke
            // it again.
            _onComplete?.Invoke();
        }
    }
}
