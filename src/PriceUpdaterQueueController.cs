/*
 * Animates a horizontal queue of price-update cards owned by a ShopPricesUpdater. Cards are added
 * without duplicates; MoveAllElements slides each card to the slot given by its
 * MoveOnePositionInQueue result, and ReachedLifeTime drops a card downward, then removes it and
 * notifies the parent. Init must run before any drop animation completes.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class PriceUpdaterQueueController : MonoBehaviour
{
    public float cardPriceUpdateKillAnimationTime;
    public float cardPriceUpdateTranslateQueueTime;
    public float separationBetweenCards;
    public Ease cardMovementAnimationCurve;
    
    ShopPricesUpdater parentController;
    
    List<GameObject> queueList = new List<GameObject>();

    
    
    public void Init(ShopPricesUpdater controller)
    {
        this.parentController = controller;
    }

    public void AddElementToQueue(GameObject newElement)
    {
        this.queueList.AddUnique(newElement);
    }

    public void MoveAllElements()
    {
        for (int i = 0; i < queueList.Count; i++)
        {
            ShopPricesUpdateSlot slotScript = queueList[i].GetComponent<ShopPricesUpdateSlot>();
            RectTransform rect = queueList[i].GetRectTransform();
            // The target X is -(44 + separation) times the returned position; with separation 6
            // and position 2 that is -100. The tween is not auto-killed.
            rect.DOAnchorPosX(-(44 + separationBetweenCards) * slotScript.MoveOnePositionInQueue(), cardPriceUpdateTranslateQueueTime).
                SetUpdate(false).SetAutoKill(false).SetEase(cardMovementAnimationCurve);
        }
    }

    public void ReachedLifeTime(GameObject slotReached)
    {
        slotReached.GetRectTransform().DOAnchorPosY(-110, cardPriceUpdateKillAnimationTime)
            .SetUpdate(false).OnComplete(() =>
            {
                queueList.Remove(slotReached);
                parentController.NotifyLifetimeReached(slotReached);
            });
    }
}
