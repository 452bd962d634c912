/*
 * Fills the calendar's side panel for the selected day: the quest giver animation, the target item
 * or enemy, a localized description, the status and the reward. Awake must run first, because it
 * sets up the description's Localize component and routes its callback to OnLocalize. Init then
 * shows a day with a quest through SetQuest, or clears everything through SetVoid. SetQuest stores
 * the quest in lastQuest before it sets the description term, and OnLocalize reads that field to
 * fill the placeholders in the translated text.
 */
using System;
using System.Text.RegularExpressions;
using EvsaLin.Languages.I2;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown when a calendar day is selected
/// </summary>
public class DayInfoPanel : MonoBehaviour
{
    [Header("Day Info")]
    public Sprite spriteSuccess;
    public Sprite spriteFail;
    public Sprite spriteEmpty;
    [Space]
    public SpriteAnimationDataCollection questGiverAnimations;

    [Space]
    [Header("References")]
    public Text textTitle;
    public Image imageQuestGiver;
    public Text textQuestQuantity;
    public Image imageQuestTarget;
    public Text textQuestTargetName;
    public Text textQuestDescription;
    public Image imageStatus;
    public Text textStatus;
    public Text textReward;

    /// <summary>
    /// Lives on textQuestDescription; its term changes in SetQuest, and each translation it
    /// produces passes through OnLocalize.
    /// </summary>
    private Localize _description;
    /// <summary>
    /// Gets its parameters from ActiveQuest.SetQuestDescriptionParams while the quest is still
    /// running.
    /// </summary>
    private LocalizationParamsManager _descriptionParams;

    /// <summary>
    /// Used by OnLocalize, so it must be set before the description term changes.
    /// </summary>
    private Quest lastQuest;

    // =======================================================================
    private void Awake()
    {
        // GetOrAddComponent lets the description text work whether or not the Localize components
        // already exist on it.
        _description = this.textQuestDescription.GetOrAddComponent<Localize>();
        _descriptionParams = this.textQuestDescription.GetOrAddComponent<LocalizationParamsManager>();

        // The callback is looked up by method name, so renaming OnLocalize without changing this
        // string stops the placeholder substitution.
        _description.LocalizeCallBack.Target = this;
        _description.LocalizeCallBack.MethodName = "OnLocalize";
    }

    // =======================================================================
    public void Init(DayInventorySlotGUI day)
    {
        // A day with no quest gets an empty title and a cleared panel.
        if (day.ActiveQuest == null)
        {
            // No more infos on this day
            this.textTitle.text = string.Empty;
            this.SetVoid();
        }
        else
        {
            // For languages with joined words the number comes first with no space, e.g. day 5
            // gives "5" plus the term; otherwise the term, a space, then "5".
            if (LocalizationManager.HasJoinedWords)
            {
                this.textTitle.text = day.DayNumber.ToString("0.") + Localization.Get("GUI/QUEST_DAY");
            }
            else
            {
                this.textTitle.text = Localization.Get("GUI/QUEST_DAY") + " " + day.DayNumber.ToString("0.");
            }

            this.SetQuest(day.ActiveQuest);
        }
    }

