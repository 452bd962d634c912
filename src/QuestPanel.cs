/*
 * Shows a quest that a QuestVisitor offers or returns, and settles it. Enable(visitor) reads the
 * visitor's selected quest and fills the texts, the target image and the localization parameters
 * through SetQuestInfo. A returned quest is then settled: on failure the target items are removed
 * from the shop, and on success an item stack is spawned and gold is paid, then the quest is
 * completed. For a new quest an accept/cancel dialog opens, and either answer sends
 * QuestTransactionComplete and closes the panel. The parameterless Enable and Disable slide the
 * panel parts, block or allow hero movement and pause or unpause the game, with tweens on unscaled
 * time so they still move while paused.
 */
using Localization = EvsaLin.Languages.I2.Localization;
using DG.Tweening;
using I2.Loc;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class QuestPanel : Panel
{
    [Header("Quest Panel")]

    public RectTransform sidePanel;
    public RectTransform buttons;

    [Space]
    public Text textQuestQuantity;
    public Image imageQuestTarget;
    public Localize textQuestTargetName;
    public Localize textEstimatedDay;
    public Localize textDaysRemaining;
    public Text textReward;
    public Localize textQuestDescription;

    [Space]
    public Image imageFulfilled;

    [Space]
    public string I2KeyEstimatedDay;
    public string I2KeyDaysLeft;

    public string I2KeyEstimatedDayReturn;
    public string I2KeyDaysLeftReturn;

    public string I2KeyQuestStatusCompleted;
    public string I2KeyQuestStatusFailed;

    private InteractiveDialog _interactiveDialog;
    private QuestVisitor _questVisitor;
    private QuestVisitorMind _questVisitorMind;

    private Quest _quest;

    private LocalizationParamsManager _estimatedDayParams;
    private LocalizationParamsManager _daysRemainingParams;
    private LocalizationParamsManager _descriptionParams;
    private LocalizationParamsManager _targetNameParams;

    /// <summary>
    /// Stamp animation for a settled quest, built once in Awake and replayed; button handlers
    /// complete it early.
    /// </summary>
    private Sequence _sequenceFulfilled;

    void Awake()
    {
        // Makes the description's Localize call OnLocalize after each translation so the
        // placeholders get filled in.
        textQuestDescription.LocalizeCallBack.Target = this;
        textQuestDescription.LocalizeCallBack.MethodName = "OnLocalize";

        // The dialog is loaded from Resources and moved under the GUI canvas. Its scale is reset
        // because SetParent keeps the world transform.
        _interactiveDialog = (Instantiate(Resources.Load("Dialogs/InteractiveDialog")) as GameObject).GetComponent<InteractiveDialog>();
        GameObject canvas = GameObject.Find("Canvas - GUI");
        _interactiveDialog.transform.SetParent(canvas.transform);
        _interactiveDialog.GetRectTransform().localScale = Vector3.one;
        _interactiveDialog.Init(OnQuestCancel, OnQuestAccept);

        // GetOrAddComponent ensures each text has a params manager before SetParameterValue is
        // called on it.
        _estimatedDayParams = textEstimatedDay.GetOrAddComponent<LocalizationParamsManager>();
        _daysRemainingParams = textDaysRemaining.GetOrAddComponent<LocalizationParamsManager>();
        _descriptionParams = textQuestDescription.GetOrAddComponent<LocalizationParamsManager>();
        _targetNameParams = textQuestTargetName.GetOrAddComponent<LocalizationParamsManager>();

        // Paused, not auto-killed and recyclable so it can be rewound and replayed.
        // SetUpdate(true) runs it on unscaled time while the game is paused.
        _sequenceFulfilled = DOTween.Sequence()
            .Pause()
            .SetAutoKill(false)
            .SetRecyclable(true)
            .SetUpdate(true);

        _sequenceFulfilled.Insert(0f, imageFulfilled.DOFade(1f, 0.2f));
        // From() makes the stamp shrink from twice its size and rotate back from 90 degrees over 2
        // seconds, while fading in over 0.2 seconds.
        _sequenceFulfilled.Insert(0f, imageFulfilled.rectTransform.DOSizeDelta(imageFulfilled.rectTransform.sizeDelta * 2, 2f).From());
        _sequenceFulfilled.Insert(0f, imageFulfilled.rectTransform.DORotate(new Vector3(0, 0, 90), 2f).From());
    }

    public void Enable(QuestVisitor visitor)
    {
        Debug.LogFormat("QuestPanel.Enable({0})", visitor.name);

        _questVisitor = visitor;
        _questVisitorMind = _questVisitor.Mind() as QuestVisitorMind;
        _quest = _questVisitorMind.selectedQuest;

        Debug.LogFormat("  selected quest is {0}", _quest != null ? string.Format("{0} {1}", (!string.IsNullOrEmpty(_quest.target)) ? _quest.target : _quest.killQuestTarget, _quest.quantity) : "NULL");

        // Hides the stamp instantly; Disable restores full alpha after its 0.2 second slide.
        imageFulfilled.DOFade(0f, 0f);

        Debug.LogFormat("  set quest info");
        SetQuestInfo(_quest, visitor.isMale);

        Debug.LogFormat("  has returned for quest is {0}", _questVisitorMind.hasReturnedForQuest);
        if (_questVisitorMind.hasReturnedForQuest)
        {
            textEstimatedDay.SetTerm(I2KeyEstimatedDayReturn);
            textDaysRemaining.SetTerm(I2KeyDaysLeftReturn);

            // Reads activeQuest.failed, which SetQuestInfo has just set, so SetQuestInfo must run
            // first.
            _estimatedDayParams.SetParameterValue("QUEST_STATUS", Localization.Get((!_questVisitorMind.ActiveQuest.failed) ? I2KeyQuestStatusCompleted : I2KeyQuestStatusFailed), true);

            if (_questVisitorMind.ActiveQuest.failed)
            {
                PlayFailedAnimation();
            }
            else
            {
                PlayFulfilledAnimation();
            }

            Debug.LogFormat("  complete quest");
            HeroMerchant.Instance.CompleteQuest(_questVisitorMind.ActiveQuest);
        }
        else
        {
            textEstimatedDay.SetTerm(I2KeyEstimatedDay);
            textDaysRemaining.SetTerm(I2KeyDaysLeft);

            // Places the dialog at the hero's position before it is shown.
            _interactiveDialog.transform.position = HeroMerchant.Instance.transform.position;
            Debug.LogFormat("  interactive dialog {0}", (!_interactiveDialog) ? "is NULL" : "show");
            _interactiveDialog.ShowDialog();
        }
    }

    public override void Enable()
    {
        base.Enable();

        HeroMerchant.Instance.heroMerchantController.ForbidMovement();

        // Slides the side panel out by 1.5 times its width and the buttons by their height;
        // Disable slides both back to 0.
        sidePanel.DOAnchorPosX(sidePanel.sizeDelta.x * 1.5f, 0.2f)
            .SetUpdate(true);

        buttons.DOAnchorPosY(buttons.sizeDelta.y, 0.2f)
            .SetUpdate(true);

        // Input is accepted only after the 0.2 second slide. The delay uses unscaled time because
        // the game is paused right after.
        DOVirtual.DelayedCall(0.2f, () =>
        {
            receiveInput = true;
        }, true);

        GameManager.Instance.PauseGame(0f);
    }

    public override void Disable()
    {
        base.Disable();

        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        
        receiveInput = false;

        // Stops any tweens targeting the quest target image.
        imageQuestTarget.DOKill(false);

        sidePanel.DOAnchorPosX(0f, 0.2f)
            .SetUpdate(true);

        buttons.DOAnchorPosY(0f, 0.2f)
            .SetUpdate(true);

        imageFulfilled.DOFade(1f, 0f)
            .SetDelay(0.2f)
            .SetUpdate(true);

        // An open dialog is finished and hidden so it does not outlive the panel.
        if (_interactiveDialog.IsAnimating())
        {
            _interactiveDialog.CompleteAnimation();
        }

        if (_interactiveDialog.IsWaitingForResponse)
        {
            _interactiveDialog.HideDialog(null);
        }

        GameManager.Instance.UnpauseGame();
    }

    /// <summary>
    /// Xbox controller button Start/Y mapping
    /// </summary>
    public override bool OnYButtonPressed()
    {
        // Y and B behave alike: while the stamp plays, a press skips to its end; otherwise it
        // cancels the quest.
        if (base.OnYButtonPressed())
        {
            if (_sequenceFulfilled.IsPlaying())
            {
                _sequenceFulfilled.Complete();
            }
            else
            {
                OnQuestCancel();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Xbox controller button B mapping
    /// </summary>
    public override bool OnBButtonPressed()
    {
        if (base.OnBButtonPressed())
        {
            if (_sequenceFulfilled.IsPlaying())
            {
                _sequenceFulfilled.Complete();
            }
            else
            {
                OnQuestCancel();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Xbox controller button A mapping
    /// </summary>
    public override bool OnAButtonReleased()
    {
        // A skips the stamp animation. For a returned quest, A confirms the transaction and closes
        // the panel; for a new quest, A is left to the dialog.
        if (base.OnAButtonReleased())
        {
            if (_sequenceFulfilled.IsPlaying())
            {
                _sequenceFulfilled.Complete();
            }
            else if (_questVisitorMind.hasReturnedForQuest)
            {
                _questVisitor.SendAgentMessage(new QuestTransactionComplete(true));
                Disable();
            }

            return true;
        }

        return false;
    }

    private void PlayFailedAnimation()
    {
        int currentGamePlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
        // Item quests resolve by target; when that fails, the killQuestTarget name is tried.
        ItemMaster target = ItemDatabase.GetItemByName(_quest.target, currentGamePlusLevel);
        if (target == null)
        {
            // Kill quest
            target = ItemDatabase.GetItemByName(_quest.killQuestTarget, currentGamePlusLevel);
        }

        if (target != null)
        {
            // Removes every unit of the target that the shop holds.
            ShopManager.Instance.RemoveItems(target, ShopManager.Instance.GetItemCount(target));
        }
    }

    private void PlayFulfilledAnimation()
    {
        int currentGamePlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
        ItemMaster target = ItemDatabase.GetItemByName(_quest.target, currentGamePlusLevel);
        if (target == null)
        {
            // Kill quest
            target = ItemDatabase.GetItemByName(_quest.killQuestTarget, currentGamePlusLevel);
        }

        // Spawns the delivered stack next to the visitor and draws it over the visitor's sprite.
        ItemStack itemStack = ItemStack.Create(target, _quest.quantity);
        itemStack.transform.parent = _questVisitor.transform.parent;
        itemStack.transform.Reset();

        itemStack.depthOrderer.SetOver(_questVisitor.GetComponent<VisitorAnimations>().depthOrderer);

        // Rewinds the stamp sequence to the start and plays it.
        _sequenceFulfilled.Goto(0, true);

        var gamePlusLutIncreaser = 0.0f;

        var gs = GameManager.Instance.currentGameSlot;
        var isPreDlcNG = (gs.gameType == GameSlot.GameType.NewGamePlus && !gs.wasDlcCompleted);
        var isPostDlcNGP = (gs.gameType == GameSlot.GameType.NewGamePlus && gs.wasDlcCompleted);

        if (isPreDlcNG)
        {
            gamePlusLutIncreaser = Constants.GetFloat("ngpItemsValueFactor");
        }

        if (isPostDlcNGP)
        {
            gamePlusLutIncreaser = Constants.GetFloat("ngpPostDLCItemsValueFactor");
        }

        // Outside New Game Plus the reward is unscaled. In New Game Plus one of the two flags is
        // always true, so one of the two factors is used.
        var gamePlusLutIncreaserFactor = (GameManager.Instance.currentGameSlot.gameType != GameSlot.GameType.NewGamePlus) ? 1.0f : gamePlusLutIncreaser;

        // The cast truncates, e.g. a reward of 10 with factor 1.25 pays 12 gold.
        var reward = (int) ((_quest.reward * gamePlusLutIncreaserFactor));

        HeroMerchant.Instance.addGold(reward);

        HeroStatistics.Instance.RegisterQuestReward(_quest, target, reward);
    }

    private void OnLocalize()
    {
        // Substitutes placeholders straight into the translated string. This is skipped until
        // SetQuestInfo has set lastQuest.
        if(Localize.MainTranslation != null && lastQuest != null)
        {
            Localize.MainTranslation = Localize.MainTranslation.Replace("{[ITEMS_NUM]}", lastQuest.quantity.ToString("0."));

            int currentGamePlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
            ItemMaster item = ItemDatabase.GetItemByName(lastQuest.target, currentGamePlusLevel);
            if (item != null)
            {
                Localize.MainTranslation = Localize.MainTranslation.Replace("{[ITEM_NAME]}", item.displayName);
            }
            else // kill quest
            {
                // Kill quests fill the enemy count and the localized enemy name instead of an item
                // name.
                Localize.MainTranslation = Localize.MainTranslation.Replace("{[ENEMY_NOTES_NUM]}", lastQuest.quantity.ToString("0."));
                Localize.MainTranslation = Localize.MainTranslation.Replace("{[ENEMY_NAME]}", Localization.Get("QUESTS/" + lastQuest.killQuestTargetKey));
            }

            ActiveQuest activeQuest = _questVisitorMind.ActiveQuest;

            if(activeQuest != null)
            {
                string daysRemaining = activeQuest.quest.daysToComplete.ToString("0.");
                Localize.MainTranslation = Localize.MainTranslation.Replace("{[DAYS_REMAINING]}", daysRemaining);
            }
            else
            {
                // Adding and then subtracting TotalDays leaves daysToComplete, e.g. 5 gives "5".
                int daysRemaining = MoonlighterCalendar.TotalDays + lastQuest.daysToComplete;
                string daysLeft = (daysRemaining - MoonlighterCalendar.TotalDays).ToString("0.");
                Localize.MainTranslation = Localize.MainTranslation.Replace("{[DAYS_REMAINING]}", daysLeft);
            }

            // Turns escape sequences such as \n in the translation into real characters.
            Localize.MainTranslation = Regex.Unescape(Localize.MainTranslation);
        }
    }

    private Quest lastQuest = null;

    private void SetQuestInfo(Quest quest, bool isMale)
    {
        // Kept for OnLocalize, which runs later when the translation refreshes.
        lastQuest = quest;

        // A quantity of 5 shows as "5x".
        textQuestQuantity.text = string.Format("{0:#.}x", quest.quantity);
        _descriptionParams.SetParameterValue("ITEMS_NUM", quest.quantity.ToString("0."), true);

        int currentGamePlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
        // No item by that name marks a kill quest.
        ItemMaster questTarget = ItemDatabase.GetItemByName(quest.target, currentGamePlusLevel);
        if (questTarget != null)
        {
            _descriptionParams.SetParameterValue("ITEM_NAME", questTarget.displayName, true);

            Sprite sprite = ItemDatabase.GetSprite(questTarget);

            imageQuestTarget.sprite = sprite;
            imageQuestTarget.SetNativeSize();

            textQuestTargetName.SetTerm(questTarget.nameKey);

            imageQuestTarget.DOFade(1.0f, 0.0f);
        }
        else
        {
            // kill enemy quest
            ItemMaster.Culture culture = (ItemMaster.Culture)((int)quest.culture + 1);

            string questName = quest.target;
            SpriteAnimationData spriteAnimationData = EnemiesPrefabRegister.GetEnemyAnimation(culture, questName);

            if (spriteAnimationData != null)
            {
                // The first frame sets the image size, then the enemy animation loops
                // indefinitely.
                imageQuestTarget.sprite = spriteAnimationData.sprites[0];
                imageQuestTarget.SetNativeSize();
                spriteAnimationData.PlayOnImage(imageQuestTarget).SetLoops(-1);
            }
            
            textQuestTargetName.SetTerm("QUESTS/" + quest.killQuestTargetKey);

            _targetNameParams.SetParameterValue("ENEMY_NAME", Localization.Get("QUESTS/" + quest.killQuestTargetKey), true);
            _descriptionParams.SetParameterValue("ENEMY_NOTES_NUM", quest.quantity.ToString("0."), true);
            _descriptionParams.SetParameterValue("ENEMY_NAME", Localization.Get("QUESTS/" + quest.killQuestTargetKey), true);
        }

        // "GENDER" inside the description key is replaced by the visitor's gender, e.g. "X_GENDER"
        // becomes "QUESTS/X_MALE" for a male visitor.
        textQuestDescription.SetTerm("QUESTS/" + quest.description.Replace("GENDER", (!isMale) ? "FEMALE" : "MALE"));

        imageQuestTarget.DOFade(1.0f, 0.0f);

        var gamePlusLutIncreaser = 0.0f;

        var gs = GameManager.Instance.currentGameSlot;
        var isPreDlcNG = (gs.gameType == GameSlot.GameType.NewGamePlus && !gs.wasDlcCompleted);
        var isPostDlcNGP = (gs.gameType == GameSlot.GameType.NewGamePlus && gs.wasDlcCompleted);

        if (isPreDlcNG)
        {
            gamePlusLutIncreaser = Constants.GetFloat("ngpItemsValueFactor");
        }

        if (isPostDlcNGP)
        {
            gamePlusLutIncreaser = Constants.GetFloat("ngpPostDLCItemsValueFactor");
        }

        var gamePlusLutIncreaserFactor = (GameManager.Instance.currentGameSlot.gameType != GameSlot.GameType.NewGamePlus) ? 1.0f : gamePlusLutIncreaser;
        // Shows the same scaled reward that PlayFulfilledAnimation pays.
        textReward.text = (quest.reward * gamePlusLutIncreaserFactor).ToString("0.");

        ActiveQuest activeQuest = _questVisitorMind.ActiveQuest;

        if(activeQuest != null)
        {
            // A returned quest is judged against the shop's current stock; Enable relies on this
            // result.
            activeQuest.failed = !IsQuestFullfilled(activeQuest);

            string daysRemaining = activeQuest.quest.daysToComplete.ToString("0.");

            _descriptionParams.SetParameterValue("DAYS_REMAINING", daysRemaining, true);
        }
        else
        {
            // The return day starts at today plus daysToComplete. A positive shop delay adds one
            // day, then the day moves forward until no other quest occupies it.
            int dayEstimated = MoonlighterCalendar.TotalDays + quest.daysToComplete;

            int delay = (int)ShopManager.Instance.shopStats["delay"];
            if (delay > 0)
            {
                dayEstimated++; // add an extra to assure it returns after minimum x days
            }

            // Check available quest day
            if (HeroMerchant.Instance)
            {
                while (!HeroMerchant.Instance.IsDayFreeOfQuests(dayEstimated))
                {
                    dayEstimated++;
                }
            }

            // The day number is taken within the current month's length, e.g. day 33 with 30 days
            // per month shows as 4.
            int estimatedDate = dayEstimated % MoonlighterCalendar.DaysPerMonth(MoonlighterCalendar.Month) + 1;

            string estDayString = estimatedDate.ToString("0.");
            // Counts from today, so the extra delay and occupied days are included.
            string daysLeft = (dayEstimated - MoonlighterCalendar.TotalDays).ToString("0.");

            _estimatedDayParams.SetParameterValue("ESTIMATED_DAY", estDayString, true);
            _daysRemainingParams.SetParameterValue("DAYS_REMAINING", daysLeft, true);
            _descriptionParams.SetParameterValue("DAYS_REMAINING", daysLeft, true);
        }
    }

    /// <summary>
    /// Both dialog answers report to the visitor and close this panel through GUIManager.
    /// </summary>
    private void OnQuestAccept()
    {
        _questVisitor.SendAgentMessage(new QuestTransactionComplete(true));
        GUIManager.Instance.DisableCurrentPanel();
    }

    private void OnQuestCancel()
    {
        _questVisitor.SendAgentMessage(new QuestTransactionComplete(false));
        GUIManager.Instance.DisableCurrentPanel();
    }

    /// <summary>
    /// Fulfilled when the shop holds at least the quest quantity of the target. Returns false when
    /// neither the target nor the kill target name resolves.
    /// </summary>
    public bool IsQuestFullfilled(ActiveQuest activeQuest)
    {
        Quest quest = activeQuest.quest;

        int currentGamePlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
        ItemMaster target = ItemDatabase.GetItemByName(quest.target, currentGamePlusLevel);
        
        if (target == null)
        {
            // Kill quest
            target = ItemDatabase.GetItemByName(quest.killQuestTarget, currentGamePlusLevel);
        }

        if (target != null)
        {
            int count = ShopManager.Instance.GetItemCount(target);
            return count >= quest.quantity;
        }
        return false;
    }
}
