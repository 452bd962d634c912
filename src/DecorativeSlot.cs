/*
 * A spot where a decorative item is placed, whose stat bonuses are applied to the shop. Selecting
 * the trigger shows the selector sprite with a punch and a repeating pulse; deselecting hides it
 * and stops the pulse. OnWillInteract opens the decorative panel, and the instant action is
 * blocked unless the shop is closed. SetDecorativeItem removes the old item's bonuses and object,
 * then adds the new item's bonuses and spawns its prefab. Sprites are layered slot orderer, then
 * decoration, then selector.
 */
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using UnityEngine;
using DG.Tweening;

public class DecorativeSlot : MonoBehaviour, IActionable
{
    #region Instance Fields
    public ActionTrigger trigger;
    /// <summary>
    /// Currently placed item, null when empty; SetDecorativeItem reads it to know which bonuses to
    /// subtract.
    /// </summary>
    public DecorativeItemMaster decorativeMaster;
    public DecorativeItemMaster.DecorationPlace place;
    public SpriteDepthOrderRender depthOrderer;
    public SpriteRenderer spriteRenderer;
    public SpriteDepthOrderRender spriteDepthOrder;

    GameObject _decorativeInstance;
    /// <summary>
    /// Selector size captured in Awake; both animations and the pulse restore it.
    /// </summary>
    Vector2 _initialSelectorSize;
    Tween _tweenSelected;
    Tween _tweenNoticeMe;
    #endregion

    #region Methods
    void Awake()
    {
        _initialSelectorSize = spriteRenderer.size;

        trigger.OnTriggerSelected += Trigger_OnTriggerSelected;
        trigger.OnTriggerDeselected += Trigger_OnTriggerDeselected;

        // Selector starts fully transparent; a zero-duration fade applies at once.
        spriteRenderer.DOFade(0, 0);
    }

    void Trigger_OnTriggerSelected()
    {
        spriteRenderer.DOFade(1, 0);
        spriteRenderer.size = _initialSelectorSize;
        PlaySelectedAnimation(Constants.GetFloat("inventorySlotSelectPunchValue"));
        PlayNoticeMeAnimation(Constants.GetFloat("inventorySlotSelectPunchValue"));
    }

    void Trigger_OnTriggerDeselected()
    {
        spriteRenderer.DOFade(0, 0);
        _tweenNoticeMe.Kill();
    }

    public void OnWillInteract()
    {
        GUIManager.Instance.GoToDecorativePanel(this);
    }

    public void SetDecorativeItem(DecorativeItemMaster dm)
    {
        // Old decoration object is destroyed even when the new item is null, which empties the
        // slot.
        if (_decorativeInstance)
        {
            Destroy(_decorativeInstance);
        }

        // Removing every stat of the old item before adding the new one keeps shop totals equal to
        // what is placed. Swapping a 0.1 generousCustomers item for a 0.2 one moves x+0.1 to
        // x+0.2, not x+0.3.
        if (decorativeMaster != null)
        {
            ShopStats stats = ShopManager.Instance.shopStats;
            stats["fasterWalkers"]        -= decorativeMaster.shopStats.fasterWalkers;
            stats["generousCustomers"]    -= decorativeMaster.shopStats.generousCustomers;
            stats["repelThieves"]         -= decorativeMaster.shopStats.repelThieves;
            stats["luxury"]               -= decorativeMaster.shopStats.luxury;
            stats["longerDays"]           -= decorativeMaster.shopStats.longerDays;
            stats["patientCustomers"]     -= decorativeMaster.shopStats.patientCustomers;
            stats["overcapacity"]         -= decorativeMaster.shopStats.overcapacity;
            stats["delay"]                -= decorativeMaster.shopStats.delay;
            stats["hagglersReducedItems"] -= decorativeMaster.shopStats.hagglersReducedItems;
            // With no decoration between them, the selector goes back directly over the slot's
            // orderer.
            spriteDepthOrder.SetOver(depthOrderer);
        }

        decorativeMaster = dm;

        if (decorativeMaster != null)
        {
            ShopStats stats = ShopManager.Instance.shopStats;
            stats["fasterWalkers"]        += dm.shopStats.fasterWalkers;
            stats["generousCustomers"]    += dm.shopStats.generousCustomers;
            stats["repelThieves"]         += dm.shopStats.repelThieves;
            stats["luxury"]               += dm.shopStats.luxury;
            stats["longerDays"]           += dm.shopStats.longerDays;
            stats["patientCustomers"]     += dm.shopStats.patientCustomers;
            stats["overcapacity"]         += dm.shopStats.overcapacity;
            stats["delay"]                += dm.shopStats.delay;
            stats["hagglersReducedItems"] += dm.shopStats.hagglersReducedItems;

            string prefab = decorativeMaster.decorativePrefabName;
            // Items without a prefab name still give their stats but show nothing.
            if (!string.IsNullOrEmpty(prefab))
            {
                GameObject instance = ItemDatabase.GetPrefab(prefab);
                if (instance)
                {
                    _decorativeInstance = gameObject.AddChild(instance, true);
                    SpriteDepthOrderRender sdr = _decorativeInstance.GetComponentInChildren<SpriteDepthOrderRender>();
                    // Decoration goes over the slot and the selector over the decoration, so the
                    // prefab must contain a SpriteDepthOrderRender.
                    sdr.SetOver(depthOrderer);
                    spriteDepthOrder.SetOver(sdr);
                }
            }
        }
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_PLACE");
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsInstantActionBlocked()
    {
        return !ShopManager.Instance.IsShopClosed;
    }

    public bool IsLongPressedActionBlocked()
    {
        return true;
    }

    public void PlaySelectedAnimation(float punchValue)
    {
        Vector2 initialSize = spriteRenderer.size;

        // val is the width-to-height ratio, since the 34s cancel. A 68×34 selector with punch 1.2
        // starts at 163.2×81.6 and shrinks back.
        var val = (initialSize.x / 34f) / (initialSize.y / 34f);
        // From() runs the tween from the enlarged size back to the current one; the completion
        // restores the exact size.
        _tweenSelected = spriteRenderer.DOSize(initialSize * punchValue * val, 0.1f)
            .From().OnComplete(delegate
            {
                spriteRenderer.size = initialSize;
            });
    }

    public void PlayNoticeMeAnimation(float punchValue)
    {
        // Any running pulse is killed first so only one chain exists.
        if (_tweenNoticeMe != null)
        {
            _tweenNoticeMe.Kill();
        }

        var val = (_initialSelectorSize.x / 34f) / (_initialSelectorSize.y / 34f);
        // After 2 seconds it grows and shrinks once, as two yoyo loops. It then restarts itself,
        // so it repeats until deselection kills it.
        _tweenNoticeMe = spriteRenderer.DOSize(_initialSelectorSize * punchValue * val, 0.1f)
            .SetLoops(2, LoopType.Yoyo)
            .OnComplete(delegate { spriteRenderer.size = _initialSelectorSize; PlayNoticeMeAnimation(Constants.GetFloat("inventorySlotSelectPunchValue")); })
            .SetDelay(2);
    }

    #endregion
}
