/*
 * Shows each shop price change as a bubble that hops from the item to a notebook, then as a card
 * that slides out of the notebook into a queue. UpdatePriceInNotebook appends an
 * UpdatePriceElement to a first-in-first-out list and launches a pooled bubble. Late in the
 * bubble's flight the notebook slides out, and once it is out SpawnItemNotebookAnimation takes the
 * oldest element, fills a pooled card with it and hands the card to the queue controller. Bubbles
 * and cards taken from the pool are tracked in two lists so ClearAll can return them, while
 * NotifyLifetimeReached returns a card when its life ends.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

public class ShopPricesUpdater : MonoBehaviour {
    private static ShopPricesUpdater _instance;

    [Header("References")]
    public Image notebookImage;
    public RectTransform queueTransform;
    public GameObject updatePriceBubblePrefab;
    public GameObject updatePrieceSlotPrefab;
    public PriceUpdaterQueueController queueController;

    [Header("Animation Parameters")]
    public float notebookShowHideAnimationTime;
    public float notebookDownAnimationTime;
    public float notebookFlashTime;
    public float autoHideNotebookTime;
    public float cardPriceUpdateLifeTime;
    public float cardPriceUpdateSpawnAnimationTime;

    private Canvas _canvas;
    private int _numElementsInPool = 6;
    /// <summary>
    /// Shared by every bubble sequence so ClearAll can kill all bubbles in flight with one call.
    /// </summary>
    private string _itemAnimationTweenId = "BubbleAnimationID";
    private const string POOL_BUBBLE_NAME = "PriceUpdatedBubbleGO";
    private const string POOL_CARD_NAME = "PriceUpdatedCardGO";

    private List<UpdatePriceElement> nextElementToShowList = new List<UpdatePriceElement>();

    private GameObject _canvasGUI;

    List<GameObject> spawnedBubbleObjectsList = new List<GameObject>();
    List<GameObject> spawnedCardObjectsList = new List<GameObject>();

    /// <summary>
    /// True from the slide-out until a hide starts; decides whether an arrival slides the notebook
    /// out or only waits.
    /// </summary>
    bool isNotebookAnimationPlaying;
    Tween hideDelayedTween;
    GameObject cardToSpawn;

    public static ShopPricesUpdater Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<ShopPricesUpdater>();
                // Init runs on the first lookup, hooking the town-loaded events and initialising
                // the queue controller.
                _instance.Init();
            }
            return _instance;
        }
    }
    void Awake()
    {
        if (_canvas == null)
        {
            _canvas = GetComponent<Canvas>();
        }

        isNotebookAnimationPlaying = false;
        HideNotebookAnimation(showAnimation:false);
        GameManager_OnTownLoadedFromMainMenu();
    }

    public void Init()
    {
        _canvas.enabled = true;
        GameManager.Instance.OnTownLoadedFromMainMenu += GameManager_OnTownLoadedFromMainMenu;
        GameManager.Instance.OnTownLoaded += GameManager_OnTownLoadedFromMainMenu;
        GameManager_OnTownLoadedFromMainMenu();

        queueController.Init(this);
    }

    void GameManager_OnTownLoadedFromMainMenu()
    {
        // The pools live on the ShopManager, so without one nothing is created until a later
        // town-loaded event.
        if (ShopManager.Instance != null) {
            ShopManager.Instance.poolManager.CreateOrFillGameObjectPool(POOL_BUBBLE_NAME, updatePriceBubblePrefab, _numElementsInPool, false);
            ShopManager.Instance.poolManager.CreateOrFillGameObjectPool(POOL_CARD_NAME, updatePrieceSlotPrefab, _numElementsInPool, false);
        }
    }

    public void Disable()
    {
        _canvas.enabled = false;
        ClearAll();
    }

    void ClearAll()
    {
        nextElementToShowList.Clear();
        // Killing the sequences also cancels their pool-return callbacks, so the tracked bubbles
        // are returned here instead.
        DOTween.Kill(_itemAnimationTweenId);

        for (int i = 0; i < spawnedBubbleObjectsList.Count; i++)
        {
            ShopManager.Instance.poolManager.ReturnObject(spawnedBubbleObjectsList[i]);
        }

        spawnedBubbleObjectsList.Clear();

        for (int i = 0; i < spawnedCardObjectsList.Count; i++)
        {
            ShopManager.Instance.poolManager.ReturnObject(spawnedCardObjectsList[i]);
        }

        spawnedCardObjectsList.Clear();
    }

    public void UpdatePriceInNotebook(Transform initialPosition, ItemMaster item, ItemPriceValoration newValuation, int price) {
        UpdatePriceElement newElement = new UpdatePriceElement (item, newValuation, price);

        // Queued before the bubble starts, because the card spawned on arrival reads the queue,
        // not the bubble.
        nextElementToShowList.Add (newElement);

        StartUpdatePriceAnimation (initialPosition, newValuation);
    }

    void StartUpdatePriceAnimation(Transform fromTransform, ItemPriceValoration valoration) {

        GameObject itemToAnimate = ShopManager.Instance.poolManager.GetObject (POOL_BUBBLE_NAME, true);
        itemToAnimate.transform.localScale = Vector3.one;
        itemToAnimate.GetComponent<UpdatePriceBubbleController> ().Init (valoration);

        spawnedBubbleObjectsList.Add(itemToAnimate);

        PlayBubbleAnimation (itemToAnimate, fromTransform);
    }

    void PlayBubbleAnimation(GameObject objectToAnimate, Transform fromTransform) {
        // Get position target of notebook
        Vector2 targetPos = notebookImage.rectTransform.position;
        Canvas canvas = GUIManager.Instance.GetComponent<Canvas>();
        RectTransform canvasRectTransform = canvas.GetRectTransform();

        // Maps the notebook's canvas position to camera world units: the fraction of the canvas
        // size is scaled by the camera extent, then shifted by the camera position minus half the
        // extent. With a 1920-wide canvas at scale 1, horizExent 20, camera x 0 and the notebook
        // at x 960: 20 * 960 / 1920 = 10, then 10 - 10 = 0, the camera centre.
        targetPos.x = (CameraManager.Instance.horizExent * targetPos.x) / (canvas.scaleFactor * canvasRectTransform.rect.size.x);
        targetPos.y = CameraManager.Instance.vertExtent * (targetPos.y / (canvas.scaleFactor * canvasRectTransform.rect.size.y));

        targetPos = targetPos + ((Vector2)CameraManager.Instance.transform.position - new Vector2(CameraManager.Instance.horizExent, CameraManager.Instance.vertExtent) * 0.5f);

        Tween bubbleAnimation = GetBubbleAnimation(objectToAnimate, fromTransform.position, targetPos);
        
        // The sequence is built paused and starts 0.1 s later, together with the sound.
        DOVirtual.DelayedCall(0.1f, () =>
        {
            bubbleAnimation.Play();
            MasterAudio.PlaySound("shop_notebook_update");
        });
    }

    public Tween GetBubbleAnimation(GameObject objectToAnimate, Vector2 from, Vector2 to, float duration = 0.4f) {

        _canvasGUI = _canvasGUI == null ? _canvasGUI = GameObject.Find("Canvas - GUI") : _canvasGUI;
        objectToAnimate.transform.SetParent(_canvasGUI.transform);
        RectTransform rectTransform = objectToAnimate.GetRectTransform();
        rectTransform.position = from;
        rectTransform.localScale = Vector3.one;

        objectToAnimate.SetActive (true);

        Sequence bubbleAnimation = DOTween.Sequence ().SetId (_itemAnimationTweenId).SetUpdate (false).Pause ();
        // X moves linearly for the whole flight while Y rises to 50 above the higher end point in
        // the first half and falls onto the target in the second, making an arc. With the default
        // 0.4 s the peak is at 0.2 s, the notebook is called at 0.28 s and the bubble returns to
        // the pool at 0.45 s.
        bubbleAnimation.Insert (0, rectTransform.DOMoveX (to.x, duration, false).SetEase (Ease.Linear));
        bubbleAnimation.Insert (0, rectTransform.DOMoveY (Mathf.Max (to.y, from.y) + 50, duration * 0.5f, false).SetEase (Ease.OutQuad));
        bubbleAnimation.Insert (duration * 0.5f, rectTransform.DOMoveY (to.y, duration * 0.5f, false).SetEase (Ease.InQuad));
        bubbleAnimation.InsertCallback (duration * 0.7f, () => {
            ShowNotebookAnimation ();
        });
        bubbleAnimation.InsertCallback (duration + 0.05f, () => {
            objectToAnimate.SetActive (false);

            spawnedBubbleObjectsList.Remove(objectToAnimate);
            ShopManager.Instance.poolManager.ReturnObject(objectToAnimate);
        });

        return bubbleAnimation;

    }

    void ShowNotebookAnimation()
    {
        // When the notebook is already out the card still waits notebookShowHideAnimationTime, so
        // each arrival spawns its card after the same delay.
        if(!isNotebookAnimationPlaying) {
            isNotebookAnimationPlaying = true;

            notebookImage.rectTransform.DOAnchorPosX(-25, notebookShowHideAnimationTime).SetAutoKill(false).SetUpdate(false).OnComplete(() => 
            {
                SpawnItemNotebookAnimation ();                
            });
        }
        else
        {
            DOVirtual.DelayedCall(notebookShowHideAnimationTime, () =>
            {
                SpawnItemNotebookAnimation ();
            }, false);
        }

        // Each arrival restarts the hide countdown, keeping the notebook out while updates keep
        // coming.
        TryHideNotebook();
    }

    void TryHideNotebook()
    {
        if (hideDelayedTween != null)
        {
            hideDelayedTween.Kill();
        }

        hideDelayedTween = DOVirtual.DelayedCall(autoHideNotebookTime, () =>
        {
            HideNotebookAnimation();
        }, false);
    }

    void HideNotebookAnimation(bool showAnimation = true)
    {
        // Cleared when the hide starts, so the next arrival slides the notebook out again.
        isNotebookAnimationPlaying = false;
        if(showAnimation)
            notebookImage.rectTransform.DOAnchorPosX(0, notebookShowHideAnimationTime).SetAutoKill(false).SetUpdate(false);
        else
            notebookImage.rectTransform.anchoredPosition = Vector2.zero;
    }

    void SpawnItemNotebookAnimation()
    {
        // The list can be empty here, for example when ClearAll ran before this delayed call.
        if (nextElementToShowList.Count == 0)
            return;

        notebookImage.rectTransform.DOAnchorPosY(-15f, notebookDownAnimationTime).SetAutoKill(false).SetUpdate(false).OnComplete(() =>
        {
            notebookImage.rectTransform.DOAnchorPosY(0f, notebookDownAnimationTime).SetAutoKill(false).SetUpdate(false);
        });

        FlashNotebookAnim();

        GameObject cardToSpawn = ShopManager.Instance.poolManager.GetObject(POOL_CARD_NAME, true);
        spawnedCardObjectsList.Add(cardToSpawn);
        // Consumes the oldest queued element; the check above keeps the queue from being empty
        // here.
        cardToSpawn.GetComponent<ShopPricesUpdateSlot>().InitSlot(GetNextSpawnCard(), queueController, cardPriceUpdateLifeTime);

        RectTransform rectTransformCard = cardToSpawn.GetRectTransform();
        // Placed on the notebook first; SetParent keeps the world position when the card moves
        // into queueTransform, so the DOAnchorPos below slides it from the notebook to its queue
        // slot.
        rectTransformCard.SetParent(notebookImage.transform.parent);
        rectTransformCard.localScale = Vector3.one;
        rectTransformCard.anchoredPosition = Vector3.zero;
        rectTransformCard.SetParent(queueTransform);
        // The newest card becomes the first child of the queue.
        rectTransformCard.SetAsFirstSibling();

        // MoveAllElements is called at 60% of the slide, before the new card lands and is added.
        DOVirtual.DelayedCall(cardPriceUpdateSpawnAnimationTime * 0.6f, () =>
        {
            queueController.MoveAllElements();
        });

        // When the slide completes the card is added to the queue controller, and a Cheap card's
        // shine plays one second later.
        rectTransformCard.DOAnchorPos(Vector2.zero, cardPriceUpdateSpawnAnimationTime).SetAutoKill(false).SetUpdate(false).OnComplete(delegate
        {
            DOVirtual.DelayedCall(1f, () =>
            {
                cardToSpawn.GetComponent<ShopPricesUpdateSlot>().PlayCheapPriceAnimation();
            });

            AddNewCardToQueue(cardToSpawn);
        });
    }

    void AddNewCardToQueue(GameObject newCard)
    {
        queueController.AddElementToQueue(newCard);
    }

    void FlashNotebookAnim()
    {
        notebookImage.material.SetFloat("_FlashAmount", 1f);

        DOVirtual.DelayedCall(notebookFlashTime, () =>
        {
            notebookImage.material.SetFloat("_FlashAmount", 0f);
        });
    }

    public void NotifyLifetimeReached(GameObject slotReached) {
        // Untracked first so ClearAll will not return the same card again.
        spawnedCardObjectsList.Remove(slotReached);
        ShopManager.Instance.poolManager.ReturnObject(slotReached);
    }

    UpdatePriceElement nextUpdatePriceElement;
    /// <summary>
    /// Takes from the front so cards appear in the order prices were reported; on an empty list it
    /// logs and returns null.
    /// </summary>
    UpdatePriceElement GetNextSpawnCard() {
        if (nextElementToShowList.Count > 0)
        {
            nextUpdatePriceElement = nextElementToShowList[0];
            nextElementToShowList.RemoveAt(0);

            return nextUpdatePriceElement;
        }

        Debug.LogError("No more update price elements to show");

        return null;
    }
}

[SerializeField]
public class UpdatePriceElement
{
    public ItemMaster item;
    public ItemPriceValoration valoration;
    public int price;

    public UpdatePriceElement() 
    {
        item = null;
        valoration = ItemPriceValoration.Ignore;
        price = 0;
    }

    public UpdatePriceElement(ItemMaster newItem, ItemPriceValoration newValoration, int newPrice) {
        item = newItem;
        valoration = newValoration;
        price = newPrice;
    }
}
