/*
 * Runs a sale at the counter. PlaceItem animates a stack into the Item_Cash_Point sibling.
 * TryToSellItem pays for the stack found there, credits gold, records statistics and reacts to the
 * buyer's price valuation. It then destroys the stack and tells the visitor the purchase is
 * complete. visitorBuying holds the current buyer and gates the instant sell action. Start builds
 * a one-item pool for the popup shown when an overpriced item sells.
 */
using System;
using System.Collections;
using DG.Tweening;
using I2.Loc;
using Moonlighter.DLC.Shop.Agents;
using UnityEngine;
using UnityEngine.UI;
using EvsaLin.Platforms;
using EvsaLin.Languages.I2;
using DarkTonic.MasterAudio;

public class CashPoint : TargetPoint, IActionable
{
    #region Instance Fields
    public Agent visitorBuying;
    public ParticleSystem itemPlaceExplosion;
    RectTransform _popularityDecrementPool;
    public ItemStack lastStack;

    [Space]
    [TermsPopup("")]
    string I2Key_MediumPopularity;
    [TermsPopup("")]
    string I2Key_LowPopularity;


    /// <summary>
    /// Extra payout fraction, set only when the buyer is an IndecisiveVisitor and reset to zero for
    /// every other buyer.
    /// </summary>
    float indecisiveTip;
    #endregion

    #region Static Fields
    /// <summary>
    /// Raised after each sale with the item master, its unit price and the buyer's valuation.
    /// </summary>
    public static event Action<ItemMaster, int, ItemPriceValoration> OnItemSold;
    #endregion

    #region Methods
    /// <summary>
    /// The pool is created and anchored top-left before yielding, so it exists while the prefab is
    /// still loading; after the load, a child instance is added to it.
    /// </summary>
    System.Collections.IEnumerator Start()
    {
        ResourceRequest req = Resources.LoadAsync<GameObject>("Dialogs/PopularityDecrement");
            _popularityDecrementPool= gameObject.AddChild("[PopularityDecrement Pool]", true, typeof(RectTransform))
                .GetComponent<RectTransform>();
            _popularityDecrementPool.anchorMin = _popularityDecrementPool.anchorMax = _popularityDecrementPool.pivot = Vector2.up;
            _popularityDecrementPool.localScale = Vector3.one;

        yield return req;

        GameObject popularityDecrementPrefab = req.asset as GameObject;
        // Makes a single instance, which PlayItemSoldExpensiveFeedback reuses as child 0.
        for (int i = 0; i < 1; i++)
        {
            _popularityDecrementPool.AddChild(popularityDecrementPrefab, true)
                .name = $"PopularityDecrement - ({i + 1})";
        }
    }

    public void PlaceItem(ItemStack stack)
    {
        lastStack = stack;
        // The move waits half a second, and the true argument makes the wait ignore time scale.
        DOVirtual.DelayedCall(0.5f, delegate
        {
            stack.transform.SetParent(transform.parent.Find("Item_Cash_Point"));
            float time = 0.3f;

            var itemArtSR = stack.itemArt.GetComponentInChildren<SpriteRenderer>();
            if (itemArtSR)
            {
                // Art starts transparent and 16 units up, then fades in and drops to place over
                // 0.3 seconds; the explosion plays when the drop ends.
                itemArtSR.color = new Color(1, 1, 1, 0);
                itemArtSR.DOFade(1, time).SetEase(Ease.InExpo);
            }

            stack.transform.Reset();
            stack.itemArt.transform.localPosition = Vector3.up * 16;
            stack.itemArt.transform.DOLocalMoveY(0, time)
                    .SetEase(Ease.InExpo)
                    .OnComplete(delegate
                    {
                        if (itemPlaceExplosion)
                        {
                            itemPlaceExplosion.Play();
                        }
                    });

            // Draws the stack over the SpriteDepthOrderRender found under the shop cash's parent.
            stack.depthOrderer.SetOver(ShopManager.Instance.references.shopCash.transform.parent.GetComponentInChildren<SpriteDepthOrderRender>());
        }, true);
    }

