/*
 * Plays the crafting animation for one potion slot. StartAnimation turns on the Animator and
 * Image, stores the completion callback and pulses ItemImage's scale. DoItemSwapForCraftingSlot
 * passes to the witch panel. AnimationEnded hides the Animator and Image again, kills the pulse
 * and invokes the callback.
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
    public class WandererPotionSlotCraftAnimationController : MonoBehaviour
    {
        [BoxGroup("References")]
        public WandererWitchPanel ParentPanel;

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
            // Both stay hidden until StartAnimation. Awake has already cached them by the time
            // Start runs.
            _animator.enabled = false;
            _image.enabled = false;
        }

        private Action _onComplete;

        public void StartAnimation(Action OnComplete)
        {
            _animator.enabled = true;
            _image.enabled = true;

            _onComplete = OnComplete;

            // Two yoyo loops grow the item to ScaleTarget and back again over ScaleDuration each
            // way.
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
            
            // The callback may be null. It stays stored after being invoked.
            _onComplete?.Invoke();
        }
    }
}
