/*
 * Implements a shop display case. When the hero is in shop mode, Open triggers the case's opening
 * animation, blocks hero movement and, after a short delay, hands the case to the GUI showcase
 * panel. Items are placed through SetItemInPosition, which passes each stack to its ShowcaseSlot,
 * while cleared slots hide their old stack. As an IActionable, the case offers a localized "place"
 * instant action that the blocked flag can switch off, and its long-press action is always
 * blocked.
 */
using System.Collections.Generic;
using EvsaLin;
using UnityEngine;
using DG.Tweening;

public class Showcase : MonoBehaviour, IActionable
{
    public enum Type
    {
        Slot1x1 = 1, Slot2x1 = 2, Slot1x3 = 3, Slot2x2 = 4
    }

    public Type type = Type.Slot1x1;
    public bool isFancy;


    /// <summary>
    /// Slots are addressed by index in SetItemInPosition, so that index must be below the list's
    /// count.
    /// </summary>
    public List<ShowcaseSlot> itemPositions;

    public bool blocked;

    Animator _animator;

    /// <summary>
    /// When an Animator exists, this is how long the case waits before opening the panel, so the
    /// opening animation can play first.
    /// </summary>
    float delayForAnimation = 0.4f;
    float delay;

    SoundsShowcase _soundsShowcase;

    void Awake()
    {
        _animator = GetComponent<Animator>();
        _soundsShowcase = gameObject.GetOrAddComponent<SoundsShowcase>();

    }



    // Use this for initialization
    void Start()
    {
        foreach (var itemPosition in itemPositions)
        {
            // Each price label bobs 2 units up and back over 1 second, and the yoyo loops forever.
            itemPosition.priceLabelsRectParent.DOLocalMoveY(itemPosition.priceLabelsRectParent.localPosition.y + 2f, 1f).SetLoops(-1, LoopType.Yoyo);
        }
    }

    public void OnDestroy()
    {
        foreach (var itemPosition in itemPositions)
        {
            if (itemPosition.itemStack != null)
            {
                // Stacks parented to the slots are destroyed together with the case.
                Destroy(itemPosition.itemStack.gameObject);
            }
        }
    }

    public void Open()
    {
        // Outside shop mode, Open does nothing.
        if (HeroMerchant.Instance.currentMode == HeroMerchant.HeroMerchantMode.ShopMode)
        {
            delay = 0.0f;

            if (_animator != null)
            {
                _animator.SetTrigger("Open");

                delay = delayForAnimation;

                // Hero input is stopped only when there is an animation to wait for.
                HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
                HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            }

            // Without an Animator the delay stays 0, so the panel opens through a tween with no
            // wait.
            DOVirtual.DelayedCall(delay, () => {
                GUIManager.Instance.GoToShowcasePanel(this);

            });
        }
    }

    public void Close()
    {
        if (_animator != null)
        {
            _animator.SetTrigger("Close");
        }
    }

    public void SetItemInPosition(ItemStack stack, int index)
    {
        // When a slot is cleared, the stack it held is hidden before the reference is dropped.
        if ((stack == null) && (itemPositions[index].itemStack != null))
        {
            itemPositions[index].itemStack.Hide();
        }

        itemPositions[index].itemStack = stack;

        if (stack != null)
        {
            itemPositions[index].SetItem(stack);

            if (_soundsShowcase)
            {
                _soundsShowcase.PlayPlaceItem();
            }

            var renderer = stack.itemQuantityLabel.GetComponentInChildren<Renderer>();

            if (renderer)
            {
                // Puts the quantity label's renderer on the "UpperDefault" sorting layer.
                renderer.sortingLayerName = "UpperDefault";
            }

        }
        else
        {
            itemPositions[index].itemStack = null;
        }
    }

    public bool IsInstantActionBlocked()
    {
        return blocked;
    }

    public string GetInstantActionText()
    {
        return EvsaLin.Languages.I2.Localization.Get("GUI/ACTION_TRIGGER_PLACE");
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked()
    {
        return true;
    }
}
