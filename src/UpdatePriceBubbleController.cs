/*
 * Shows a price-judgement bubble by swapping one Image's sprite according to an
 * ItemPriceValoration value.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdatePriceBubbleController : MonoBehaviour
{
    public Image bubblePriceRenderer;
    public Sprite tooCheepSprite;
    public Sprite correctPriceSprite;
    public Sprite expensiveSprite;
    public Sprite tooExpensiveSprite;
    public Sprite overTooExpensiveSprite;

    /// <summary>
    /// Each rating has its own sprite except Cheap, which uses the correct-price sprite. Ignore and
    /// any value without a case set the sprite to null. Call again to change the bubble; no other
    /// state is kept.
    /// </summary>
    public void Init(ItemPriceValoration valoration)
    {
        switch (valoration)
        {
            
            case ItemPriceValoration.TooCheap:
                bubblePriceRenderer.sprite = tooCheepSprite;
                break;

            case ItemPriceValoration.Cheap:
                bubblePriceRenderer.sprite = correctPriceSprite;
                break;

            case ItemPriceValoration.Ignore:
                bubblePriceRenderer.sprite = null;
                break;

            case ItemPriceValoration.Expensive:
                bubblePriceRenderer.sprite = expensiveSprite;
                break;

            case ItemPriceValoration.TooExpensive:
                bubblePriceRenderer.sprite = tooExpensiveSprite;
                break;

            case ItemPriceValoration.OverTooExpensive:
                bubblePriceRenderer.sprite = overTooExpensiveSprite;
                break;

            default:
                bubblePriceRenderer.sprite = null;
                break;

        }
    }
}
