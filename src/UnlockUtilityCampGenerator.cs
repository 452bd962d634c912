/*
 * Runs the tutorial room that unlocks the mirror or, on dungeon level 2, the emblem. Start
 * scatters the item and random paper sprites, locks the room, and blocks panels, the pendant and
 * the mirror. OnInteract plays localized lines one by one and is called back after each line,
 * until a key yields no text. FinishedDialog then animates the item to the hero and opens the
 * inventory to highlight the unlocked slot. ShowImageGUI shows a confirmation image whose
 * OnImageConfirmed event calls FinishedSequence, which restores movement, panels and the room.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvsaLin.Languages.I2;
using DG.Tweening;

public class UnlockUtilityCampGenerator : MonoBehaviour {
   
    public List<Sprite> papers;
    public Transform utilityItem;
    public SpriteRenderer utilityItemSprite;
    public I2Conversation conversation;
    public ActionTrigger trigger;
    private CitizenDialog _dialog;

    [Header("Papers")]
    public int numberOfPapers = 20;
    public float papersProbability = 0.5f;

    private DungeonRoom myRoom;

    /// <summary>
    /// The base area is 484 by 268 centred on the origin; Start shrinks it to 387.2 by 214.4, so x
    /// falls within ±193.6 and y within ±107.2.
    /// </summary>
    private Rect spawnArea = new Rect(-242, -134, 484, 268);
    /// <summary>
    /// One-based index appended to the text key, so the first line read is TUTORIAL/MIRROR_UNLOCK_1
    /// or TUTORIAL/EMBLEM_UNLOCK_1.
    /// </summary>
    private int _count;   

    private string _emblemText = "TUTORIAL/EMBLEM_UNLOCK_";
    private string _mirrorText = "TUTORIAL/MIRROR_UNLOCK_";

    public Sprite emblemSprite;
    public Sprite mirrorSprite;
    public Sprite emblemGUISprite;
    public Sprite mirrorGUISprite;

    public SpriteRenderer utilitySprite;

    private bool _isEmblem;
    void Start() {
        spawnArea.size *= 0.8f;
        spawnArea.center = Vector2.zero;

        _count = 1;

        _isEmblem = DungeonManager.Instance.level == 2;
        _dialog = Instantiate(Resources.Load<GameObject>("Citizen/CitizenDialog")).GetComponent<CitizenDialog>();

        myRoom = DungeonManager.Instance.currentDungeonRoom;

        utilityItem.transform.localPosition = new Vector2(UnityEngine.Random.Range(spawnArea.xMin, spawnArea.xMax), UnityEngine.Random.Range(spawnArea.yMin, spawnArea.yMax));
        utilityItemSprite.sprite = !_isEmblem ? mirrorSprite : emblemSprite;

        for (int i = 0; i < numberOfPapers; i++) {
            // Each of the numberOfPapers tries spawns a paper with probability papersProbability,
            // so 20 tries at 0.5 give 10 papers on average, each within 50 units of the item.
            if(UnityEngine.Random.Range(0f, 1f) < papersProbability) {
                GameObject newGO = new GameObject();
                newGO.transform.parent = transform;
                SpriteRenderer renderer = newGO.AddComponent<SpriteRenderer>();
                renderer.sortingLayerName = "Background";
                renderer.sortingOrder = 5;
                renderer.sprite = papers.GetRandom<Sprite>();
                newGO.transform.localPosition = utilityItem.transform.localPosition + (Vector3)UnityEngine.Random.insideUnitCircle * 50;
            }
        }
        myRoom.isLocked = true;
        GUIManager.Instance.canOpenPanels = false;
        HeroMerchant.Instance.canUsePendant = false;
        HeroMerchant.Instance.canUseMirror = false;
    }

    public void OnInteract() {
        var hero = HeroMerchant.Instance.heroMerchantController;
        hero.ForbidMovement();
        hero.DisableMoveInput();

        trigger.BlockInteraction();
        GUIManager.Instance.canOpenPause = false;
        GUIManager.Instance.canOpenPanels = false;

        // An empty or null translation marks the end of the lines, so the first missing key ends
        // the conversation.
        string toSay = Localization.Get((!_isEmblem? _mirrorText : _emblemText)+_count);
        if (string.IsNullOrEmpty(toSay)) {
            _dialog.HideDialog(null);
            FinishedDialog();
            return;
        }
        _dialog.transform.position = utilityItem.transform.position;
        _dialog.CheckOrientation();
        _dialog.transform.position = utilityItem.transform.position;
        // OnInteract is passed as the callback, so each finished line comes back here and
        // increments _count to read the next key.
        TutorialUtils.StartConversation(toSay, _dialog, OnInteract);

        _count++;
    }

    private void FinishedDialog() {
        utilityItemSprite.sprite = null;

        var hero = HeroMerchant.Instance.heroMerchantController;
        hero.ForbidMovement();
        hero.DisableMoveInput();

        utilitySprite.sprite = !_isEmblem ? mirrorSprite : emblemSprite;

        // A new material whose _FlashAmount is animated from 0 to 1 over 0.5 s below, before a 1.5
        // s fade.
        Material flashMaterial = new Material(Shader.Find("Sprites/Diffuse Flash"));
        flashMaterial.SetColor("_Color", new Color(1, 1, 1, 1));
        flashMaterial.SetFloat("_FlashAmount", 0);
        utilitySprite.material = flashMaterial;

        utilitySprite.transform.position = utilityItem.transform.position + Vector3.up * 16;
        // The steps chain through OnComplete: a 1 s move to 32 units above the hero, then the
        // flash, then the fade, then the inventory sequence.
        utilitySprite.transform.DOMove(HeroMerchant.Instance.transform.position + Vector3.up * 32, 1).OnComplete(() =>{

            DOVirtual.Float(0, 1, 0.5f, (float f) => {
                flashMaterial.SetFloat("_FlashAmount", f);
            }).SetEase(Ease.OutSine).OnComplete(()=>{

                utilitySprite.DOFade(0, 1.5f).OnComplete(()=> {
                    GUIManager.Instance.AllowPanelChange();
                    if (_isEmblem) {
                        HeroMerchant.Instance.canUseEmblem = true;
                    } else {
                        HeroMerchant.Instance.canUseMirror = true;
                    }

                    HeroInventoryPanel inventoryPanel = GameObject.FindObjectOfType<HeroInventoryPanel>();
                       
                    inventoryPanel.blockInput = true;
                    inventoryPanel.firstSelectedGameObject = null;
                    GUIManager.Instance.GoToHeroInventoryPanel();
                    GUIManager.Instance.PreventPanelChange();
                    GUIManager.Instance.currentInventory.DisableInput();

                    // Slot 0 holds the mirror and slot 2 the emblem; only the mirror slot's
                    // CanvasGroup alpha is raised to 1.
                    UtilityInventorySlot unlockedUtility = GameObject.FindObjectOfType<HeroInventoryPanel>().utilitySlots[!_isEmblem ? 0 : 2];
                    if (!_isEmblem)
                        unlockedUtility.GetComponent<CanvasGroup>().alpha = 1;

                    Color greenColor = Constants.GetColor("greenMoonlighter");
                    TutorialUtils.HighlightImage(unlockedUtility.imageUtility, Color.white, greenColor, 3).SetDelay(2.5f);
                    // After the highlight, input, pause and the normal first selection are
                    // restored, and the panel closes before the image pop-up appears.
                    DOVirtual.DelayedCall(3, () => {
                        TutorialUtils.StopHighlightingImage();
                        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(GameObject.FindObjectOfType<HeroInventoryPanel>().firstSelectedGameObject);
                        GUIManager.Instance.currentInventory.EnableInput();
                        GUIManager.Instance.AllowPanelChange();
                        GUIManager.Instance.DisableCurrentPanel();
                        GUIManager.Instance.canOpenPause = true;

                        inventoryPanel.blockInput = false;
                        inventoryPanel.firstSelectedGameObject = inventoryPanel.slots[0].gameObject;

                        ShowImageGUI();
                    }).SetDelay(2.5f);
                });

            });
        });     
    }
    
    private void ShowImageGUI() {
        Sprite sprite = !_isEmblem ? mirrorGUISprite : emblemGUISprite;

        HUDManager.Instance.HideAll();
        // This subscription pairs with the unsubscribes in FinishedSequence and OnDestroy, so the
        // handler is removed after the first confirmation or when this object goes away.
        ImageConfirmationPanel.OnImageConfirmed += FinishedSequence;
        GUIManager.Instance.ShowImageConfirmationPopUp(sprite, 4f, string.Empty, 0.785f);
        var hero = HeroMerchant.Instance.heroMerchantController;
        hero.DisableMoveInput();
        hero.ForbidMovement();
    }

    private void FinishedSequence() {
        HUDManager.Instance.ShowAll(false);
        ImageConfirmationPanel.OnImageConfirmed -= FinishedSequence;

        var hero = HeroMerchant.Instance.heroMerchantController;
        hero.EnableMoveInput();
        hero.AllowMovement();
        myRoom.isLocked = false;

        // Both the pendant and the mirror are re-enabled, whichever item was unlocked.
        HeroMerchant.Instance.canUsePendant = true;
        HeroMerchant.Instance.canUseMirror = true;

        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.canOpenPause = true;
    }

    void OnDestroy() {
        ImageConfirmationPanel.OnImageConfirmed -= FinishedSequence;
        if (_dialog.gameObject)
            Destroy(_dialog.gameObject);
    }
}