    // =======================================================================
    private void SetQuest(ActiveQuest activeQuest)
    {
        lastQuest = activeQuest.quest;

        // Quest Giver
        this.imageQuestGiver.DOKill();
        SpriteAnimationData anim;
        if (questGiverAnimations.TryGetValue(activeQuest.giverVisitorPrefabName, out anim))
        {
            // SetLoops(-1) loops forever, until the next DOKill on this image.
            anim.PlayOnImage(this.imageQuestGiver).SetLoops(-1);
            this.imageQuestGiver.DOFade(1, 0);
        }
        else
        {
            Debug.LogErrorFormat("Quest vistior {0} does not have animation", activeQuest.giverVisitorPrefabName);
            this.imageQuestGiver.sprite = this.spriteEmpty;
            this.imageQuestGiver.DOFade(0, 0);
        }
        

        // Item or Enemy
        this.textQuestQuantity.text = string.Format("{0:#.}x", activeQuest.quest.quantity);
        this.imageQuestTarget.DOKill();
        // A null sprite means the target is not a known item, so the else branch treats it as an
        // enemy.
        Sprite s = ItemDatabase.GetSprite(ItemDatabase.GetItemByName(activeQuest.quest.target));
        if (s != null)
        {
            this.imageQuestTarget.sprite = s;
            this.imageQuestTarget.SetNativeSize();
            this.textQuestTargetName.text = ItemDatabase.GetItemByName(activeQuest.quest.target).displayName;
            this.imageQuestTarget.DOFade(1, 0);
        }
        else
        {
            // The quest's culture value is one step behind ItemMaster.Culture, so it is shifted by
            // one; e.g. quest culture 0 looks up Culture 1.
            ItemMaster.Culture culture = (ItemMaster.Culture)((int)activeQuest.quest.culture + 1);
            string target = activeQuest.quest.target;
            SpriteAnimationData enemyAnimation = EnemiesPrefabRegister.GetEnemyAnimation(culture, target);
            if (enemyAnimation != null)
            {
                // The first frame is set and sized before the animation starts, so the image has
                // the frame's native size from the start.
                this.imageQuestTarget.sprite = enemyAnimation.sprites[0];
                this.imageQuestTarget.SetNativeSize();
                enemyAnimation.PlayOnImage(this.imageQuestTarget).SetLoops(-1);
            }
            this.textQuestTargetName.text = Localization.Get("QUESTS/" + activeQuest.quest.killQuestTargetKey);
            this.imageQuestTarget.DOFade(1, 0);
        }

        // Description
        string gender = activeQuest.giverVisitorIsMale ? "MALE" : "FEMALE";
        // Only a quest whose completeDay is today or later shows its description with parameters;
        // e.g. completeDay 40 with TotalDays 38 gives 2. A past day shows the failed or completed
        // status term instead.
        if((activeQuest.completeDay - MoonlighterCalendar.TotalDays) >= 0)
        {
            this._description.SetTerm("QUESTS/" + activeQuest.quest.description.Replace("GENDER", gender));
            ActiveQuest.SetQuestDescriptionParams(activeQuest, _descriptionParams);
        }
        else
        {
            this._description.SetTerm("GUI/" + (activeQuest.failed ? "QUEST_STATUS_FAILED" : "QUEST_STATUS_COMPLETED"));
        }

        // Quest Status
        if (activeQuest.completed)
        {
            this.imageStatus.sprite = activeQuest.failed ? this.spriteFail : this.spriteSuccess;
            this.imageStatus.DOFade(1, 0);
            string text = Localization.Get("GUI/" + (activeQuest.failed ? "QUEST_STATUS_FAILED" : "QUEST_STATUS_COMPLETED"));
            this.textStatus.text = text;
        }
        else
        {
            this.imageStatus.sprite = this.spriteEmpty;
            // A difference of 1 or less picks the singular term; e.g. 3 days left uses
            // QUEST_REMAINING_DAYS, and "3" replaces {[DAYS_REMAINING]}.
            string remainingDaysText = Localization.Get("GUI/" + ((activeQuest.completeDay - MoonlighterCalendar.TotalDays <= 1) ? "QUEST_REMAINING_DAY" : "QUEST_REMAINING_DAYS"));
            // Adding String.Empty turns the day difference into a string for Replace.
            remainingDaysText = remainingDaysText.Replace("{[DAYS_REMAINING]}", (activeQuest.completeDay - MoonlighterCalendar.TotalDays) + String.Empty);
            this.textStatus.text = remainingDaysText;
        }

        // Reward
        float worldFactor = 0f;
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;
        bool newGamePlus = gameSlot.gameType == GameSlot.GameType.NewGamePlus && !gameSlot.wasDlcCompleted;
        bool postDlcGamePlus = gameSlot.gameType == GameSlot.GameType.NewGamePlus && gameSlot.wasDlcCompleted;

        if (newGamePlus) worldFactor = Constants.GetFloat("ngpItemsValueFactor");
        if (postDlcGamePlus) worldFactor = Constants.GetFloat("ngpPostDLCItemsValueFactor");

        float itemFactor = GameManager.Instance.currentGameSlot.gameType != GameSlot.GameType.NewGamePlus ? 1f : worldFactor;
        // The "0." format rounds to a whole number; e.g. a reward of 100 with factor 1.5 shows
        // "150".
        this.textReward.text = (activeQuest.quest.reward * itemFactor).ToString("0.");
    }

    /// <summary>
    /// Kills each image's tweens before fading it to zero at once, so a looping animation can't
    /// bring it back.
    /// </summary>
    private void SetVoid()
    {
        this.imageQuestGiver.sprite = this.spriteEmpty;
        this.imageQuestGiver.DOKill();
        this.imageQuestGiver.DOFade(0, 0);
        this.textQuestQuantity.text = string.Empty;
        this.imageQuestTarget.sprite = this.spriteEmpty;
        this.imageQuestTarget.DOKill();
        this.imageQuestTarget.DOFade(0, 0);
        this.textQuestTargetName.text = string.Empty;
        this.textQuestDescription.text = string.Empty;
        this.imageStatus.sprite = this.spriteEmpty;
        this.imageStatus.DOKill();
        this.imageStatus.DOFade(0, 0);
        this.textStatus.text = string.Empty;
        this.textReward.text = string.Empty;
    }

    /// <summary>
    /// Substitutes the quest's values into the translation I2 just produced, before it is shown.
    /// </summary>
    private void OnLocalize()
    {
        // Empty translations are skipped, so lastQuest is only read when there is text to fill.
        if (!string.IsNullOrEmpty(Localize.MainTranslation))
        {
            // Qantity
            Localize.MainTranslation = Localize.MainTranslation.Replace("{[ITEMS_NUM]}", lastQuest.quantity.ToString("0."));

            // Item or enemy name
            ItemMaster itemByName = ItemDatabase.GetItemByName(lastQuest.target);
            // Items fill {[ITEM_NAME]}; any other target is treated as an enemy and fills the
            // enemy count and name placeholders.
            if (itemByName != null)
            {
                Localize.MainTranslation = Localize.MainTranslation.Replace("{[ITEM_NAME]}", itemByName.displayName);
            }
            else
            {
                Localize.MainTranslation = Localize.MainTranslation.Replace("{[ENEMY_NOTES_NUM]}", lastQuest.quantity.ToString("0."));
                Localize.MainTranslation = Localize.MainTranslation.Replace("{[ENEMY_NAME]}", Localization.Get("QUESTS/" + lastQuest.killQuestTargetKey));
            }

            // Regex.Unescape turns escape sequences left in the translated text, such as \n, into
            // real characters.
            Localize.MainTranslation = Regex.Unescape(Localize.MainTranslation);
        }
    }
}
