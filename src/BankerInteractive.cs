/*
 * Lets the player talk to the banker. Triggering it runs a coroutine that builds a list of
 * localized dialog pages from the save slot and the calendar, shows each page in a dialog bubble,
 * and may then open the banker panel. The bubble is created hidden from Resources in Start and
 * repositioned every frame while a page is shown. The action trigger stays blocked from the start
 * of a conversation until a delay after it ends. _dialogCoroutine keeps a second conversation from
 * starting while one is running.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvsaLin.Languages.I2;

public class BankerInteractive : MonoBehaviour, IActionable
{
    /// <summary>
    /// Localization term keys for the banker's lines. The unlock, reminder and cannot-invest texts
    /// are split at each "(n)" into separate pages; the already-invested and already-gathered texts
    /// are shown as a single page.
    /// </summary>
    [Header("I2")]
    [I2.Loc.TermsPopup()]
    public string I2KeyUnlock;

    [Space]
    [I2.Loc.TermsPopup()]
    public string I2KeyCannotInvest;
    [I2.Loc.TermsPopup()]
    public string I2KeyAlreadyInvested;
    [I2.Loc.TermsPopup()]
    public string I2KeyAlreadyGathered;
    [I2.Loc.TermsPopup()]
    public string I2KeyInvestReminder;
    [I2.Loc.TermsPopup()]
    public string I2KeyInvestReminderTwoDays;
    [I2.Loc.TermsPopup()]
    public string I2KeyInvestReminderLastDay;

    /// <summary>
    /// When not empty, the localized "GUI/" + citizenName is put as a colored speaker header above
    /// every page.
    /// </summary>
    [Header("Citizen")]
    public string citizenName;
    public Sprite portrait;
    /// <summary>
    /// Applied only to the reminder messages, before they are split into pages.
    /// </summary>
    public RichTextColorTable colorTable;
    
    private float _lapse;
    private ActionTrigger _actionTrigger;
    private CitizenDialog _dialog;
    private GameObject _dialogGO;
    private Coroutine _dialogCoroutine;
    private bool _isTalking;
    private Vector3 _dialogOffset = new Vector3(7.5f, 15, 0);

    // MonoBehaviour --

    private void Start()
    {
        // Needs an ActionTrigger on the same GameObject; its onExecuteAction event is what starts
        // a conversation.
        _actionTrigger = GetComponent<ActionTrigger>();

        // One bubble instance per banker, created hidden and reused for every page of every
        // conversation.
        var prefab = (GameObject)Resources.Load("Citizen/CitizenDialog");
        _dialogGO = Instantiate(prefab);
        _dialog = _dialogGO.GetComponent<CitizenDialog>();
        _dialogGO.SetActive(false);

        _actionTrigger.onExecuteAction.AddListener(OnWillInteract);
    }

    public void Update()
    {
        // While talking, the bubble is placed at the trigger's world offset with z flattened to 0.
        // The same position is applied again 0.1 s later.
        if(_isTalking && _dialogGO)
        {
            var destination = (transform.position + _actionTrigger._worldOffset);
            destination.z = 0;
            _dialog.transform.position = destination;
            _dialog.CheckOrientation();

            DOVirtual.DelayedCall(0.1f, () =>
            {
                _dialog.transform.position = destination;
            });
        }
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public bool IsInstantActionBlocked()
    {
        return false;
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked()
    {
        return true;
    }

    public static void PlayContinueDialogSound()
    {
        MasterAudio.PlaySound("gui_press_button");
    }

    // -- MonoBehaviour

    private void OnWillInteract()
    {
        // While a conversation runs, _dialogCoroutine is set, so further interactions are ignored.
        // The trigger stays blocked until ShowDialogs finishes.
        if (_dialogCoroutine == null)
        {
            _dialogCoroutine = StartCoroutine(ShowDialogs());
            _actionTrigger.BlockInteraction();
        }
    }

    /// <summary>
    /// The flag lives in the save slot, so the unlock text plays once per slot, on the first
    /// conversation.
    /// </summary>
    protected bool HasToPlayUnlockText()
    {
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;
        return !gameSlot.townboardSaveInfo.bankerPlayedUnlockedText;
    }

    protected void MarkUnlockTextAsPlayed()
    {
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;
        gameSlot.townboardSaveInfo.bankerPlayedUnlockedText = true;
    }

    IEnumerator ShowDialogs()
    {
        // Panel opening is switched off for the whole conversation and turned back on only right
        // before the banker panel opens. AllowPlayerToContinue restores movement and panel changes
        // at the end.
        HeroMerchant.Instance.heroMerchantController.StopMovement();

        GUIManager.Instance.canOpenPanels = false;

        List<string> dialogTokens = new List<string>();

        if (HasToPlayUnlockText())
        {
            dialogTokens.AddRange(GetTokens(Localization.Get(I2KeyUnlock)));
            MarkUnlockTextAsPlayed();
        }

        GameSlot gameSlot = GameManager.Instance.currentGameSlot;


        BankerSaveInfo info = gameSlot.bankerSaveInfo;

        // An investment counts only if one was accepted (dayAccepted -1 means none) and fewer than
        // DaysPerWeek days have passed. With 7 days per week and acceptance on day 14, it is valid
        // through day 20 and no longer on day 21.
        bool isInvestmentValid = (info.dayAccepted != -1) && (MoonlighterCalendar.TotalDays - info.dayAccepted) < MoonlighterCalendar.DaysPerWeek;
        bool hasInvested = info.moneyInvested > 0 && isInvestmentValid;

        bool isSunday = MoonlighterCalendar.IsSunday;
        bool gathered = info.gathered;
        bool openPanel = false;
        bool hasToInvest = false;
        // Days left in the week after today. For example, DaysPerWeek 7 and DayOfTheWeek 4 give 2.
        int daysLeft = MoonlighterCalendar.DaysPerWeek - MoonlighterCalendar.DayOfTheWeek - 1;


        // There are three outcomes. Sunday without a valid investment opens the panel in invest
        // mode. A valid investment made on an earlier day shows a reminder and opens the panel.
        // Anything else only talks, with movement forbidden.
        if (isSunday && !hasInvested)
        {
            openPanel = true;
            hasToInvest = true;
        }
        else if (hasInvested && info.dayAccepted != MoonlighterCalendar.TotalDays)
        {
            openPanel = true;

            string reminderMessage;
            // The investment can be gathered up to the day before the next Sunday, so daysLeft 1
            // is the last day and 2 leaves two days.
            if (daysLeft == 1)
            {
                reminderMessage = Localization.Get(I2KeyInvestReminderLastDay);
            }
            else if (daysLeft == 2)
            {
                reminderMessage = Localization.Get(I2KeyInvestReminderTwoDays);
            }
            else
            {
                reminderMessage = Localization.Get(I2KeyInvestReminder);
            }

            // Colors are applied before splitting, so each page is a piece of the already-colored
            // text.
            reminderMessage = colorTable.CheckTable(reminderMessage);
            string[] tokens = reminderMessage.Split(new[] { "(n)" }, System.StringSplitOptions.None);
            dialogTokens.AddRange(tokens);
        }
        else
        {
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();

            // In this talk-only branch, a Sunday with a valid investment gets one fixed line. A
            // valid, gathered investment made on an earlier day gets another. Every other case
            // shows the cannot-invest pages.
            if (isSunday && hasInvested)
            {
                dialogTokens.Add(Localization.Get(I2KeyAlreadyInvested));
            }
            else if (isInvestmentValid && gathered && info.dayAccepted != MoonlighterCalendar.TotalDays)
            {
                dialogTokens.Add(Localization.Get(I2KeyAlreadyGathered));
            }
            else
            {
                string[] tokens = Localization.Get(I2KeyCannotInvest).Split(new[] { "(n)" }, System.StringSplitOptions.None);
                for (int i = 0; i < tokens.Length; i++)
                {
                    dialogTokens.Add(tokens[i]);
                }
            }
        }

        // Each page waits for ShowDialog to finish. If Action2 is pressed as a page is about to
        // start, the remaining pages are skipped. DAYS and NUM_DAYS both get the same value as
        // daysLeft.
        if (dialogTokens.Count > 0)
        {
            // Dialog
            for (int i = 0; i < dialogTokens.Count; i++)
            {
                // Skip
                if (GUIManager.Instance.input.Action2.WasPressed)
                {
                    break;
                }

                string token = dialogTokens[i];
                yield return StartCoroutine(
                    ShowDialog(
                        token,
                        new KeyValuePair<string, string>("DAYS", (MoonlighterCalendar.DaysPerWeek - MoonlighterCalendar.DayOfTheWeek - 1).ToString()),
                        new KeyValuePair<string, string>("NUM_DAYS", (MoonlighterCalendar.DaysPerWeek - MoonlighterCalendar.DayOfTheWeek - 1).ToString())
                ));
            }

            _dialog.HideDialog();
            
        }

        if (openPanel)
        {
            GUIManager.Instance.canOpenPanels = true;
            GUIManager.Instance.GoToBankerPanel(hasToInvest);

            // Waits until the opened panel is closed, meaning currentInventory no longer holds a
            // value, before releasing the player.
            while(GUIManager.Instance.currentInventory)
            {
                yield return null;
            }
        }

        DOVirtual.DelayedCall(0.2f, _actionTrigger.UnblockInteraction);
        AllowPlayerToContinue();

        // Cleared last, so OnWillInteract can start a new conversation only after everything above
        // is done.
        _dialogCoroutine = null;
    }

    /// <summary>
    /// Splits on the literal "(n)" and keeps empty pieces. "A(n)B" gives two pages, and "A(n)"
    /// gives "A" and an empty page.
    /// </summary>
    private string[] GetTokens(string v)
    {
        return v.Split(new[] { "(n)" }, System.StringSplitOptions.None);
    }

    /// <summary>
    /// Shows one page and waits. The first Action1 or Action2 press finishes the typing animation,
    /// and the next press ends the page; the page also ends when the bubble becomes inactive. The
    /// initial yield means input is first read on the frame after the page opens.
    /// </summary>
    IEnumerator ShowDialog(string dialogText, params KeyValuePair<string, string>[] textParams)
    {
        _isTalking = true;

        if (!string.IsNullOrEmpty(citizenName))
        {
            // The speaker name goes on its own line, in a fixed dark color, above the page text.
            dialogText = string.Format("<color=#422909FF>{0}:</color>\n{1}", I2.Loc.ScriptLocalization.Get("GUI/" + citizenName), dialogText);
        }

        _dialog.ShowDialog(dialogText, portrait, null, textParams);

        yield return null;

        while (_dialog.Active)
        {
            if (GUIManager.Instance.input.Action1.WasPressed || GUIManager.Instance.input.Action2.WasPressed)
            {
                if (_dialog.IsAnimatingText())
                {
                    _dialog.CompleteTextAnimation();
                }
                else
                {
                    break;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Restores what ShowDialogs took away: it schedules the trigger unblock and re-enables hero
    /// movement, move input and panel changes.
    /// </summary>
    private void AllowPlayerToContinue()
    {
        DOVirtual.DelayedCall(0.2f, _actionTrigger.UnblockInteraction, false);
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        GUIManager.Instance.AllowPanelChange();
    }

    /// <summary>
    /// Hides the bubble with a callback that deactivates it, restores movement, input and panel
    /// changes, and reactivates the trigger collider. Separately, 0.5 s later it unblocks the
    /// trigger and sets Citizen.canTalk.
    /// </summary>
    void HideDialog()
    {
        _dialog.HideDialog(() =>
        {
            _dialogGO.SetActive(false);
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            GUIManager.Instance.AllowPanelChange();
            _actionTrigger.ActivateWithCollider();
        });

        DOVirtual.DelayedCall(0.5f, () =>
        {
            _actionTrigger.UnblockInteraction();
            Citizen.canTalk = true;
        });
    }
}