    public void TryToSellItem()
    {
        Transform item = transform.parent.Find("Item_Cash_Point");
        // Nothing happens until a stack has been placed under Item_Cash_Point.
        if (item.childCount != 0)
        {
            ItemStack itemST = item.GetComponentInChildren<ItemStack>();
            if (itemST)
            {
                if (visitorBuying is IndecisiveVisitor)
                {
                    indecisiveTip = Constants.GetFloat("indecisiveTipPercentage"); ;
                }
                else
                {
                    indecisiveTip = 0;
                }
                //Gold storage
                float earnedGold = itemST.unitSellingPrice * itemST.Quantity;
                int currentLevel = GameManager.Instance.currentGameSlot.townboardSaveInfo.GetCashMachineLevel();
                float factor = ShopManager.Instance.shopStats["generousCustomers"];

                // Multiplier is generousCustomers plus the cash machine's bonus for its level plus
                // any tip. For example, 3 items at 100 with factor 1, level bonus 0.1 and no tip
                // give (int)(300 × 1.1) = 330 gold. The cast truncates, and the array needs an
                // entry for the current level.
                int finalGold = (int)(earnedGold * (factor + Constants.GetFloatArray("cashMachinePercentPerLevel")[currentLevel] + indecisiveTip));
                HeroMerchant.Instance.addGold(finalGold);
                HeroStatistics.Instance.RegisterItemSell(itemST.master, itemST.Quantity, finalGold);
                HeroStatistics.Instance.RegisterCustomerBuy();

                //Sound
                MasterAudio.PlaySound("shop_item_sold");

                // The valuation below comes from the buyer's mind, so visitorBuying must be set
                // and its mind must be a VisitorMind.
                VisitorMind mind = visitorBuying.Mind() as VisitorMind;

                ItemPriceManager.Instance.RegisterItemSell(itemST);

                switch (mind.LastItemValoration)
                {
                    case ItemPriceValoration.TooCheap:
                        Platform.Achievements.AddToStatValue("ITEMS_CHEAP_SELL_NUM", 1);
                        break;
                    case ItemPriceValoration.Cheap:
                        Platform.Achievements.AddToStatValue("ITEMS_PERFECT_SELL_NUM", 1);
                        break;
                    // Overpriced sales notify the shop manager and show the popularity popup above
                    // the counter.
                    case ItemPriceValoration.Expensive:
                        ShopManager.Instance.OnExpensiveItemSold(itemST.master);
                        PlayItemSoldExpensiveFeedback(itemST.master);
                        Platform.Achievements.AddToStatValue("ITEMS_OVERPRICED_SELL_NUM", 1);
                        break;
                    default:
                        break;
                }

                if (OnItemSold != null)
                {
                    OnItemSold(itemST.master, itemST.unitSellingPrice, mind.LastItemValoration);
                }

                // Stack is removed before the visitor gets the completion message; the queue
                // updates 0.3 seconds later.
                Destroy(itemST.gameObject);
                visitorBuying.SendAgentMessage<BuyTransactionCompleteMessage>();
                ShopManager.Instance.PlayCashRegisterAnimation();
                DOVirtual.DelayedCall(0.3f, () => ShopManager.Instance.UpdateQueue(), false);
            }
        }
    }

    private void PlayItemSoldExpensiveFeedback(ItemMaster master)
    {
        // Reuses the first pool child, moves it last among its siblings and sets its icon to the
        // sold item's sprite.
        RectTransform decrement = _popularityDecrementPool.GetChild(0) as RectTransform;
        decrement.SetAsLastSibling();
        decrement.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(master);

        string msg = ItemPriceManager.Instance.GetPopularity(master, false) != ItemPriceInfo.Popularity.Low ? I2Key_MediumPopularity : I2Key_LowPopularity;
        Text text = decrement.GetComponentInChildren<Text>();
        LayoutRebuilder.ForceRebuildLayoutImmediate(text.rectTransform);

        // Width is the text's x offset plus its preferred width plus 10; the forced rebuild just
        // above keeps the preferred width current.
        decrement.sizeDelta = new Vector2(text.rectTransform.anchoredPosition.x + text.preferredWidth + 10, decrement.sizeDelta.y);
        CanvasGroup cg = decrement.GetComponent<CanvasGroup>();
        RectTransform rt = decrement.GetComponent<RectTransform>();

        // Popup starts 32 units above the counter and rises 24 more over half a second. It fades
        // out over half a second after a one-second delay.
        cg.alpha = 1;
        {
            Vector3 pos = transform.position;
            rt.transform.position = new Vector3(pos.x, pos.y + 32);
            rt.transform.DOMoveY(24, 0.5f).SetRelative();
            cg.DOFade(0, 0.5f).SetDelay(1);
        }
    }

    /// <summary>
    /// Selling is offered only while a buyer is assigned.
    /// </summary>
    public bool IsInstantActionBlocked()
    {
        return visitorBuying == null;
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_SELL");
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked()
    {
        return true;
    }

    #endregion
}
