/*
 * Holds one showcase position's item, anchors and price display, set up from the inspector.
 * SetItem parents a stack under the slot, turns off its pickup and collision, fades and drops its
 * art into place, chains depth ordering, and shows its price. RetrieveItem gives the stack back
 * only while canPick is set, raises OnItemRetrieved and clears the price. The price labels are the
 * children of priceLabelsRectParent, and only the child indexed by _digits is active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using EvsaLin;
using DG.Tweening;

[Serializable]
public class ShowcaseSlot
{
    public ItemStack itemStack;
    public Transform itemPosition;
    public TargetPoint point;

    public Transform priceLabelsParent;
    public RectTransform priceLabelsRectParent;
    public Text textPrice;
    public bool isCool;
    public SpriteDepthOrderRender spriteDepthOrder;

    public bool canPick = true;

    /// <summary>
    /// Index of the active price-label child, from 0 to 4, which SetPrice and RetrieveItem turn off
    /// before any change.
    /// </summary>
    int _digits = 0;

    public event Action OnItemRetrieved;

    public void SetItem(ItemStack item)
    {
        itemStack = item;

        if (itemStack != null)
        {
            itemStack.pickOnWalk.CanPick = false;

            itemStack.Show();

            itemStack.DisableCollision();

            itemStack.transform.SetParent(itemPosition);

            itemStack.transform.Reset();

            // A random start delay staggers the animations when several slots are filled at once.
            var delay = UnityEngine.Random.Range(0.1f, 0.3f);
 
            var duration = 0.3f;

            var spriteRenderer = itemStack.itemArt.GetComponentInChildren<SpriteRenderer>();

            if (spriteRenderer)
            {
            	spriteRenderer.color = new Color(1.0f, 1.0f, 1.0f, 0f);
           	 	spriteRenderer.DOFade(1f, duration)
           	 	.SetDelay(delay)
            	.SetEase(Ease.OutExpo)
            	.SetUpdate(false);
            }

            // The art starts 16 units above the slot and bounces down to 0.
            itemStack.itemArt.transform.localPosition = Vector3.up * 16.0f;

            itemStack.itemArt.transform.DOLocalMoveY(0f, duration)
            .SetDelay(delay)
            .SetEase(Ease.OutBounce)
            .SetUpdate(false);

            var renderer = (itemStack.itemShadow).GetComponent<SpriteDepthOrderRender>();

             // Ordering chain: the shadow is drawn over the slot's renderer, and the stack over
             // its shadow.
             if (spriteDepthOrder)
            {
                renderer.SetOver(spriteDepthOrder);
                itemStack.depthOrderer.SetOver(renderer);
            }

            // Total value, for example unit price 50 × quantity 3 = 150, which gives _digits 2.
            SetPrice(itemStack.unitSellingPrice * itemStack.Quantity);
        }
        else
        {
            SetPrice(0);
        }
    }

    public ItemStack RetrieveItem()
    {
        ItemStack stack = null;

        // If picking is disabled, the method returns null and the slot stays unchanged.
        if (canPick == true)
        {
            stack = itemStack;
            itemStack = null;

            if (OnItemRetrieved != null)
            {
                OnItemRetrieved();
            }

            priceLabelsRectParent.GetChild(_digits).gameObject.SetActive(false);
            textPrice.text = string.Empty;

        }

        return stack;
    }

    public void SetPrice(int price)
    {

        // The old label is hidden first, so a price of 0 ends with no label showing.
        var go = priceLabelsRectParent.GetChild(_digits).gameObject;
        go.SetActive(false);
    
        if (price <= 0)
        {
            textPrice.text = string.Empty;
        }
        else
        {

            // The label is drawn above the item's own renderer.
            var depthOrderer = go.GetOrAddComponent<SpriteDepthOrderRender>();
            depthOrderer.SetOver(itemStack.depthOrderer);

            // _digits counts the digits minus one, so 1234 gives 3 and 999999 gives the maximum of
            // 4.
            if (price <= 999999)
            {
                _digits = 0;
                
                if(price >= 10)
                    _digits++;
                if (price >= 100)
                    _digits++;
                if (price >= 1000)
                    _digits++;
                if (price >= 10000)
                    _digits++;
                

                textPrice.text = price.ToString();
            }
            else
            {
                _digits = 3;
                // Integer division truncates to tenths of a million, so 2,560,000 becomes 25, then
                // 2.5, shown as "2.5M".
                float priceInM = (price * 10 / 1000000) * 0.1f;

                textPrice.text = string.Format("{0}M", priceInM.ToString("0.#"));
            }

            go = priceLabelsRectParent.GetChild(_digits).gameObject;
            go.SetActive(true);

        }
    }
}
