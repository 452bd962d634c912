/*
 * Drives one pooled price-update card. InitSlot copies an UpdatePriceElement into the card, picks
 * the background and bubble sprites from its valoration, flashes the card through one shared
 * material and starts a lifetime timer that reports to the queue controller. Cards are reused, so
 * InitSlot resets what a previous use left behind. MoveOnePositionInQueue and
 * PlayCheapPriceAnimation are called from outside once the card is placed.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ShopPricesUpdateSlot : MonoBehaviour {
    public Image itemImage;

    public Image backgroundImage;
    public Sprite whiteBackgroundSprite;
    public Sprite greenBackgroundSprite;

    public Text priceText;

    public ParticleSystem glowParticles;

    public Image bubbleImage;
    public Sprite bubbleTooCheapSprite;
    public Sprite bubbleCheapSprite;
    public Sprite bubbleExpensiveSprite;
    public Sprite bubbleTooExpensiveSprite;
    public Sprite bubbleOverTooExpensiveSprite;
    public float flashTime;

    public Image animationImage;
    public Sprite[] cheapPriceAnimation;
    public float cheapPriceAnimationTimeBetweenFrames;

    public Sprite emptySprite;

    private RectTransform cardRectTransform;
    private PriceUpdaterQueueController queueController;

    ItemMaster slotItem;
    ItemPriceValoration valoration;
    int price;

    float maxLifeTime;
    int currentPositionInQueue;
    WaitForSeconds waitBetweenFrames;
    Graphic[] graphicList;
    Material flashMaterial;
    Tween lifeTimeTween;

    void Awake()
    {
        InitFlash();
        // Built once, so changing cheapPriceAnimationTimeBetweenFrames after Awake has no effect
        // on the shine's frame rate.
        waitBetweenFrames = new WaitForSeconds(cheapPriceAnimationTimeBetweenFrames);
        cardRectTransform = gameObject.GetRectTransform();
    }

    private void OnDisable()
    {
        StopCoroutine ("CO_PlayCheapPriceAnimation");
    }

    public void InitSlot(UpdatePriceElement element, PriceUpdaterQueueController parent, float lifeTime)
    {
        currentPositionInQueue = 0;
        this.slotItem = element.item;
        this.queueController = parent;
        this.valoration = element.valoration;
        this.price = element.price;
        this.maxLifeTime = lifeTime;

        // Clears a shine frame left on a reused card whose animation was interrupted.
        animationImage.sprite = emptySprite;

        SetSlotByValoration();
        // Gives every child graphic the shared material again, because the last flash's
        // DestroyFlash removed it; Flash depends on this.
        InitFlash();
        Flash();
        SetLifeTime();
    }

    void SetSlotByValoration() {
        // Only Cheap gets the green background; TooCheap and every other valoration get white.
        backgroundImage.sprite = (valoration == ItemPriceValoration.Cheap) ? greenBackgroundSprite : whiteBackgroundSprite;
        priceText.text = price.ToString();

        bubbleImage.sprite = GetBubbleSprite();

        if(slotItem != null)
            itemImage.sprite = ItemDatabase.GetSprite(slotItem);
    }

    public void PlayCheapPriceAnimation() {
        // Restarts a running shine from its first frame; for non-Cheap cards the call only stops
        // it.
        StopCoroutine ("CO_PlayCheapPriceAnimation");
        if (valoration == ItemPriceValoration.Cheap) {
            StartCoroutine ("CO_PlayCheapPriceAnimation");
        }
    }

    IEnumerator CO_PlayCheapPriceAnimation() {
        MasterAudio.PlaySound("shop_notebook_update_shine");
        for (int i = 0; i < cheapPriceAnimation.Length; ++i) {
            animationImage.sprite = cheapPriceAnimation [i];
            yield return waitBetweenFrames;
        }

        // Blanking the image afterwards returns the card to its plain look.
        animationImage.sprite = emptySprite;
    }

    Sprite GetBubbleSprite() {
        switch (valoration) {
            case ItemPriceValoration.TooCheap: {
                return bubbleTooCheapSprite;
            }
            case ItemPriceValoration.Cheap: {
                return bubbleCheapSprite;
            }
            // Ignore shares the over-too-expensive bubble; a valoration not listed here yields
            // null.
            case ItemPriceValoration.Ignore: {
                return bubbleOverTooExpensiveSprite;
            }
            case ItemPriceValoration.Expensive: {
                return bubbleExpensiveSprite;
            }
            case ItemPriceValoration.TooExpensive: {
                return bubbleTooExpensiveSprite;
            }
            case ItemPriceValoration.OverTooExpensive: {
                return bubbleOverTooExpensiveSprite;
            }
        }

        return null;
    }

    void Flash() {
        // After InitFlash every child graphic shares this material, so setting one property
        // flashes the whole card.
        bubbleImage.material.SetFloat("_FlashAmount", 1f);

        DOVirtual.DelayedCall (flashTime, () => {
            bubbleImage.material.SetFloat("_FlashAmount", 0f);
            // The graphics then drop the shared material until the next InitSlot.
            DestroyFlash();
        });
    }

    private void InitFlash()
    {
        graphicList = GetComponentsInChildren<Graphic>(true);
        // Captured on the first call, from Awake, so later calls reuse it rather than reading the
        // bubble after DestroyFlash has cleared it.
        if (flashMaterial == null)
            flashMaterial = bubbleImage.material;
        for (int i = 0; i < graphicList.Length; i++)
        {
            graphicList[i].material = flashMaterial;
        }
    }

    private void DestroyFlash()
    {
        for (int i = 0; i < graphicList.Length; i++)
        {
            graphicList[i].material = null;
        }
    }

    public int MoveOnePositionInQueue() {
        // Pre-increment: the first call after InitSlot returns 1.
        return ++currentPositionInQueue;
    }

    void SetLifeTime()
    {
        // The timer is not killed when the card is disabled, so it still reports to the
        // queue controller after maxLifeTime; reusing the card replaces the previous timer.
        if (lifeTimeTween != null)
            lifeTimeTween.Kill();
        // The false keeps the timer on scaled time; autokill off keeps the tween valid for Kill
        // after it has fired.
        lifeTimeTween = DOVirtual.DelayedCall(maxLifeTime, LifeTimeExtended, false).SetAutoKill(false);
    }

    void LifeTimeExtended()
    {
        queueController.ReachedLifeTime(gameObject);
    }
}
