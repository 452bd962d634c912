/*
 * Shows the end-of-run results screen for a dungeon run, then applies the run's outcome to the
 * hero's inventory before leaving the scene. Enable reads whether the hero died and clears mimic
 * chest effects. ResetAnimations then refreshes the slot widgets, and PlayAnimations builds the
 * visuals: how the run ended, a timed sequence of bag effects, chest and enemy images spread over
 * set durations, and a slime coin count. The bag sequence is held in _total; pressing A or B
 * completes it and the tweens tagged with _resutTweenId. EndResult then strips or destroys items
 * and either replays the dungeon through the static OnReplayTriggered event or loads the town.
 * State read when the panel is enabled (_willDied, _fromEmblem, _bossJustDefeated) drives both the
 * visuals and the final cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DarkTonic.MasterAudio;
using EvsaLin.Languages.I2;

public class DungeonResultsPanel : InventoryPanel
{
    /// <summary>
    /// willDeathAnimation plays once on imageResult, after a 0.2 second delay, when the hero died;
    /// dungeonPortalAnimation loops in the same image otherwise.
    /// </summary>
    [Header("-Dungeon Results Panel")]
    public SpriteAnimationData willDeathAnimation;
    public SpriteAnimationData dungeonPortalAnimation;
    /// <summary>
    /// Shown in imageHow when the hero left alive: spritePendant when Enable got fromEmblem false,
    /// spriteEmblem when it got true.
    /// </summary>
    public Sprite spritePendant;
    public Sprite spriteEmblem;

    /// <summary>
    /// chestAnimations is looked up by the keys WoodenChest, IronChest, GoldChest, PurpleChest and
    /// BossChest in SetChestResult; a missing key skips that chest type without adding any time.
    /// </summary>
    [Header("-Chests Animations")]
    public SpriteAnimationDataCollection chestAnimations;
    /// <summary>
    /// Total seconds over which chest animations start, divided evenly by the run's chest count.
    /// </summary>
    public float chestOpenDuration;

    /// <summary>
    /// Total seconds over which enemy images fade in, divided by enemiesKilledThisRun in
    /// SetEnemiesResult.
    /// </summary>
    public float enemiesDuration;
    [Header("-Enemy Animations")]

    [Header("  Common")]
    public CommonDungeonData commonDungeonData;

    [Header("  Golem")]
    public GolemDungeonData golemDungeonData;

    [Header("  Forest")]
    public ForestDungeonData forestDungeonData;

    [Header("  Desert")]
    public DesertDungeonData desertDungeonData;

    [Header("  Tesla")]
    public TeslaDungeonData teslaDungeonData;

    [Header("  Wanderer")]
    public TeslaDungeonData wandererDungeonData;

    [Header("-References")]
    public Text textReason;
    public Image imageResult;
    public Image imageHow;
    public Image imageReason;
    public Image imageChest;
    public Image imageEnemies;
    public Text textChestsCount;
    public Text textEnemiesCount;
    /// <summary>
    /// Initialised in Enable and again in SetWillResult, cleared in ResetAnimations, then set to
    /// the boss or dungeon-level progress.
    /// </summary>
    public DungeonTrailGizmo dungeonTrailGizmo;
    /// <summary>
    /// Assigned by FixAspectRatio to every killer, chest and enemy image it sizes.
    /// </summary>
    public Material pixelator;

    public RectTransform rectTransformChestsBackground;
    public RectTransform rectTransformEnemiesBackground;

    public GameObject replayButton;
    public GameObject replayText;

    public GameObject returnButton;
    public GameObject returnText;

    /// <summary>
    /// Mirrors the hero inventory slot by slot: entry i shows inventory slot i, kept in step by the
    /// inventory callbacks and by SetInventorySlotIndex in ResetAnimations.
    /// </summary>
    public List<ResultSlotGUI> resultSlots;
    /// <summary>
    /// Entries 0 and 1 show Weapon1 and Weapon2, entries 2 and 3 show Amulet1 and Amulet2; any
    /// further entries only get their lost fill reset.
    /// </summary>
    public List<ResultSlotGUI> equipmentSlots;

    /// <summary>
    /// Holds the running slime coin total; ChangeSlimeCoinsQuantity parses it back with
    /// float.Parse, so it must always contain a plain number.
    /// </summary>
    [SerializeField] private Text slimeDropText;
    [SerializeField] private Text slimeDropChangeText;

    /// <summary>
    /// Set only by the A button; together with _willDied it selects the replay path in EndResult,
    /// and it is cleared after each EndResult and in ResetAnimations.
    /// </summary>
    private bool _ReplayPressed = false;
    private bool _fromEmblem = false;
    /// <summary>
    /// Read from the hero's isDead stat; decides the death visuals, which bag slots are lost, and
    /// which slots OnAnimationsEnded refreshes.
    /// </summary>
    private bool _willDied = false;
    /// <summary>
    /// True whenever GameManager's bossDefeatedCulture is anything other than Developer; while it
    /// is true, the replay button stays hidden.
    /// </summary>
    private bool _bossJustDefeated = false;

    private bool _animationsEnded = false;

    /// <summary>
    /// Tag shared by the bag sequence, the chest tweens and the enemy fade-ins, so one
    /// DOTween.Complete call finishes all of them when the player skips.
    /// </summary>
    private string _resutTweenId = "RESUTL_TWEEN_ID";

    /// <summary>
    /// Master sequence built in PlayAnimations. Auto-kill is off, so the button handlers can still
    /// ask IsPlaying and complete it; EndResult kills it.
    /// </summary>
    private Sequence _total;

    /// <summary>
    /// Equipment taken out of the bag is moved under this parent instead of being destroyed. It is
    /// looked up by name in Awake, so a GameObject called RecuperableItems must exist by then or
    /// Awake throws.
    /// </summary>
    private Transform _recuperableParent;

    /// <summary>
    /// Counting tween for slimeDropText, kept so the next count can kill it before starting.
    /// </summary>
    private Tween _slimeCoinQuantityAnimation;

    /// <summary>
    /// Static, so every panel that subscribed in Awake receives it; EndResult raises it when a dead
    /// hero chooses replay.
    /// </summary>
    public static event Action<ItemMaster.Culture> OnReplayTriggered;

    protected override void Awake()
    {
        base.Awake();
        _recuperableParent = GameObject.Find("RecuperableItems").transform;

        // OnDestroy removes this subscription, so a destroyed panel is not called on a later
        // replay.
        OnReplayTriggered += DungeonResultsPanel_OnReplayTriggered;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        OnReplayTriggered -= DungeonResultsPanel_OnReplayTriggered;
    }

    private void DungeonResultsPanel_OnReplayTriggered(ItemMaster.Culture obj)
    {
        // Reloads the dungeon scene for DungeonManager's current culture rather than the culture
        // passed with the event.
        GameManager.Instance.LoadDungeonScene(DungeonManager.Instance.culture, 0, true, false, false);
    }

    #region Enable/Disable

    /// <summary>
    /// Show the result panel with the animations. 
    /// If it's fromEMblem = false the place where the hero will appear will be a pendant.
    /// </summary>
    /// <param name="fromEmblem"></param>
    public void Enable(bool fromEmblem)
    {
        // Starts the trail gizmo; SetWillResult initialises it again before setting progress.
        dungeonTrailGizmo.Init();

        // The slime coin readout is visible only in Wanderer dungeons that are not of the
        // Intermediate type; SetSlimeDropDepleteResult still computes and depletes the coins in
        // every case.
        slimeDropText.transform.parent.gameObject.SetActive(
            DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer
            && DungeonManager.Instance.intermediateInfo.dungeonType != DungeonManager.DungeonType.Intermediate);

        _fromEmblem = fromEmblem;

        // Any bossDefeatedCulture other than Developer counts as a boss defeated this run.
        _bossJustDefeated = GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Developer;

        GUIManager.Instance.HUDSPanel.HideAll();
        if (DungeonManager.Instance != null)
        {
            DungeonManager.Instance.RemoveWandererFromDungeon();
        }

        _willDied = (bool)HeroMerchant.Instance.heroMerchantStats.isDead;

        //Set show the buttons
        replayButton.SetActive(_willDied && !_bossJustDefeated);
        // Replay is offered only after a death in a run where no boss was just defeated; returning
        // is always offered.
        replayText.SetActive(_willDied && !_bossJustDefeated);

        returnButton.SetActive(true);
        returnText.SetActive(true);

        // Runs before the slots are filled, so items in the mimic chest lose their effects, eggs
        // are taken out and hatched where allowed, and run-only items are removed.
        RemoveEffectsFromMimicFamiliar();

        // ResetAnimations must come before PlayAnimations: it refreshes _willDied, fills the
        // equipment slots and assigns the slot indexes that SetBagResult reads.
        ResetAnimations();
        PlayAnimations();
    }

    /// <summary>
    /// Removes every chest and enemy image created for the last showing, stops the looping portal
    /// and boss tweens by id and any tween whose target is imageHow or imageResult, then hides the
    /// panel through the base class.
    /// </summary>
    public override void Disable()
    {
        foreach (Transform item in this.rectTransformChestsBackground)
        {
            Destroy(item.gameObject);
        }
        foreach (Transform item in this.rectTransformEnemiesBackground)
        {
            Destroy(item.gameObject);
        }

        DOTween.Kill("portal");
        DOTween.Kill("boss_animation");

        imageHow.DOKill();
        imageResult.DOKill();

        base.Disable();
    }

    #endregion
    #region Button Event
    /// <summary>
    /// The Y button is not handled on this screen.
    /// </summary>
    public override bool OnYButtonPressed()
    {
        return false;
    }

    public override bool OnAButtonReleased()
    {
        // Confirming only proceeds when the base class accepts the release.
        if (base.OnAButtonReleased())
        {
            MasterAudio.PlaySound("gui_press_button");
            // If the bag sequence is still running, it jumps to its end with callbacks, the tagged
            // chest and enemy tweens are completed too, and the end-of-animation slot refresh is
            // applied before leaving.
            if (_total.IsPlaying())
            {
                _total.Complete(true);
                DOTween.Complete(_resutTweenId, true);
                OnAnimationsEnded();
            }
            // A always marks replay; EndResult takes the replay path only if the hero also died,
            // and otherwise returns to town as B would.
            _ReplayPressed = true;
            EndResult();
            return true;
        }
        return false;
    }

    /// <summary>
    /// B skips the remaining animation the same way A does but never marks replay, so EndResult
    /// goes to one of the town loads.
    /// </summary>
    public override bool OnBButtonPressed()
    {
        if (_total.IsPlaying())
        {
            MasterAudio.PlaySound("gui_press_button");
            _total.Complete(true);
            DOTween.Complete(_resutTweenId, true);
            OnAnimationsEnded();
        }
        EndResult();
        return true;
    }
    #endregion

    /// <summary>
    /// A new inventory item is shown in the result slot with the same index, and a changed item
    /// refreshes that slot in OnItemChanged below.
    /// </summary>
    protected override void OnItemAddedToInventory(ItemStack obj, int index)
    {
        base.OnItemAddedToInventory(obj, index);
        resultSlots[index].SetItemStack(obj);
    }

    protected override void OnItemChanged(int index)
    {
        base.OnItemChanged(index);
        resultSlots[index].UpdateItem();
    }

    #region Set Results
    /// <summary>
    /// Reset the animation so we can play it again
    /// </summary>
    public void ResetAnimations()
    {
        // Re-reads the death flag when a hero exists, keeping the previous value otherwise.
        if(HeroMerchant.Instance)
            _willDied = (bool)HeroMerchant.Instance.heroMerchantStats.isDead;

        // Clears the skip flags from the previous showing.
        _animationsEnded = false;
        _ReplayPressed = false;

        for (int i = 0; i < equipmentSlots.Count; i++)
        {
            ResultSlotGUI currentSlot = equipmentSlots[i];
            switch (i)
            {
                case 0:
                    currentSlot.SetItemStack(HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon1));
                    break;
                case 1:
                    currentSlot.SetItemStack(HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon2));
                    break;
                case 2:
                    currentSlot.SetItemStack(HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Amulet1));
                    break;
                case 3:
                    currentSlot.SetItemStack(HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Amulet2));
                    break;
            }
            // The lost overlay starts empty; SetBagResult fills it to mark items lost by death or
            // by an explosion.
            currentSlot.imageLost.fillAmount = 0;
        }

        for (int i = 0; i < resultSlots.Count; i++)
        {
            ResultSlotGUI currentSlot = resultSlots[i];
            // Slot i is told it shows inventory index i; SetBagResult uses this slotIndex as the
            // origin of each effect's directions.
            currentSlot.SetInventorySlotIndex(i);
            currentSlot.imageLost.fillAmount = 0;
        }

        // Merchant, Unknown and any culture not listed leave this null, so the three base images
        // keep whatever sprites they already had.
        DungeonData cultureDungeonData = null;
        switch (DungeonManager.Instance.culture)
        {
            case ItemMaster.Culture.Merchant:
                break;
            case ItemMaster.Culture.Golem:
                cultureDungeonData = golemDungeonData;
                break;
            case ItemMaster.Culture.Forest:
                cultureDungeonData = forestDungeonData;
                break;
            case ItemMaster.Culture.Desert:
                cultureDungeonData = desertDungeonData;
                break;
            case ItemMaster.Culture.Tech:
                cultureDungeonData = teslaDungeonData;
                break;
            case ItemMaster.Culture.Wanderer:
                cultureDungeonData = wandererDungeonData;
                break;
            case ItemMaster.Culture.Unknown:
                break;
        }

        if (cultureDungeonData)
        {
            imageReason.sprite = cultureDungeonData.resultBaseReason;
            imageChest.sprite = cultureDungeonData.resultBaseChests;
            imageEnemies.sprite = cultureDungeonData.resultBaseEnemies;
        }

        dungeonTrailGizmo.ClearProgress();
    }

    /// <summary>
    /// Start all the animation
    /// </summary>
    public void PlayAnimations()
    {
        // Runs on the normal update but ignores Time.timeScale, is not auto-killed so it survives
        // completion, and stays paused until every part is set up.
        _total = DOTween.Sequence().SetUpdate(UpdateType.Normal, true).SetAutoKill(false).Pause();

        SetWillResult();
        // Only the bag sequence is placed inside _total, so its end alone triggers
        // OnAnimationsEnded; the chest, enemy and slime tweens run on their own, and the chest and
        // enemy ones are reached through _resutTweenId.
        _total.Insert(0, SetBagResult());
        SetChestResult();
        SetEnemiesResult();
        // This step also depletes the hero's carried slime coins.
        SetSlimeDropDepleteResult();

        _total.OnComplete(OnAnimationsEnded);
        _total.Play();
    }

    /// <summary>
    /// Start the animation of the way the hero died 
    /// </summary>
    public void SetWillResult()
    {
        // On a death, imageHow shows the killer looping and imageResult plays the death animation
        // once; otherwise the portal loops in imageResult and imageHow shows the pendant or emblem
        // sprite.
        if (_willDied)
        {
            textReason.text = Localization.Get("GUI/RESULT_SCREEN_REASON_DIED");
            SpriteAnimationData data = GetKillerAnimation();

            // GetKillerAnimation can find nothing, in which case imageHow is left as it was.
            if (data)
            {
                data.PlayOnImage(imageHow, false).SetUpdate(true).SetLoops(-1);
                // The native size is then height-capped at 128 by FixAspectRatio.
                imageHow.SetNativeSize();
                FixAspectRatio(imageHow);
            }
            willDeathAnimation.PlayOnImage(imageResult, false).SetDelay(0.2f).SetUpdate(true);
        }
        else
        {
            // Tagged portal so that Disable can stop this endless loop.
            dungeonPortalAnimation.PlayOnImage(imageResult, false).SetDelay(0.2f).SetLoops(-1).SetUpdate(true).SetId("portal");

            if (!_fromEmblem)
            {
                textReason.text = Localization.Get("GUI/RESULT_SCREEN_REASON_PENDANT");
                imageHow.overrideSprite = spritePendant;
            }
            else
            {
                textReason.text = Localization.Get("GUI/RESULT_SCREEN_REASON_PORTAL");
                imageHow.overrideSprite = spriteEmblem;
            }
            imageHow.SetNativeSize();
        }

        // Trail progress is Boss when the boss door recorded a boss challenge; otherwise the
        // hero's dungeon level is cast straight to the Progress enum, so level values must match
        // that enum's members.
        if (HeroMerchant.Instance)
        {
            DungeonBossRoomEnterDoor bossDoor = DungeonManager.Instance.dungeonBoosEnterDoor;
            dungeonTrailGizmo.Init();

            if (bossDoor && bossDoor.willChallengedBoss)
            {
                dungeonTrailGizmo.UpdateProgress(DungeonTrailGizmo.Progress.Boss);
            }
            else
            {
                dungeonTrailGizmo.UpdateProgress((DungeonTrailGizmo.Progress)HeroMerchant.Instance.GetDungeonLevel());
            }
        }

    }

    /// <summary>
    /// Shows the slime coins carried at the end of the run, empties them from the hero, flashes the
    /// amount red, and then counts the main readout to the hero's remaining total.
    /// </summary>
    private void SetSlimeDropDepleteResult()
    {
        // Captured before DepleteSlimeCoins so the amount can still be shown after the hero's
        // stock is emptied.
        int addedQuantity = HeroMerchant.Instance.GetCurrentSlimeCoins();

        // The main readout starts at the carried amount; ChangeSlimeCoinsQuantity later reads this
        // text back as its start value.
        SetSlimeCurrencyText(addedQuantity);

        HeroMerchant.Instance.DepleteSlimeCoins();

        string addedQuantityText = string.Empty;

        Color currentColor = Color.red;

        addedQuantityText += addedQuantity;

        Tween tweener = null;

        slimeDropChangeText.text = addedQuantityText;

        if (tweener == null)
        {
            // The colour goes to red over 0.5 s and back over another 0.5 s (two yoyo loops),
            // ignoring time scale; only then does the count start, about one second after this
            // call.
            tweener = slimeDropChangeText.DOColor(currentColor, 0.5f)
                .SetLoops(2, LoopType.Yoyo).OnComplete(() =>
                {
                    tweener = null;

                    ChangeSlimeCoinsQuantity(addedQuantity, 0, true);
                }).SetUpdate(true);
        }
        else
        {
            tweener.Restart(true);
            ChangeSlimeCoinsQuantity(addedQuantity, 0, true);
        }

    }

    private void ChangeSlimeCoinsQuantity(int addedQuantity, float currentQuantity, bool isInit)
    {
        // Duration grows with the amount and caps at 1.5 s. For example, 20 coins give 20/50 =
        // 0.4, times 1.5 = 0.6 s; 50 or more coins give 1.5 s; 0 gives an instant jump.
        float duration = Mathf.Clamp01(Mathf.Abs(addedQuantity) / 50f) * 1.5f;
        // A count that is still running is killed so that two tweens never write the text at once.
        if(_slimeCoinQuantityAnimation != null)
        {
            _slimeCoinQuantityAnimation.Kill();
        }

        // Counts from the number currently in slimeDropText to the hero's slimeCoins value,
        // writing the truncated integer at each step; auto-kill is off and the tween is
        // recyclable, so the reference is kept until the next kill.
        _slimeCoinQuantityAnimation = DOTween.To(SetSlimeCurrencyText,
            float.Parse(slimeDropText.text),
            HeroMerchant.Instance.heroMerchantStats.slimeCoins.Value,
            duration)
            .SetUpdate(true).SetAutoKill(false).SetRecyclable(true);
    }

    /// <summary>
    /// Truncates toward zero, so 12.9 is shown as 12.
    /// </summary>
    private void SetSlimeCurrencyText(float value)
    {
        slimeDropText.text = ((int)value).ToString();
    }

    /// <summary>
    /// Start the animation of items that disappeared. And get the sequence of the animation
    /// </summary>
    public Sequence SetBagResult()
    {
        // Reused buffer that GetAffectedDirectionsNonAlloc fills for each effect.
        List<InventorySlotAction.Direction> directions = new List<InventorySlotAction.Direction>();
        // Tagged with _resutTweenId and independent of time scale; PlayAnimations places it at
        // time 0 of _total.
        Sequence container = DOTween.Sequence().SetId(_resutTweenId).SetUpdate(true);
        // Steps start at one second and advance 0.2 s for each scheduled step.
        float beginAnimationLapse = 1;
        float betweenAnimationLapse = 0.2f;
        // bagSize sets the length of affectedSlots, which is indexed by resultSlots positions;
        // pocketSize is how many leading slots survive a death.
        int bagSize = Constants.GetInt("bagSize");
        int pocketSize = Constants.GetInt("pocketSize");

        // Marks slots already handled by another slot's effect; the main loop skips such slots
        // entirely, including their lost fill and DestroyEffect callback.
        bool[] affectedSlots = new bool[bagSize];

        // Equipped items flagged isDestroyedOnRunEnded play their disappear animation one after
        // another: two such items fire at 1.0 s and 1.2 s, and the bag loop then continues from
        // 1.4 s.
        for (int i = 0; i < equipmentSlots.Count; i++)
        {
            ResultSlotGUI currentSlot = equipmentSlots[i];

            if (currentSlot.itemStack == null || !currentSlot.itemStack.master.isDestroyedOnRunEnded)
            {
                continue;
            }

            container.InsertCallback(beginAnimationLapse, () =>
            {
                currentSlot.transform.Find("TrickDisappearEffectAnimation").GetComponent<TrickDisappearEffectAnimationController>().PlayAnimation(() =>
                {
                    // Zero-length fades hide the icon and effect at once when the disappear
                    // animation calls back.
                    currentSlot.imageItem.DOFade(0, 0);
                    currentSlot.imageEffect.DOFade(0, 0);
                });
            });
            beginAnimationLapse += betweenAnimationLapse;
        }

        for (int i = 0; i < resultSlots.Count; i++)
        {
            if (affectedSlots[i])
            {
                continue;
            }
            ResultSlotGUI currentSlot = resultSlots[i];

            // Effects are resolved for every slot when the hero lived, and only for pocket slots
            // after a death.
            if (!_willDied || i < pocketSize)
            {
                if (currentSlot.itemStack != null && currentSlot.itemStack.effect != null)
                {
                    // The as cast leaves action null for effects that are not slot actions, and
                    // then none of the branches below match.
                    InventorySlotAction action = currentSlot.itemStack.effect.GetAction() as InventorySlotAction;
                    // For this effect the target is the slot itself, because slotIndex equals i;
                    // it is marked as handled and, if it is run-only, gets its disappear animation
                    // at the next step.
                    if (action is TrickDisappearEffectController)
                    {
                        action.GetAffectedDirectionsNonAlloc(directions);
                        int indexInBackpack = currentSlot.slotIndex;

                        if (indexInBackpack >= 0 && indexInBackpack < resultSlots.Count)
                        {
                            ResultSlotGUI target = resultSlots[indexInBackpack];
                            container.Insert(beginAnimationLapse, target.imageItem.rectTransform.DOScaleX(1, 0.2f));
                            beginAnimationLapse += betweenAnimationLapse;

                            affectedSlots[indexInBackpack] = true;

                            container.Insert(beginAnimationLapse, target.imageItem.rectTransform.DOScaleX(1, 0.2f));

                            // This continue moves to the next slot, skipping the clock step, the
                            // lost fill and the DestroyEffect callback at the end of this
                            // iteration.
                            if (currentSlot.itemStack == null || !currentSlot.itemStack.master.isDestroyedOnRunEnded)
                            {
                                continue;
                            }

                            container.InsertCallback(beginAnimationLapse, () =>
                            {
                                currentSlot.transform.Find("TrickDisappearEffectAnimation").GetComponent<TrickDisappearEffectAnimationController>().PlayAnimation(() =>
                                {
                                    currentSlot.imageItem.DOFade(0, 0);
                                    currentSlot.imageEffect.DOFade(0, 0);
                                });
                            });
                            beginAnimationLapse += betweenAnimationLapse;
                        }


                    }

                    // The exploding slot shakes and pulses for one second while its neighbours are
                    // cleared.
                    if (action is ExplodeInventoryAction)
                    {
                        container.Insert(beginAnimationLapse,
                            currentSlot.imageItem.rectTransform.DOPunchRotation(Vector3.forward * 10, 1, 20, 0));
                        container.Insert(beginAnimationLapse,
                            currentSlot.imageItem.rectTransform.DOPunchSizeDelta(Vector3.one * 10, 1, 20, 0));

                        beginAnimationLapse += betweenAnimationLapse;

                        ExplodeInventoryAction explodeAction = currentSlot.itemStack.effect.GetAction() as ExplodeInventoryAction;
                        explodeAction.GetAffectedDirectionsNonAlloc(directions);

                        // Each direction is turned into an index offset from the slot;
                        // CanAffectSlotFrom filters the move, and the range check keeps the index
                        // inside the bag.
                        for (int j = 0; j < directions.Count; j++)
                        {
                            int indexInBackpack = currentSlot.slotIndex + InventorySlotAction.GetIndexByDirection(directions[j]);
                            if (indexInBackpack >= 0 && indexInBackpack < resultSlots.Count
                                && InventorySlotAction.CanAffectSlotFrom(currentSlot.slotIndex, directions[j]))
                            {
                                // The neighbour is removed from the inventory now, while the
                                // sequence is being built, not when the animation reaches it; only
                                // its lost overlay waits for the timeline. Equipment is moved
                                // under _recuperableParent first rather than destroyed.
                                ItemStack item = HeroMerchant.Instance.heroMerchantInventory.GetItem(indexInBackpack);

                                if (item != null && item.Equipment)
                                {
                                    item.SetParent(_recuperableParent, false);
                                }
                                HeroMerchant.Instance.heroMerchantInventory.SetItem(null, indexInBackpack);
                                container.Insert(beginAnimationLapse,
                                    resultSlots[indexInBackpack].imageLost.DOFillAmount(1, 0.5f));

                                // Marking stops a neighbour later in the bag from running its own
                                // effect or scheduling anything.
                                affectedSlots[indexInBackpack] = true;
                            }
                        }
                        beginAnimationLapse += betweenAnimationLapse;
                    }


                    if (action is TransmuteSlotAction)
                    {
                        action.GetAffectedDirectionsNonAlloc(directions);
                        // A transmute uses only the first direction, so directions must hold at
                        // least one entry.
                        int indexInBackpack = currentSlot.slotIndex + InventorySlotAction.GetIndexByDirection(directions[0]);

                        if (indexInBackpack >= 0 && indexInBackpack < resultSlots.Count
                            && InventorySlotAction.CanAffectSlotFrom(i, directions[0]))
                        {
                            ResultSlotGUI target = resultSlots[indexInBackpack];
                            container.Insert(beginAnimationLapse, target.imageItem.rectTransform.DOScaleX(0, 0.2f));
                            beginAnimationLapse += betweenAnimationLapse;

                            affectedSlots[indexInBackpack] = true;

                            // At the midpoint, while the target is squashed to zero width, the
                            // source loses its effect and the target item is swapped for a clone
                            // of the source. The clone's quantity is the smaller of the target's
                            // quantity and the source's max stack, so 30 against a max stack of 10
                            // gives 10; the old target is destroyed.
                            container.InsertCallback(beginAnimationLapse, () =>
                            {
                                currentSlot.DestroyEffect();

                                ItemStack affectedItem = HeroMerchant.Instance.heroMerchantInventory.GetItem(indexInBackpack);
                                if (affectedItem)
                                {
                                    HeroMerchant.Instance.heroMerchantInventory.SetItem(
                                        currentSlot.itemStack.Clone(null, Mathf.Min(affectedItem.Quantity, currentSlot.item.maxStack),
                                            false),
                                        indexInBackpack);
                                    Destroy(affectedItem);
                                }
                            });

                            container.Insert(beginAnimationLapse, target.imageItem.rectTransform.DOScaleX(1, 0.2f));
                            beginAnimationLapse += betweenAnimationLapse;
                        }
                    }

                    // Unknown effects flip their own slot closed, drop the effect and refresh the
                    // icon, then flip the slot open, using three steps.
                    if (action is UknownAction)
                    {
                        container.Insert(beginAnimationLapse, currentSlot.imageItem.rectTransform.DOScaleX(0, 0.2f));
                        beginAnimationLapse += betweenAnimationLapse;
                        container.InsertCallback(beginAnimationLapse, () =>
                        {
                            currentSlot.DestroyEffect();
                            currentSlot.UpdateItem();
                        });

                        beginAnimationLapse += betweenAnimationLapse;
                        container.Insert(beginAnimationLapse, currentSlot.imageItem.rectTransform.DOScaleX(1, 0.2f));
                        beginAnimationLapse += betweenAnimationLapse;
                    }
                }
                // Every slot processed here advances the clock, so with no effects and no
                // equipment losses, slot 0 settles at 1.2 s, slot 1 at 1.4 s, and so on.
                beginAnimationLapse += betweenAnimationLapse;
            }

            // Lost bag slots after a death do not advance the clock, so all their overlays fill
            // together over 0.5 s from the same moment.
            if (_willDied && i >= pocketSize)
            {
                container.Insert(beginAnimationLapse,
                    currentSlot.imageLost.DOFillAmount(1, 0.5f));
            }
            // Each slot that is not skipped has its effect removed at its own step.
            container.InsertCallback(beginAnimationLapse, currentSlot.DestroyEffect);
        }
        return container;
    }
    /// <summary>
    /// Start the animation of the chests that we open
    /// </summary>
    public void SetChestResult()
    {
        // Chests are drawn in the order wooden, iron, gold, purple, boss, each animation delayed
        // by lapse: with a 2 s duration and 4 chests, the delays are 0, 0.5, 1 and 1.5 s.
        int chestsCount = HeroStatistics.Instance.chestsOpenedThisRun;
        textChestsCount.text = "x " + chestsCount;
        float step = chestOpenDuration / chestsCount;
        Debug.Log("Chest open step " + step);
        float lapse = 0;

        SpriteAnimationData data;
        if (chestAnimations.TryGetValue("WoodenChest", out data))
        {
            for (int i = 0; i < HeroStatistics.Instance.woodenChestsOpenedThisRun; i++)
            {
                AddImageWithAnimation(rectTransformChestsBackground, data).SetDelay(lapse).SetId(_resutTweenId);
                lapse += step;
            }
        }
        if (chestAnimations.TryGetValue("IronChest", out data))
        {
            for (int i = 0; i < HeroStatistics.Instance.ironChestsOpenedThisRun; i++)
            {
                AddImageWithAnimation(rectTransformChestsBackground, data).SetDelay(lapse).SetId(_resutTweenId);
                lapse += step;
            }
        }
        if (chestAnimations.TryGetValue("GoldChest", out data))
        {
            for (int i = 0; i < HeroStatistics.Instance.goldChestsOpenedThisRun; i++)
            {
                AddImageWithAnimation(rectTransformChestsBackground, data).SetDelay(lapse).SetId(_resutTweenId);
                lapse += step;
            }
        }
        if (chestAnimations.TryGetValue("PurpleChest", out data))
        {
            for (int i = 0; i < HeroStatistics.Instance.purpleChestsOpenedThisRun; i++)
            {
                AddImageWithAnimation(rectTransformChestsBackground, data).SetDelay(lapse).SetId(_resutTweenId);
                lapse += step;
            }
        }

        if (chestAnimations.TryGetValue("BossChest", out data))
        {
            for (int i = 0; i < HeroStatistics.Instance.bossChestsOpenedThisRun; i++)
            {
                AddImageWithAnimation(rectTransformChestsBackground, data).SetDelay(lapse).SetId(_resutTweenId);
                lapse += step;
            }
        }

        // The grid is recalculated once all chest images exist.
        rectTransformChestsBackground.GetComponent<FlexibleGridLayout>().Recalculate();
    }

    /// <summary>
    /// Start the animation of the enemies that we killed
    /// </summary>
    public void SetEnemiesResult()
    {
        // Unlike chests, each enemy type is capped at 20 images, yet step still divides by the
        // full kill count. For example, 30 kills of one type with enemiesDuration 3 give a 0.1 s
        // step and 20 fade-ins starting from 0 to 1.9 s.
        int enemyCount = HeroStatistics.Instance.enemiesKilledThisRun;
        textEnemiesCount.text = "x" + enemyCount;

        float step = this.enemiesDuration / enemyCount;
        float lapse = 0f;
        // lapse is threaded through every call, so images appear in this fixed order; a type with
        // no kills or no registered animation adds no time.
        lapse = PlayCommonEnemyAnimation(step, lapse, HeroStatistics.Instance.golemBabySlimeKilledThisRun, "BabySlime");
        lapse = PlayCommonEnemyAnimation(step, lapse, HeroStatistics.Instance.golemSlimeKilledThisRun, "Slime");
        lapse = PlayCommonEnemyAnimation(step, lapse, HeroStatistics.Instance.woodMimicKilledThisRun, "WoodMimic");
        lapse = PlayCommonEnemyAnimation(step, lapse, HeroStatistics.Instance.ironMimicKilledThisRun, "IronMimic");
        lapse = PlayCommonEnemyAnimation(step, lapse, HeroStatistics.Instance.goldMimicKilledThisRun, "GoldMimic");

        // Forest
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.forestBabySlimeKilledThisRun, "ForestBabySlime", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.forestSlimeKilledThisRun, "ForestSlime", ItemMaster.Culture.Forest);

        // Desert
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.desertBabySlimeKilledThisRun, "DesertBabySlime", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.desertSlimeKilledThisRun, "DesertSlime", ItemMaster.Culture.Desert);

        // Tech
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.techBabySlimeKilledThisRun, "TechBabySlime", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.techSlimeKilledThisRun, "TechSlime", ItemMaster.Culture.Tech);

        // Golem
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemTanglesKilledThisRun, "Tangle", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.flyingRepairGolemsKilledThisRun, "FlyingRepairGolem", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemSoldiersKilledThisRun, "GolemSoldier", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemButlersKilledThisRun, "GolemButler", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemHeadsKilledThisRun, "GolemHead", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemKamikazesKilledThisRun, "KamikazeGolem", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.flyingKamikazesKilledThisRun, "FlyingKamikazeGolem", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemHermitsKilledThisRun, "HermitSlime", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemTurretsKilledThisRun, "GolemTurret", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemSlimeTrapsKilledThisRun, "SlimeTrap_Slime", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemKingsKilledThisRun, "GolemKingBoss", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemWarriorKilledThisRun, "GolemWarrior", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemWarriorCorruptedKilledThisRun, "GolemWarriorCorrupted", ItemMaster.Culture.Golem);

        // Forest
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.forestTanglesKilledThisRun, "ForestTangle", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.fruitTurretsKilledThisRun, "FruitTurret", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.venomousTanglesKilledThisRun, "VenomousTangle", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.sporeBushesKilledThisRun, "SporeBush", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.bladeTreeSproutsKilledThisRun, "BladeTreeSprout", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.windTreeSproutsKilledThisRun, "WindTreeSprout", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.spinningMushroomsKilledThisRun, "SpiningMushroom", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.forestSeedersKilledThisRun, "ForestSeeder", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.forestLandscaperKilledThisRun, "ForestLandscaper", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.carnivorousMutaesKilledThisRun, "CarnivorousMutaeBoss", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.fuitTreesKilledThisRun, "FruitTree", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.corruptedFuitTreesKilledThisRun, "FruitTree_Corrupted", ItemMaster.Culture.Forest);

        // Desert
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.clothTanglesKilledThisRun, "ClothTangle", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.bardPuppetsKilledThisRun, "BardPuppet", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.firePuppetKilledThisRun, "FirePuppet", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.katamarisKilledThisRun, "KatamariGolem", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.lavaCatapultsKilledThisRun, "LavaCatapultGolem", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.magicianPuppetsKilledThisRun, "MagicianPuppet", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.motherGolemsKilledThisRun, "MotherGolem", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.patrolGolemsKilledThisRun, "PatrolGolem", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.najaKilledThisRun, "Naja", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.fireRhombusKilledThisRun, "FireRhombus", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.fireRhombusCorruptedKilledThisRun, "FireRhombusCorrupted", ItemMaster.Culture.Desert);

        // Tech
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.teslaTanglesKilledThisRun, "TeslaTangle", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.deathGeneratorsKilledThisRun, "DeathGenerator", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.electricPostsKilledThisRun, "ElectricPost", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.rechargersKilledThisRun, "Recharger", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.repairDronesKilledThisRun, "RepairDrone", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.techTurretKilledThisRun, "TechTurret", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.graafGeneratorKilledThisRun, "GraafGenerator", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.teslaBossesKilledThisRun, "TeslaBoss", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.oscillatorKilledThisRun, "Oscillator", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.oscillatorCorruptedKilledThisRun, "OscillatorCorrupted", ItemMaster.Culture.Tech);

        // Wanderer
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.gasSuitsKilledThisRun, "GasSuit", ItemMaster.Culture.Wanderer);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.ghostsKilledThisRun, "Ghost", ItemMaster.Culture.Wanderer);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.boomerangSkeletonKilledThisRun, "BoomerangSkeleton", ItemMaster.Culture.Wanderer);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.vineFlowersKilledThisRun, "VineFlower", ItemMaster.Culture.Wanderer);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.explosiveArmedRobotKilledThisRun, "ExplosiveArmedRobot", ItemMaster.Culture.Wanderer);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.doubleWeaponSkeletonKilledThisRun, "DoubleWeaponSkeleton", ItemMaster.Culture.Wanderer);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.giantSlimesKilledThisRun, "GiantSlime", ItemMaster.Culture.Wanderer);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.bigSlimesKilledThisRun, "BigSlime", ItemMaster.Culture.Wanderer);
        rectTransformEnemiesBackground.GetComponent<FlexibleGridLayout>().Recalculate();
    }


    /// <summary>
    /// Culture-specific lookup; returns lapse untouched for a count of zero or less, or when
    /// EnemiesPrefabRegister has no animation for that culture and name.
    /// </summary>
    private float PlayEnemyAnimation(float step, float lapse, int count, string name, ItemMaster.Culture culture)
    {
        if(count <= 0)
        {
            return lapse;
        }

        SpriteAnimationData animation = EnemiesPrefabRegister.GetEnemyAnimation(culture, name);

        if (!animation)
        {
            return lapse;
        }

        return CreateNewEnemyAnimation(step, lapse, count <= 20 ? count : 20, animation);
    }

    /// <summary>
    /// Same as PlayEnemyAnimation, but for enemies registered without a culture.
    /// </summary>
    private float PlayCommonEnemyAnimation(float step, float lapse, int count, string name)
    {
        if (count <= 0)
        {
            return lapse;
        }

        SpriteAnimationData animation = EnemiesPrefabRegister.GetCommonEnemyAnimation(name);
        if (!animation)
        {
            return lapse;
        }

        return CreateNewEnemyAnimation(step, lapse, count <= 20 ? count : 20, animation);
    }

    /// <summary>
    /// Each image starts fully transparent on its first frame, loops its animation, and fades in
    /// over 0.5 s after lapse; only the fade carries _resutTweenId, so skipping shows every image
    /// at once.
    /// </summary>
    private float CreateNewEnemyAnimation(float step, float lapse, int count, SpriteAnimationData animation)
    {
        for (int i = 0; i < count; i++)
        {
            GameObject go = rectTransformEnemiesBackground.gameObject.AddChild("Animation", true, typeof(RectTransform));
            Image enemyImage = go.AddComponent<Image>();
            enemyImage.sprite = animation.sprites[0];
            enemyImage.SetNativeSize();
            FixAspectRatio(enemyImage);
            enemyImage.rectTransform.pivot = Vector2.one * 0.5f;
            enemyImage.color = new Color32(255, 255, 255, 0);
            animation.PlayOnImage(enemyImage, false).SetLoops(-1).SetUpdate(true);
            enemyImage.DOFade(1, 0.5f).SetUpdate(true).SetDelay(lapse).SetId(_resutTweenId);
            lapse += step;
        }

        return lapse;
    }

    /// <summary>
    /// Keeps the sprite's proportions, caps the rect height at 128 while leaving the width, and
    /// applies the pixelator: a native size of 96x200 becomes 96x128, with the sprite fitted
    /// inside.
    /// </summary>
    private void FixAspectRatio(Image image)
    {
        image.preserveAspect = true;
        Vector2 delta = image.rectTransform.sizeDelta;
        delta.y = Math.Min(128, delta.y);
        image.rectTransform.sizeDelta = delta;
        image.material = pixelator;
    }

    /// <summary>
    /// Called when _total completes, and again directly when a button skips; it refreshes the slot
    /// widgets and reapplies button visibility.
    /// </summary>
    private void OnAnimationsEnded()
    {
        _animationsEnded = false;
        // After a death, only pocket slots are refreshed, leaving the lost bag slots as they
        // appear on screen.
        if (!_willDied)
        {
            for (int i = 0; i < resultSlots.Count; i++)
            {
                resultSlots[i].DestroyEffect();
                resultSlots[i].UpdateItem();
            }
        }
        else
        {
            int pocketSize = Constants.GetInt("pocketSize");
            for (int i = 0; i < pocketSize; i++)
            {
                resultSlots[i].DestroyEffect();
                resultSlots[i].UpdateItem();
            }
        }
        //Set show the buttons
        replayButton.SetActive(_willDied && !_bossJustDefeated);
        replayText.SetActive(_willDied && !_bossJustDefeated);

        returnButton.SetActive(true);
        returnText.SetActive(true);
    }
    #endregion
    #region End Result

    /// <summary>
    /// Reset all the slots in the hero inventory
    /// </summary>
    private void EndResult()
    {
        // Disable runs first, so chest and enemy images and the looping tweens are gone;
        // Kill(true) then completes the bag sequence, firing its remaining callbacks, before
        // killing it.
        Disable();
        _total.Kill(true);

        HeroMerchantInventory heroInventory = HeroMerchant.Instance.heroMerchantInventory;
        // After a death, every unsafe slot loses its item: equipment is hidden and parked under
        // _recuperableParent, and everything else is removed by RemoveAllNotSafeItems.
        if (_willDied)
        {
            //Clear Pockets
            for (int i = 0; i < heroInventory.slots.Length; i++)
            {
                InventorySlot slot = heroInventory.slots[i];
                if (slot.item && !slot.isSafe)
                {
                    if (slot.item.master is EquipmentItemMaster)
                    {
                        slot.item.SetParent(_recuperableParent, false);
                        slot.item.Hide();
                        heroInventory.SetItem(null, i);
                    }
                }
            }
            heroInventory.RemoveAllNotSafeItems();

            heroInventory.ResetAffectedSlots();
        }

        // Whatever remains is then checked for run-only items, which are destroyed along with
        // their GameObject and cleared from the slot.
        for (int i = 0; i < heroInventory.slots.Length; i++)
        {
            InventorySlot slot = heroInventory.slots[i];
            if (slot.item != null && slot.item.master.isDestroyedOnRunEnded)
            {
                Destroy(slot.item.gameObject);
                heroInventory.SetItem(null, i);
            }
        }

        // The four equipment slots get the same run-only check, one by one.
        ItemStack weapon1 = heroInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon1);
        if(weapon1 != null && weapon1.master.isDestroyedOnRunEnded)
        {
            Destroy(weapon1);
            heroInventory.SetEquippedItemByType(null, HeroMerchantInventory.EquipmentSlot.Weapon1);
        }

        ItemStack weapon2 = heroInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon2);
        if (weapon2 != null && weapon2.master.isDestroyedOnRunEnded)
        {
            Destroy(weapon2);
            heroInventory.SetEquippedItemByType(null, HeroMerchantInventory.EquipmentSlot.Weapon2);
        }

        ItemStack amulet1 = heroInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Amulet1);
        if (amulet1 != null && amulet1.master.isDestroyedOnRunEnded)
        {
            Destroy(amulet1);
            heroInventory.SetEquippedItemByType(null, HeroMerchantInventory.EquipmentSlot.Amulet1);
        }

        ItemStack amulet2 = heroInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Amulet2);
        if (amulet2 != null && amulet2.master.isDestroyedOnRunEnded)
        {
            Destroy(amulet2);
            heroInventory.SetEquippedItemByType(null, HeroMerchantInventory.EquipmentSlot.Amulet2);
        }

        // Safe flags are reset for the next run whatever the outcome.
        heroInventory.SetDefaultSafeCondition();

        // Replay needs both a death and an A press. It rewinds the camera effect, resets the
        // dungeon level, swaps the time of day, applies the bed bonus for the saved bed level, and
        // raises OnReplayTriggered, whose handler reloads the dungeon scene.
        if (_willDied && _ReplayPressed)
        {
            // Rewind map
            CameraManager.Instance.RewindPixelatedEffect(0.5f);

            HeroMerchant.Instance.ResetDungeonLevel();

            TimeManagerV2.Instance.SwapDayTime();

            ShopManager.GiveWillBedBenefits(GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedLevel());

            if (OnReplayTriggered != null)
                OnReplayTriggered(DungeonManager.Instance.culture);
        }
        else if (_fromEmblem)
        {
            // Otherwise the town is loaded, through the emblem-portal loader when Enable got
            // fromEmblem true.
            GameManager.Instance.LoadTownSceneFromEmblemPortal();
        }
        else
        {
            GameManager.Instance.LoadTownSceneFromDungeon(false);
        }

        // Cleared so that a later showing cannot inherit the replay choice.
        _ReplayPressed = false;
    }
    /// <summary>
    /// When we die all the effect in the mimic are remove by this method
    /// </summary>
    private void RemoveEffectsFromMimicFamiliar()
    {
        // Only the wood mimic familiar is handled; with none present, nothing changes.
        FamiliarBase base_familiar = FamiliarsManager.GetFamiliarOfType(FamiliarBase.Familiars.WOOD_MIMIC);
        if (base_familiar != null)
        {
            WoodMimicFamiliar mimic = (WoodMimicFamiliar)base_familiar;
            // Every item carried in the mimic chest loses its effect first.
            for (int i = 0; i < mimic.chest.ChestContent.Count; i++)
            {
                ItemStack currentItem = mimic.chest.ChestContent[i];
                if (currentItem != null)
                {
                    currentItem.DestroyEffect();
                }
            }

            // Eggs are removed before run-only items; both helpers iterate over a snapshot list,
            // so removing from ChestContent during the loop is allowed.
            CheckFamiliarEggsInsideMimicFamiliar(mimic);
            CheckTrickItemsInsideMimicFamiliar(mimic);
        }
    }

    private void CheckTrickItemsInsideMimicFamiliar(WoodMimicFamiliar mimic)
    {

        // Run-only items are taken out of the chest list here but not destroyed.
        foreach (var item in mimic.chest.ChestContent.Where(x => x != null).ToList())
        {
            if (item.master.isDestroyedOnRunEnded)
            {
                mimic.chest.ChestContent.Remove(item);
            }
        }
    }

    private void CheckFamiliarEggsInsideMimicFamiliar(WoodMimicFamiliar mimic)
    {
        foreach (var item in mimic.chest.ChestContent.Where(x => x != null).ToList())
        {
            // Any item whose name contains egg, in any letter case, counts as an egg; it is
            // removed, and hatching starts only if FamiliarsManager allows that familiar to hatch.
            if (item.name.ToLower().Contains("egg"))
            {
                mimic.chest.ChestContent.Remove(item);
                FamiliarBase.Familiars familiarEgg = FamiliarsManager.GetFamiliarFromEggName(item.name);
                if (FamiliarsManager.CanHatchEgg(familiarEgg))
                {
                    FamiliarsManager.StartHatching(familiarEgg);
                }
            }
        }
    }

    #endregion

    #region Animation Methods
    /// <summary>
    /// Like CreateNewEnemyAnimation, but without the transparent start or the centred pivot; it
    /// returns the playing tween so the caller can add a delay and the result tag.
    /// </summary>
    public Tween AddImageWithAnimation(RectTransform transform, SpriteAnimationData data)
    {
        GameObject go = transform.gameObject.AddChild("Animation", true, typeof(RectTransform));
        Image enemyImage = go.AddComponent<Image>();
        enemyImage.sprite = data.sprites[0];
        enemyImage.SetNativeSize();
        FixAspectRatio(enemyImage);

        return data.PlayOnImage(enemyImage, false).SetUpdate(true);
    }
    #endregion

    /// <summary>
    /// Get animanimation of the monster that killed the hero
    /// </summary>
    private SpriteAnimationData GetKillerAnimation()
    {
        // The name of whatever dealt the last damage is matched against animations in order:
        // common enemies, the dungeon's culture, the current room's culture, and, in Wanderer
        // dungeons, the culture of a same-named enemy in the current room; the result is null if
        // all fail.
        string killer = HeroMerchant.Instance.GetLastObjectToDealDamage();
        SpriteAnimationData killerAnimation = EnemiesPrefabRegister.GetCommonEnemyAnimation(killer);
        if (!killerAnimation)
        {
            killerAnimation = EnemiesPrefabRegister.GetEnemyAnimation(DungeonManager.Instance.culture, killer);
        }

        if (!killerAnimation)
        {
            killerAnimation = EnemiesPrefabRegister.GetEnemyAnimation(DungeonManager.Instance.currentDungeonRoom.roomInfo.culture, killer);
        }

        if (!killerAnimation && DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer)
        {
            // The room's enemy is found by exact name match with the killer string.
            Enemy enemy = DungeonManager.Instance.currentDungeonRoom.roomEnemies.Find(x => x.name == killer);
            if (enemy != null)
            {
                killerAnimation = EnemiesPrefabRegister.GetEnemyAnimation(enemy.enemyStats.culture, killer);
            }
        }

        return killerAnimation;
    }
    #region Test Context Menu

    /// <summary>
    /// Context menu entries for trying the panel in the editor without a real run.
    /// </summary>
    [ContextMenu("Disable")]
    private void EditorDisable()
    {
        Disable();
    }

    [ContextMenu("Enable")]
    private void EditorEnable()
    {
        // Random.Range with ints excludes the upper bound, so wooden chests are 1 to 19, iron 1 to
        // 9, purple 0 to 4 and boss 0 or 1; gold chests are left as they are.
        int woodchestcount = UnityEngine.Random.Range(1, 20);
        int ironchestcount = UnityEngine.Random.Range(1, 10);
        int purplechestcount = UnityEngine.Random.Range(0, 5);
        int bosschestcount = UnityEngine.Random.Range(0, 2);

        HeroStatistics.Instance.chestsOpenedThisRun = woodchestcount + ironchestcount + purplechestcount + bosschestcount;
        HeroStatistics.Instance.woodenChestsOpenedThisRun = woodchestcount;
        HeroStatistics.Instance.ironChestsOpenedThisRun = ironchestcount;
        HeroStatistics.Instance.purpleChestsOpenedThisRun = purplechestcount;
        HeroStatistics.Instance.bossChestsOpenedThisRun = bosschestcount;

        // Eleven counts of 0 to 4 plus kings of 0 or 1 are summed into enemiesKilledThisRun, so
        // the enemy step matches the images drawn.
        int golem1 = UnityEngine.Random.Range(0, 5);
        int golem2 = UnityEngine.Random.Range(0, 5);
        int golem3 = UnityEngine.Random.Range(0, 5);
        int golem4 = UnityEngine.Random.Range(0, 5);
        int golem5 = UnityEngine.Random.Range(0, 5);
        int golem6 = UnityEngine.Random.Range(0, 5);
        int golem7 = UnityEngine.Random.Range(0, 5);
        int golem8 = UnityEngine.Random.Range(0, 5);
        int golem9 = UnityEngine.Random.Range(0, 5);
        int golem10 = UnityEngine.Random.Range(0, 5);
        int golem11 = UnityEngine.Random.Range(0, 5);
        int golem12 = UnityEngine.Random.Range(0, 2);

        int enemyKilled = golem1 + golem2 + golem3 + golem4 + golem5 + golem6 + golem7 + golem8 + golem9 + golem10 + golem11 + golem12;

        HeroStatistics.Instance.enemiesKilledThisRun = enemyKilled;

        HeroStatistics.Instance.golemSlimeKilledThisRun = golem1;
        HeroStatistics.Instance.golemBabySlimeKilledThisRun = golem2;
        HeroStatistics.Instance.golemTanglesKilledThisRun = golem3;
        HeroStatistics.Instance.golemHeadsKilledThisRun = golem4;
        HeroStatistics.Instance.golemButlersKilledThisRun = golem5;
        HeroStatistics.Instance.golemSoldiersKilledThisRun = golem6;
        HeroStatistics.Instance.flyingRepairGolemsKilledThisRun = golem7;
        HeroStatistics.Instance.golemKamikazesKilledThisRun = golem8;
        HeroStatistics.Instance.golemHermitsKilledThisRun = golem9;
        HeroStatistics.Instance.golemTurretsKilledThisRun = golem10;
        HeroStatistics.Instance.golemSlimeTrapsKilledThisRun = golem11;
        HeroStatistics.Instance.golemKingsKilledThisRun = golem12;

        // Runs the pendant path of Enable, so a hero, a dungeon manager and an inventory must
        // exist.
        Enable(false);
    }

    #endregion

}
