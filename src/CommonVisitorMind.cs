/*
 * Base mind for shop visitors, holding the helpers their subclasses share: rating a showcase
 * item's selling price against the price manager's bounds, showing a bubble sprite for a while,
 * and claiming one target point at a time. _lastTargetPoint records the point this visitor holds,
 * so MoveToTargetPoint and FreeLastTargetPoint keep at most one point marked in use per visitor.
 * The static point lists and sales box slot are shared by every visitor mind.
 */
using System.Collections.Generic;
using UnityEngine;

public class CommonVisitorMind : Mind
{
    /// <summary>
    /// Passed to the price manager for the three upper bounds; the lower bound is computed without
    /// it.
    /// </summary>
    public bool hasHighBudget;

    protected ShowcaseSlot TargetShowcase {get; private set;}
    protected TargetPoint TargetInterestingPoint {get; private set;}

    protected VisitorAnimations _visitorAnimations;
    protected TargetPoint _lastTargetPoint;

    public static ChestVisitorSlot _salesBoxPoint;
    public static List<ShowcaseSlot> _showcasePoints;
    public static List<TargetPoint> _interestingPoints;

    /// <summary>
    /// The bubble helpers rely on a VisitorAnimations component on the same object.
    /// </summary>
    private void Awake()
    {
        _visitorAnimations = GetComponent<VisitorAnimations>();
    }

    /// <summary>
    /// A slot counts only when it exists, its point isn't already in use, and it holds an item
    /// stack.
    /// </summary>
    protected virtual bool IsShowcaseInteresting(ShowcaseSlot slot)
    {
        return slot != null && !slot.point.InUse && slot.itemStack;
    }

    /// <summary>
    /// Returns Ignore for no stack, a stack priced at zero, or an item whose popularity-adjusted
    /// price is zero. Otherwise the checks run from the lowest bound up, and the first bound the
    /// price does not pass decides. Example with bounds 80, 100, 130 and 160: a price of 79 is
    /// TooCheap, 100 is Cheap, 120 is Expensive, 150 is TooExpensive and 161 is OverTooExpensive.
    /// </summary>
    protected virtual ItemPriceValoration GetPriceValoration(ShowcaseSlot showcase)
    {
        var itemStack = showcase.itemStack;
        var valoration = ItemPriceValoration.Ignore;

        if (!itemStack || itemStack.unitSellingPrice == 0) return ItemPriceValoration.Ignore;
        if (ItemPriceManager.Instance.GetCorrectPriceWithPopularity(itemStack.master) == 0) return ItemPriceValoration.Ignore;

        int minCorrectPriceToBuy = ItemPriceManager.Instance.GetMinCorrectPrice(itemStack.master, showcase.isCool);
        int maxCorrectPriceToBuy = ItemPriceManager.Instance.GetMaxCorrectPrice(itemStack.master, hasHighBudget, showcase.isCool);
        int maxOverpricedPriceToBuy = ItemPriceManager.Instance.GetMaxOverpricedPrice(itemStack.master, hasHighBudget, showcase.isCool);
        int tooExpensiveLimitPrice = ItemPriceManager.Instance.GetTooExpensiveLimitPrice(itemStack.master, hasHighBudget, showcase.isCool);
        if (itemStack.unitSellingPrice < minCorrectPriceToBuy)
        {
            valoration = ItemPriceValoration.TooCheap;
        }
        else if (itemStack.unitSellingPrice <= maxCorrectPriceToBuy)
        {
            valoration = ItemPriceValoration.Cheap;
        }
        else if (itemStack.unitSellingPrice <= maxOverpricedPriceToBuy)
        {
            valoration = ItemPriceValoration.Expensive;
        }
        else if (itemStack.unitSellingPrice <= tooExpensiveLimitPrice)
        {
            valoration = ItemPriceValoration.TooExpensive;
        }
        else
        {
            valoration = ItemPriceValoration.OverTooExpensive;
        }

        return valoration;
    }

    /// <summary>
    /// HideBubble is scheduled by name through Invoke, so the delay runs in scaled game time and
    /// renaming that method breaks the call.
    /// </summary>
    protected void ShowBubbleWithSpriteForTime(Sprite sprite, float time)
    {
        _visitorAnimations.PlayBubbleAnimationWithSprite(sprite);
        Invoke("HideBubble", time);
    }

    void HideBubble()
    {
        _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
    }

    protected void FreeLastTargetPoint()
    {
        if (_lastTargetPoint != null) _lastTargetPoint.InUse = false;
        _lastTargetPoint = null;
    }

    /// <summary>
    /// The old point is freed before the new one is claimed, so passing the point already held
    /// leaves it in use rather than freed.
    /// </summary>
    protected void MoveToTargetPoint(TargetPoint point)
    {
        FreeLastTargetPoint();
        point.InUse = true;
        m_OwnerBody.MoveTo(point.transform.position);
        _lastTargetPoint = point;
        _visitorAnimations.StopOverridingFacing();
    }
}
