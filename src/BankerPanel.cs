/*
 * Runs a banker screen in one of two modes picked by Init. In investing mode, prize buttons dial
 * an amount that, once confirmed, leaves the hero's gold and is stored in the save slot with
 * today's day number. In gathering mode, that stored amount is paid back scaled by today's
 * interest and the slot is marked gathered. Daily interest comes from Perlin noise over the slot
 * seed and day, and the whole calendar week is recomputed on every call. Enable must run before
 * Init, because Enable caches the day widgets that Init paints. The A and B handlers share one
 * confirmation panel through its accept and cancel callbacks.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin;
using EvsaLin.Languages.I2;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BankerPanel : InventoryPanel
{
    #region Serialized fields

    /// <summary>
    /// Instantiated once in Awake as the panel's last child, so it draws over the other widgets,
    /// then moved to the configured anchored position and hidden.
    /// </summary>
    [Header("- Banker")]
    public GameObject shoperConfirmationPanelPrefab;
    public Vector2 shoperConfirmationPanelInitialPos;

    [Header("Week")]
    public RectTransform daysParent;
    /// <summary>
    /// The current-day colour goes on slot 0 in both week layouts, and also on slot 7 when
    /// gathering; every other slot gets the normal colour.
    /// </summary>
    public Color colorCurrentDay;
    public Color colorNormalDay;
    /// <summary>
    /// In gathering mode, past days use the bad or good sprite by the sign of their interest and
    /// today uses spriteToday. Future days and the blank current-day box use spriteNotToday.
    /// </summary>
    public Sprite spritePastBad;
    public Sprite spritePastGood;
    public Sprite spriteToday;
    public Sprite spriteNotToday;
    /// <summary>
    /// Each handler's add and subtract events change the amount being invested. The last handler in
    /// the list receives selection focus whenever an investment is offered or cancelled.
    /// </summary>
    public List<ButtonPrizeHandler> buttonPrizeHandlers;
    /// <summary>
    /// Each selector gets spriteSelector when its mode is offered, and Disable clears both
    /// overrides so only the next mode's selector shows.
    /// </summary>
    public Image imageInvestmentSelector;
    public Image imageGatherSelector;
    public Sprite spriteSelector;

    [Header("Gather")]
    public Text textCurrentGold;
    /// <summary>
    /// Holds the amount padded to ten digits, with the leading zeros wrapped in a colour tag; see
    /// SetLabelNumber.
    /// </summary>
    public Text textInvestedGold;
    /// <summary>
    /// Shown while gathering, when the amount is fixed from the save, and hidden while investing.
    /// </summary>
    public Image imageLock;
    public GameObject total;
    public Text textTotal;
    /// <summary>
    /// A separate box for today, outside daysParent, that is read with the full set of widgets.
    /// </summary>
    public Transform currentDayTransform;

    [Header("I2")]
    public string I2KeyInvestmentConfirmation;
    public string I2KeyMinimumInvestment;
    public string I2KeyInvestmentAccepted;
    public string I2KeyGatherInfo;
    public string I2KeyGatherAccepted;
    public string I2KeyGatherCancel;

    #endregion Serialized fields

    #region Auxiliary types

    /// <summary>
    /// Cached widgets of one day box. The first and last boxes under daysParent are read as Sunday
    /// boxes and only get textMonth, textDay and imageDayBase; their other fields stay null.
    /// textMonth is null whenever the box has no month child.
    /// </summary>
    [Serializable]
    private class DayReferences
    {
        public Text textMonth;
        public Text textDay;
        public Image imageDay;
        public Image imageDayBase;
        public GameObject percentageParent;
        public Image imagePercentageArrow;
        public Text textPercentage;
        public Image imageQuestionMark;
    }

    #endregion Auxiliary types

    #region Private attributes

    private ShoperConfirmationPanel _shoperConfirmationPanel;

    /// <summary>
    /// While investing, this is the amount being dialled, clamped between zero and current gold.
    /// While gathering, it is the principal loaded from the save. Enable resets it to zero.
    /// </summary>
    private int _moneyToInvest;
    private float _investmentProfit;
    /// <summary>
    /// Caps used by GetWeekInterest: once three days of one sign have been counted in a week, a
    /// later day of that sign has its interest sign flipped.
    /// </summary>
    private const int MAX_GOOD_DAYS = 3;
    private const int MAX_BAD_DAYS = 3;
    /// <summary>
    /// Eight boxes, filled in the sibling order of daysParent; indices 0 and 7 are the Sunday
    /// boxes.
    /// </summary>
    private DayReferences[] _dayReferences = new DayReferences[7 + 1];
    /// <summary>
    /// Makes InitDayReferences run its child lookups only on its first call.
    /// </summary>
    private bool _initDayRefs;
    private DayReferences _currentDayReferences;

    /// <summary>
    /// Mode set by Init and read by both button handlers to pick the investment or the gather path.
    /// </summary>
    private bool investment;

    #endregion Private attributes

    #region Unity lifecycle 

    protected override void Awake()
    {
        base.Awake();

        // Created here rather than in Enable, so one instance, with whatever callbacks it was last
        // given, lasts across every opening of the panel.
        _shoperConfirmationPanel = gameObject.AddChild(shoperConfirmationPanelPrefab).GetComponent<ShoperConfirmationPanel>();
        _shoperConfirmationPanel.transform.SetAsLastSibling();
        _shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
        _shoperConfirmationPanel.Hide();

        // Subscribed once in Awake so that repeated Enable calls do not stack duplicate handlers.
        for (int i = 0; i < buttonPrizeHandlers.Count; ++i)
        {
            buttonPrizeHandlers[i].OnAdd += AddMoney;
            buttonPrizeHandlers[i].OnSubtract += SubtractMoney;
        }

    }

    #endregion Unity lifecycle

    #region Public methods

    /// <summary>
    /// Paints the week for the chosen mode. It reads _dayReferences and _currentDayReferences, so
    /// Enable must already have filled them.
    /// </summary>
    public void Init(bool investment)
    {
        this.investment = investment;
        
        if (investment)
        {
            OfferInvestment();
        }
        else
        {
            OfferGatherBenefits();
        }
    }

    public override void Enable()
    {
        // Must come first so that the Init call after Enable finds the cached day widgets.
        InitDayReferences();

        HUDManager.Instance.HideAllHUDSExceptMoney();
        MasterAudio.PlaySound("banker_open_gui");
        _shoperConfirmationPanel.Hide();

        _moneyToInvest = 0;

        // The "0." format shows gold as a whole number, for example 123.6 as "124".
        textCurrentGold.text = HeroMerchant.Instance.heroMerchantStats.gold.Value.ToString("0.");
        // With a zero amount the label shows ten zeros, all inside the colour tag.
        SetLabelNumber(0);
        base.Enable();

        foreach (var button in buttonPrizeHandlers)
        {
            button.Enable();
        }
    }

    public override void Disable()
    {
        base.Disable();
        _shoperConfirmationPanel.Hide();

        foreach (var button in buttonPrizeHandlers)
        {
            button.Disable();
        }

        // Gives movement and the full HUD back, undoing what Enable hid.
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HUDManager.Instance.ShowAll();

        imageInvestmentSelector.overrideSprite = null;
        imageGatherSelector.overrideSprite = null;
    }

    public override bool OnAButtonPressed(bool repeated = false)
    {
        // Acts only when the base panel accepts the press and it is not a held repeat, so holding
        // A cannot reopen a prompt the same press just closed.
        if (base.OnAButtonPressed(repeated) == true && repeated == false)
        {
            if (investment)
            {
                // Rejects an empty amount or one above current gold with the error sound.
                // AddMoney's clamp normally prevents the second case, but gold can change while
                // the panel is open.
                if (_moneyToInvest == 0 || _moneyToInvest > HeroMerchant.Instance.heroMerchantStats.gold.Value)
                {
                    PlayOperationInvalidSound();
                }
                else if (_shoperConfirmationPanel.IsActive() == false)
                {
                    // An amount under the configured minimum only gets an informational prompt and
                    // no callbacks. For example, with a minimum of 100, dialling 50 shows the
                    // minimum message.
                    if (_moneyToInvest < Constants.GetFloat("bankerMinimumInvestment"))
                    {
                        _shoperConfirmationPanel.Show(I2KeyMinimumInvestment, false, new KeyValuePair<string, string>("MINIMUM_INVESTMENT", Constants.GetFloat("bankerMinimumInvestment").ToString("0.")));
                    }
                    else
                    {
                        _shoperConfirmationPanel.Show(I2KeyInvestmentConfirmation, true, new KeyValuePair<string, string>("MONEY_INVESTED", _moneyToInvest.ToString("0.")));
                        _shoperConfirmationPanel.SetAcceptCallback(OnAcceptInvestment);
                        _shoperConfirmationPanel.SetCancelCallback(OnCancelInvestment);
                    }
                }
                else if(_shoperConfirmationPanel.IsActive() == true && _shoperConfirmationPanel.IsWaitingForUserInput() == false)
                {
                    // Reached when the prompt is showing but IsWaitingForUserInput reports false,
                    // as after the accepted or cancelled messages. The screen closes only if
                    // dayAccepted equals today, which OnAcceptInvestment sets.
                    _shoperConfirmationPanel.Hide();
                    if (GameManager.Instance.currentGameSlot.bankerSaveInfo.dayAccepted == MoonlighterCalendar.TotalDays)
                    {
                        GUIManager.Instance.DisableCurrentPanel();
                    }
                }
            }
            else
            {
                if (_shoperConfirmationPanel.IsActive() == false)
                {
                    // The prompt quotes the same payout that OnAcceptGather will pay, because both
                    // call GetMoneyForToday with the same save data.
                    _shoperConfirmationPanel.Show(I2KeyGatherInfo, true, new KeyValuePair<string, string>("INVESTMENT_PROFIT", GetMoneyForToday().ToString("0.")));
                    _shoperConfirmationPanel.SetAcceptCallback(OnAcceptGather);
                    _shoperConfirmationPanel.SetCancelCallback(OnCancelGather);
                }
                else if (_shoperConfirmationPanel.IsActive() == true && _shoperConfirmationPanel.IsWaitingForUserInput() == false)
                {
                    _shoperConfirmationPanel.Hide();
                    // Closes the whole screen only after OnAcceptGather has set gathered. After a
                    // cancel, the screen stays open.
                    if (GameManager.Instance.currentGameSlot.bankerSaveInfo.gathered)
                    {
                        GUIManager.Instance.DisableCurrentPanel();
                    }
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Principal times one plus today's interest, rounded up. For example, 1000 at 0.07 gives 1070,
    /// and 999 at -0.05 gives ceil(949.05) = 950.
    /// </summary>
    private int GetMoneyForToday()
    {
        return Mathf.CeilToInt(_moneyToInvest * (1 + GetInterestForToday(GameManager.Instance.currentGameSlot.seed)));
    }

    public override bool OnBButtonPressed()
    {
        if (_shoperConfirmationPanel.IsActive())
        {
            if (investment)
            {
                // Once today's investment is recorded, B falls through to the base handling.
                // Otherwise B cancels the open prompt.
                if (GameManager.Instance.currentGameSlot.bankerSaveInfo.dayAccepted == MoonlighterCalendar.TotalDays)
                {
                    return base.OnBButtonPressed();
                }

                OnCancelInvestment();
            }
            else
            {
                if (GameManager.Instance.currentGameSlot.bankerSaveInfo.gathered)
                {
                    return base.OnBButtonPressed();
                }

                OnCancelGather();
            }
        }
        else
        {
            // With no prompt open, B closes the screen and returns false.
            GUIManager.Instance.DisableCurrentPanel();
            return false;
        }

        return true;
    }

    #endregion Public methods

    #region Private methods
    
    private void PlayOperationInvalidSound()
    {
        MasterAudio.PlaySound("gui_selector_error");
    }

    private void OfferGatherBenefits()
    {
        InitWeekAsGatherBenefits();

        // The principal comes from the save, not from the prize buttons, and imageLock is shown to
        // match.
        _moneyToInvest = GameManager.Instance.currentGameSlot.bankerSaveInfo.moneyInvested;

        var interest = GetInterestForToday(GameManager.Instance.currentGameSlot.seed);
        var isNegative = interest < 0;

        _currentDayReferences.textDay.text = (MoonlighterCalendar.Day + 1).ToString("0.");
        _currentDayReferences.percentageParent.SetActive(true);
        // Negative interest turns the arrow by 180 degrees, and the label shows the absolute
        // percentage. For example, -0.05 shows "5" with the arrow pointing down.
        _currentDayReferences.imagePercentageArrow.transform.localRotation = Quaternion.Euler(0, 0, isNegative ? -180 : 0);
        _currentDayReferences.textPercentage.text = (Mathf.Abs(interest)*100f).ToString("0.");
        _currentDayReferences.imageQuestionMark.enabled = false;
        _currentDayReferences.imageDay.overrideSprite = spriteToday;

        total.SetActive(true);
        textTotal.text = GetMoneyForToday().ToString("0.");

        SetLabelNumber(_moneyToInvest);
        imageLock.enabled = true;
        imageGatherSelector.overrideSprite = spriteSelector;
    }

    /// <summary>
    /// Box i shows day dayAccepted + i. Boxes 1 to 6 show the interest stored at index i - 1 of the
    /// current calendar week's array. Each box is then judged against today: later days get a
    /// question mark, earlier days get their percentage and a good or bad sprite, and today gets
    /// spriteToday. For example, with the investment accepted on day 10 and today being day 13, box
    /// 3 is today, boxes 1 and 2 are past, and boxes 4 to 6 are unknown.
    /// </summary>
    private void InitWeekAsGatherBenefits()
    {
        int seed = GameManager.Instance.currentGameSlot.seed;
        var weekInterest = GetWeekInterest(seed);

        int firstDayAccepted = GameManager.Instance.currentGameSlot.bankerSaveInfo.dayAccepted;
        int totalDays = MoonlighterCalendar.TotalDays;
        for (int i = 0; i < _dayReferences.Length; ++i)
        {
            var dayReferences = _dayReferences[i];

            int day = firstDayAccepted + i;

            if (dayReferences.textMonth)
            {
                dayReferences.textMonth.text = Localization.Get("GUI/" + MoonlighterCalendar.GetMonthShortName(MoonlighterCalendar.GetMonth(day)));
            }

            dayReferences.textDay.text = (MoonlighterCalendar.GetDay(day) + 1).ToString("0.");

            if (i == 0 || i == 7)
            {
                dayReferences.imageDayBase.color = colorCurrentDay;
            }
            else
            {
                dayReferences.imageDayBase.color = colorNormalDay;

                var interest = weekInterest[i - 1];
                var isNegative = interest < 0;
                if (day > totalDays)
                {
                    dayReferences.percentageParent.SetActive(false);
                    dayReferences.imageQuestionMark.enabled = true;
                    dayReferences.imageDay.overrideSprite = spriteNotToday;
                }
                else if (day < totalDays)
                {
                    dayReferences.percentageParent.SetActive(true);
                    dayReferences.imagePercentageArrow.transform.localRotation = Quaternion.Euler(0, 0, isNegative ? -180 : 0);
                    dayReferences.textPercentage.text = (Mathf.Abs(interest) * 100f).ToString("0.");
                    dayReferences.imageQuestionMark.enabled = false;
                    dayReferences.imageDay.overrideSprite = isNegative ? spritePastBad : spritePastGood;
                }
                else
                {
                    dayReferences.percentageParent.SetActive(true);
                    dayReferences.imagePercentageArrow.transform.localRotation = Quaternion.Euler(0, 0, isNegative ? -180 : 0);
                    dayReferences.textPercentage.text = (Mathf.Abs(interest) * 100f).ToString("0.");
                    dayReferences.imageQuestionMark.enabled = false;
                    dayReferences.imageDay.overrideSprite = spriteToday;
                }
            }
        }

        // Marks daysParent for a layout rebuild a tenth of a second later through a DOTween
        // delayed call, after the new label texts are in place.
        DOVirtual.DelayedCall(0.1f, () => { LayoutRebuilder.MarkLayoutForRebuild(daysParent); });
    }

    private void OfferInvestment()
    {
        var lastShoperButtonPrizeHandler = buttonPrizeHandlers[buttonPrizeHandlers.Count - 1];
        // Puts controller focus on the last prize button, the same one OnCancelInvestment returns
        // focus to.
        lastShoperButtonPrizeHandler.GetComponent<Selectable>().Select();

        _shoperConfirmationPanel.Hide();

        InitWeekAsInvestment();

        imageLock.enabled = false;
        // Today's box is blanked with a dash and a question mark, since no interest is shown
        // before investing.
        _currentDayReferences.textDay.text = "-";
        _currentDayReferences.imageDay.overrideSprite = spriteNotToday;
        _currentDayReferences.percentageParent.SetActive(false);
        _currentDayReferences.imageQuestionMark.enabled = true;

        total.SetActive(false);
        imageInvestmentSelector.overrideSprite = spriteSelector;
    }

    /// <summary>
    /// Box i shows day TotalDays + i, so box 0 is today and the only highlighted box. The later
    /// boxes all get spriteToday and a question mark. The null checks skip the widgets that the
    /// Sunday box at index 7 lacks.
    /// </summary>
    private void InitWeekAsInvestment()
    {
        int totalDays = MoonlighterCalendar.TotalDays;
        for (int i = 0; i < _dayReferences.Length; ++i)
        {
            var dayReferences = _dayReferences[i];

            int day = totalDays + i;
            // The last argument is passed only to the localization helper and changes with
            // HasJoinedWords. Only some slots have a month label.
            if (dayReferences.textMonth)
            {
                dayReferences.textMonth.text = Localization.Get("GUI/" + MoonlighterCalendar.GetMonthShortName(MoonlighterCalendar.GetMonth(day)), I2.Loc.LocalizationManager.HasJoinedWords ? 8 : 10);
            }

            dayReferences.textDay.text = (MoonlighterCalendar.GetDay(day) + 1).ToString("0.");

            if (i == 0)
            {
                dayReferences.imageDayBase.color = colorCurrentDay;
            }
            else
            {
                dayReferences.imageDayBase.color = colorNormalDay;
                if (dayReferences.imageDay)
                {
                    dayReferences.imageDay.overrideSprite = spriteToday;
                }
                if (dayReferences.percentageParent)
                {
                    dayReferences.percentageParent.SetActive(false);
                }
                if (dayReferences.imageQuestionMark)
                {
                    dayReferences.imageQuestionMark.enabled = true;
                }
            }
        }

        DOVirtual.DelayedCall(0.1f, () => { LayoutRebuilder.MarkLayoutForRebuild(daysParent); });
    }

    private void InitWeekAsNotInvested()
    {
        // Steps back to the day before the current seven-day block. For example, TotalDays 17
        // gives 17 / 7 * 7 - 1 = 13.
        int totalDays = MoonlighterCalendar.TotalDays / 7 * 7 - 1; // last sunday
        for (int i = 0; i < _dayReferences.Length; ++i)
        {
            var dayReferences = _dayReferences[i];

            int day = totalDays + i;
            dayReferences.textMonth.text = Localization.Get("GUI/" + MoonlighterCalendar.GetMonthShortName(MoonlighterCalendar.GetMonth(day)));
            dayReferences.textDay.text = MoonlighterCalendar.GetDay(day).ToString("0.");

            if (i == 0 || i == 7)
            {
                dayReferences.imageDayBase.color = colorNormalDay;
            }
            else
            {
                dayReferences.imageDayBase.color = colorNormalDay;
                if (dayReferences.percentageParent)
                {
                    dayReferences.percentageParent.SetActive(false);
                }
                if (dayReferences.imageQuestionMark)
                {
                    dayReferences.imageQuestionMark.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Maps noise at (seed, day * 2.679688) onto the range from minus to plus the bankerVariance
    /// constant, truncating to whole hundredths before the variance is subtracted. For example,
    /// with a variance of 0.1 and noise of 0.73, 14.6 truncates to 0.14, so the result is 0.04.
    /// </summary>
    private float GetInterest(int seed, int day)
    {
        float x = seed;
        float y = day * 2.679688f;
        var perlin = Mathf.PerlinNoise(x, y);
        var a = Mathf.Clamp(perlin, 0f, 1f);
        var variance = Constants.GetFloat("bankerVariance");
        var bankerPercentage = (int)(variance * 2f * a * 100f) / 100f;
        // A result within a hundredth of zero is pushed one hundredth away from it. For example,
        // with a variance of 0.1 and noise of 0.5, the raw 0.10 becomes 0.11 and the function
        // returns 0.01.
        if (Mathf.Abs(variance - bankerPercentage) < 0.01f)
        {
            bankerPercentage += 0.01f * Mathf.Sign(bankerPercentage);
        }
        return bankerPercentage - variance;
    }

    /// <summary>
    /// The week begins at TotalDays - DayOfTheWeek, so every call on the same calendar week yields
    /// the same array for a given seed. That is why the prompt, the total label and the payout
    /// agree.
    /// </summary>
    private float[] GetWeekInterest(int seed)
    {
        var days = new float[MoonlighterCalendar.DaysPerWeek];

        int startingDay = MoonlighterCalendar.TotalDays - MoonlighterCalendar.DayOfTheWeek;

        int goodDaysCount = 0;
        int badDaysCount = 0;
        for (int dayOfTheWeek = 0; dayOfTheWeek < MoonlighterCalendar.DaysPerWeek; ++dayOfTheWeek)
        {
            days[dayOfTheWeek] = GetInterest(seed, startingDay + dayOfTheWeek);

            if ((days[dayOfTheWeek] > 0 && goodDaysCount >= MAX_GOOD_DAYS)
                ||
                (days[dayOfTheWeek] < 0 && badDaysCount >= MAX_BAD_DAYS))
            {
                days[dayOfTheWeek] *= -1.0f;
            }

            // Zero counts as a bad day here, because only strictly positive values count as good.
            if (days[dayOfTheWeek] > 0)
            {
                goodDaysCount++;
            }
            else
            {
                badDaysCount++;
            }

            // Rounds up to whole hundredths after counting. For example, 0.041 becomes 0.05 and
            // -0.043 becomes -0.04.
            days[dayOfTheWeek] = Mathf.CeilToInt(days[dayOfTheWeek] * 100) * 0.01f;
        }

        return days;
    }

    private float GetInterestForToday(int seed)
    {
        var weekInterest = GetWeekInterest(seed);
        return weekInterest[MoonlighterCalendar.DayOfTheWeek];
    }

    private void InitDayReferences()
    {
        if (_initDayRefs)
        {
            return;
        }

        _initDayRefs = true;

        int i = 0;
        // i is incremented before the call, so the first and eighth children are passed as Sunday
        // boxes.
        foreach (Transform child in daysParent)
        {
            _dayReferences[i] = new DayReferences();
            var day = _dayReferences[i];
            i++;
            GetDayReferences((i == 1 || (i == 8)), child, day);
        }

        _currentDayReferences = new DayReferences();
        GetDayReferences(false, currentDayTransform, _currentDayReferences);
    }

    /// <summary>
    /// Looks widgets up by exact child names. The month text is optional, but a missing day base,
    /// day text, or, for non-Sunday boxes, a missing day image, percentage, arrow or question mark
    /// makes the lookup throw.
    /// </summary>
    private static void GetDayReferences(bool isSunday, Transform child, DayReferences day)
    {
        var textMonthTransform = child.Find("Text - Month");
        if (textMonthTransform)
        {
            day.textMonth = textMonthTransform.GetComponent<Text>();
        }

        var dayBase = child.transform.Find("Image - BankerDayBase");
        day.imageDayBase = dayBase.GetComponent<Image>();
        day.textDay = dayBase.Find("Text - Day").GetComponent<Text>();

        if (!isSunday)
        {
            day.imageDay = dayBase.Find("Image - BankerDay").GetComponent<Image>();
            day.percentageParent = dayBase.Find("Percentage").gameObject;
            day.imagePercentageArrow = day.percentageParent.transform.Find("Image - PercentageArrow").GetComponent<Image>();
            day.textPercentage = day.percentageParent.transform.Find("Text - Percentage").GetComponent<Text>();
            day.imageQuestionMark = dayBase.Find("Image - QuestionMark").GetComponent<Image>();
        }
    }

    #region Gather 

    private void OnCancelGather()
    {
        // Replaces the prompt with the cancel message instead of closing it. gathered stays false,
        // so the next A press only hides the message.
        _shoperConfirmationPanel.Show(I2KeyGatherCancel); // acceptable out
    }

    private void OnAcceptGather()
    {
        int finalMoney = GetMoneyForToday();
        HeroMerchant.Instance.addGold(finalMoney);

        var saveInfo = GameManager.Instance.currentGameSlot;
        saveInfo.bankerSaveInfo.gathered = true;
        // Resetting dayAccepted to -1 keeps the investment-mode checks against today from matching
        // a finished investment.
        saveInfo.bankerSaveInfo.dayAccepted = -1;

        _shoperConfirmationPanel.Show(I2KeyGatherAccepted); // acceptable out
        
        // The stat counts only a gather that paid more than the principal. For example, 1000 paid
        // as 1070 counts, but 1000 paid as 950 does not.
        if (finalMoney > _moneyToInvest)
        {
            EvsaLin.Platforms.Platform.Achievements.AddToStatValue("EARN_MONEY_BANKER_NUM", 1);
        }
    }

    #endregion

    #region Investment

    private void OnCancelInvestment()
    {
        // Keeps the dialled amount and only hides the prompt and restores focus.
        var lastShoperButtonPrizeHandler = buttonPrizeHandlers[buttonPrizeHandlers.Count - 1];
        lastShoperButtonPrizeHandler.GetComponent<Selectable>().Select();
        _shoperConfirmationPanel.Hide();
    }

    private void OnAcceptInvestment()
    {
        int totalDays = MoonlighterCalendar.TotalDays;
        var saveInfo = GameManager.Instance.currentGameSlot;
        // Recording today here is what lets later A and B presses close the screen through the
        // dayAccepted == TotalDays checks.
        saveInfo.bankerSaveInfo.dayAccepted = totalDays;
        saveInfo.bankerSaveInfo.moneyInvested = _moneyToInvest;
        saveInfo.bankerSaveInfo.gathered = false;
        HeroMerchant.Instance.addGold(-_moneyToInvest);

        _shoperConfirmationPanel.Show(I2KeyInvestmentAccepted); // acceptable out
    }

    #endregion

    #region Money

    /// <summary>
    /// Strips each &lt;...&gt; tag and parses the digits that remain. For example,
    /// "&lt;color=#32323244&gt;0000000&lt;/color&gt;120" becomes "0000000120", which parses to 120.
    /// Any other leftover text makes int.Parse throw.
    /// </summary>
    private int ParseLabelNumber()
    {
        string finalValue = textInvestedGold.text;
        while (finalValue.Contains("<"))
        {
            int indexStart = finalValue.IndexOf("<");
            int indexEnd = finalValue.IndexOf(">") + 1;
            finalValue = finalValue.Remove(indexStart, indexEnd - indexStart);
        }

        return int.Parse(finalValue);
    }

    /// <summary>
    /// Pads the amount to ten digits and wraps the leading zeros in a colour tag. For example, 120
    /// becomes "&lt;color=#32323244&gt;0000000&lt;/color&gt;120", and 0 puts all ten zeros inside
    /// the tag. Values with ten digits get no tag.
    /// </summary>
    private void SetLabelNumber(int price)
    {
        string zeroPrice = price.ToString("0000000000");
        if (zeroPrice[0] == '0')
        {
            if (price == 0)
            {
                zeroPrice += "</color>";
            }
            else
            {
                for (int i = 1; i < zeroPrice.Length; ++i)
                {
                    if (zeroPrice[i] != '0')
                    {
                        zeroPrice = zeroPrice.Insert(i, "</color>");
                        break;
                    }
                }
            }
            
            textInvestedGold.text = "<color=#32323244>" + zeroPrice;
        }
        else
        {
            textInvestedGold.text = zeroPrice;
        }
    }

    private void AddMoney(int howMany)
    {
        // Caps the amount at the hero's gold, truncated to an int. For example, with 350.7 gold,
        // 300 plus 100 gives 350.
        _moneyToInvest = Mathf.Clamp(_moneyToInvest + howMany, 0, (int)HeroMerchant.Instance.heroMerchantStats.gold.Value);
        SetLabelNumber(_moneyToInvest);
    }

    private void SubtractMoney(int howMany)
    {
        // Floors the amount at zero. For example, 50 minus 100 gives 0.
        _moneyToInvest = (int)Mathf.Clamp(_moneyToInvest - howMany, 0f, float.MaxValue);
        SetLabelNumber(_moneyToInvest);
    }

    #endregion
    #endregion Private methods
}
