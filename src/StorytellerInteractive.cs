/*
 * Runs the campfire storyteller scene. Triggering the stand walks the hero to a seat and plays a
 * sit animation, then StorytellerFlow loops: an options dialog lists the stories, and each clicked
 * story's body is shown page by page before the question is asked again. Cancelling plays the
 * get-up animation and gives control back. The two dialogs are static and shared by every
 * instance, and _usingDialog and _usingOptionsDialog mark which instance owns them, so Update and
 * the option callbacks act only for the owner. PrepareScene runs again on each day-time change and
 * shows the fire, Zenon and campfire sound only in the afternoon, when the stand is also
 * unblocked.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StorytellerInteractive : MonoBehaviour, IActionable
{
    [Header("Storyteller Interactive")]
    public GameObject gameObjectWarningSignal;
    public ActionTrigger stand;

    [Space]
    [I2.Loc.TermsPopup("")]
    public string I2MultipleOptionsDialogQuestion;
    [I2.Loc.TermsPopup("")]
    public string I2MultipleOptionsDialogQuestionAgain;

    [Space]
    public string citizenName;
    public Sprite portrait;
    public StorytellerStories storiesObject;

    [Header("Animation vars")]
    public Transform willSitPosition;
    public Transform willGetUpPosition;
    public WillStoryteller willAnimationsController;
    public SpriteRenderer willLogRenderer;
    public ZenonStoryteller zenonAnimationsController;
    public SpriteRenderer zenonLogRenderer;
    public SpriteRenderer zenonStuffRenderer;
    public GameObject fireParticlesGO;

    [Header("Sounds vars")]
    public Transform campfireSoundTransform;

    /// <summary>
    /// Shared by all instances; each Awake overwrites these with freshly instantiated dialogs.
    /// </summary>
    protected static CitizenDialog _dialog;
    protected static MultipleOptionsDialog _multipleOptionsDialog;
    protected static StorytellerInteractive _usingDialog;
    protected static StorytellerInteractive _usingOptionsDialog;

    /// <summary>
    /// Non-null from the moment the flow starts until a cancelled options dialog resets it, which
    /// keeps OnWillInteract from starting a second flow.
    /// </summary>
    Coroutine _dialogCoroutine;
    private GameObject _realZenon;
    /// <summary>
    /// Looks the object up by name only while the cached reference is null or destroyed, so a
    /// missing object is searched for again on later calls.
    /// </summary>
    private GameObject realZenon
    {
        get
        {
            if (_realZenon == null)
            {
                _realZenon = GameObject.Find("Grandpa - Zenon");
            }
            return _realZenon;
        }
    }

    /// <summary>
    /// Story index set by OnOptionClicked; StorytellerFlow resets it to -1 before each question, so
    /// -1 after the options dialog means nothing was picked.
    /// </summary>
    private int _indexSelected;
    /// <summary>
    /// Shows the warning only in the afternoon and only if at least one unlocked story has not been
    /// selected yet.
    /// </summary>
    public virtual void RefreshHasToSeeSomething()
    {
        bool hasToRead = storiesObject.stories.Exists(x => x.IsUnlocked() && !x.HasBeenSelected());
        bool isAfternoon = (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon);
        gameObjectWarningSignal.SetActive(hasToRead && isAfternoon);
    }

    protected virtual void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        PrepareScene();
        RefreshHasToSeeSomething();
    }

    /// <summary>
    /// Empty by default; Start calls it one frame after the object starts, before the trigger is
    /// wired.
    /// </summary>
    protected virtual void Init()
    {
        //Abstract           
    }

    protected virtual void OpenPanel()
    {
    }

    protected virtual KeyValuePair<string,string>[] GetDialogParams()
    {
        return null;
    }

    protected virtual void MarkUnlockTextAsPlayed()
    {
    }

    void Awake()
    {
        if(gameObjectWarningSignal)
        {
            gameObjectWarningSignal.SetActive(false);
        }
        // Create dialogs        
        _multipleOptionsDialog = ((GameObject)Instantiate(Resources.Load("Dialogs/MultipleOptionsDialog"))).GetComponent<MultipleOptionsDialog>();
        _multipleOptionsDialog.HideDialog();
        
        _dialog = ((GameObject)Instantiate(Resources.Load("Citizen/CitizenDialog"))).GetComponent<CitizenDialog>();
        _dialog.HideDialog();
    }

    // Use this for initialization
    IEnumerator Start()
    {
        // Wait until all elements are loaded
        yield return null;

        // Disable specific flow
        Init();

        if (!stand)
        {
            Debug.LogErrorFormat("{0} does not have action trigger.", gameObject.name);
        }
        else
        {
            // Flip Interaction
            stand.FlipActionable();

            // Assign trigger action
            stand.onExecuteAction.AddListener(OnWillInteract);
        }
        
        // Calling the handler right after subscribing applies the current day time at once instead
        // of waiting for the next change.
        TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;
        TimeManagerV2_OnDayTimeChange(TimeManagerV2.Instance.CurrrentDayTime);
        RefreshHasToSeeSomething();


        // Subscribed on the shared dialog, so every instance receives every option event; the
        // handlers ignore it unless this instance owns the dialog.
        _multipleOptionsDialog.OnOptionSelected += OnOptionSelected;
        _multipleOptionsDialog.OnOptionClicked += OnOptionClicked;

        PrepareScene();
    }

    void Update()
    {
        // Each frame, the owning instance pins the dialog above the stand (its position plus
        // _worldOffset) with z forced to 0.
        if (_usingOptionsDialog == this && _multipleOptionsDialog)
        {
            Vector3 optionsDialogPos = (stand.transform.position + stand._worldOffset);
            optionsDialogPos.z = 0;
            _multipleOptionsDialog.transform.position = optionsDialogPos;
            _multipleOptionsDialog.CheckOrientation();
        }

        if (_usingDialog == this && _dialog)
        {
            Vector3 optionsDialogPos = (stand.transform.position + stand._worldOffset);
            optionsDialogPos.z = 0;
            _dialog.transform.position = optionsDialogPos;
            _dialog.CheckOrientation();
        }
    }
    
    /// <summary>
    /// Will's animated sprite is always hidden here and the plain log shown; the afternoon flag
    /// decides the fire, Zenon's two versions, the stand lock and the campfire sound.
    /// </summary>
    void PrepareScene()
    {
        bool isAfternoon = (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon);

        willAnimationsController.gameObject.SetActive(false);
        willLogRenderer.gameObject.SetActive(true);

        fireParticlesGO.SetActive(isAfternoon);
        zenonAnimationsController.gameObject.SetActive(isAfternoon);
        zenonLogRenderer.gameObject.SetActive(!isAfternoon);
        stand.SetBlocked(!isAfternoon);
        // The free-roaming Zenon is hidden in the afternoon, while the seated storyteller version
        // is shown instead.
        if (realZenon)
        {
            realZenon.SetActive(!isAfternoon);
        }

        if (!isAfternoon)
        {
            MasterAudio.PauseAllSoundsOfTransform(campfireSoundTransform);
        }
        else
        {
            MasterAudio.UnpauseAllSoundsOfTransform(campfireSoundTransform);
        }
    }

    void OnWillInteract()
    {
        // Ignores interaction while a flow is running; otherwise freezes HUD, movement and panels
        // before the walk to the seat starts.
        if (_dialogCoroutine == null)
        {
            HUDManager.Instance.HideAll();
            HeroMerchant.Instance.heroMerchantController.StopMovement();

            GUIManager.Instance.canOpenPanels = false;
            gameObjectWarningSignal.SetActive(false);
            stand.BlockInteraction();

            MoveWillToPoint(StartWillSitAnimation);
        }
    }

    /// <summary>
    /// After a story is shown, a new flow is started rather than looped in place; _dialogCoroutine
    /// still holds the first handle, so it stays non-null until the final cancelled round.
    /// </summary>
    IEnumerator StorytellerFlow(string optionsQuestion)
    {
        _indexSelected = -1;
        yield return StartCoroutine(ShowOptionsDialog(optionsQuestion));

        if (_indexSelected >= 0)
        {
            // Show specific panel
            yield return StartCoroutine(ShowDialog());

            // Restart
            var question = EvsaLin.Languages.I2.Localization.Get(I2MultipleOptionsDialogQuestionAgain);
            StartCoroutine(StorytellerFlow(question));
        }
        else
        {
            // Close everything
            while (GUIManager.Instance.currentInventory)
            {
                yield return null;
            }
            RefreshHasToSeeSomething();
            // Releases the stand after 0.2 s, with DOTween's default of ignoring time scale.
            DOVirtual.DelayedCall(0.2f, stand.UnblockInteraction);
            _dialogCoroutine = null;
        }
    }

    IEnumerator ShowDialog()
    {
        HUDManager.Instance.HideAll();
        HeroMerchant.Instance.heroMerchantController.StopMovement();
        GUIManager.Instance.canOpenPanels = false;

        // Skipped when the index is past the end of the list.
        if(storiesObject.stories.Count > _indexSelected)
        {
            // Splits the localized body on "(n)", e.g. "A(n)B" gives two pages, "A" and "B".
            var dialogTokens = GetTokens(EvsaLin.Languages.I2.Localization.Get(storiesObject.stories[_indexSelected].bodyKey));
            for (int i=0;i<dialogTokens.Length;i++)
            {
                // Wait until player touches the dialog to show the next one
                if (GUIManager.Instance.input.Action2.WasPressed)
                {
                    break;
                }

                yield return StartCoroutine(ShowDialog(dialogTokens[i]));
            }
            _dialog.HideDialog();
        }
    }

    /// <summary>
    /// Shows one page. The first press while text is still animating completes it, and the next
    /// press closes the page.
    /// </summary>
    IEnumerator ShowDialog(string dialogText)
    {
        _usingDialog = this;

        if (!string.IsNullOrEmpty(citizenName))
        {
            // Prefixes a coloured, localized speaker label looked up as "GUI/" plus citizenName.
            dialogText = string.Format("<color=#422909FF>{0}:</color>\n{1}", I2.Loc.ScriptLocalization.Get("GUI/"+citizenName), dialogText);
        }
        _dialog.ShowDialog(dialogText, portrait);

        // Skips a frame before polling, so input from the frame that opened the page is not read
        // as a dismissal.
        yield return null;

        // Wait for player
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
        _usingDialog = null;
    }

    IEnumerator ShowOptionsDialog(string question)
    {
        // Builds parallel lists, one entry per story in list order, so the dialog's slot index
        // matches the story index used by the option callbacks.
        List<string> titles = new List<string>();
        List<bool> isUnlocked = new List<bool>();
        List<bool> hasBeenSelected = new List<bool>();
        List<bool> isRead = new List<bool>();
        for (int i = 0; i<storiesObject.stories.Count;i++)
        {
            StorytellerStory obj = storiesObject.stories[i];
            titles.Add(EvsaLin.Languages.I2.Localization.Get(obj.titleKey));
            isUnlocked.Add(obj.IsUnlocked());
            hasBeenSelected.Add(obj.HasBeenSelected());
            isRead.Add(obj.IsRead());
        }

        _usingOptionsDialog = this;
        _multipleOptionsDialog.ShowDialog(question, titles, isUnlocked, hasBeenSelected, isRead, portrait);

        yield return null;

        // Wait until animation is complete
        while (_multipleOptionsDialog.IsAnimatingText())
        {
            // Wait until player touches the dialog to complete text animation
            if (GUIManager.Instance.input.Action1.WasPressed || GUIManager.Instance.input.Action2.WasPressed)
            {
                _multipleOptionsDialog.CompleteTextAnimation();
            }
            yield return null;
        }

        // Wait for player
        while (_multipleOptionsDialog.IsWaitingForInput())
        {
            // Wait until player touches the dialog to show the next one
            if (GUIManager.Instance.input.Action2.WasPressed)
            {
                _multipleOptionsDialog.HideDialog();
                StartWillGetUpAnimation();
                // Close it
                _usingOptionsDialog = null;
            }
            yield return null;
        }
        _usingOptionsDialog = null;
    }

    string[] GetTokens(string v)
    {
        return ((v.Split(new string[] { "(n)" }, StringSplitOptions.None)));
    }

    /// <summary>
    /// Marks an unlocked story as selected in the current save slot, creating its entry (keyed by
    /// titleKey, unread) if missing, then redraws that slot.
    /// </summary>
    void OnOptionSelected(int index)
    {
        if (_usingOptionsDialog != this)
        {
            return;
        }
        if (storiesObject.stories.Count > index)
        {
            StorytellerStory obj = storiesObject.stories[index];
            if (obj.IsUnlocked())
            {
                var key = obj.titleKey;
                StorySaveInfo saveInfo = GameManager.Instance.currentGameSlot.storiesSaveInfo.Find(x => x.key == key);
                if (saveInfo == null)
                {
                    saveInfo = new StorySaveInfo();
                    saveInfo.key = key;
                    saveInfo.isRead = false;
                    GameManager.Instance.currentGameSlot.storiesSaveInfo.Add(saveInfo);
                }
                saveInfo.hasBeenSelected = true;
                _multipleOptionsDialog.SetSlotInfo(index, EvsaLin.Languages.I2.Localization.Get(key), true, saveInfo.hasBeenSelected, saveInfo.isRead);
                _multipleOptionsDialog.RefreshSlots();
            }
        }
        else
        {
            Debug.LogError("StorytellerInteractive - OnOptionSelected: Out of range for index " + index);
        }
    }

    /// <summary>
    /// Marks an unlocked story as read, creating its save entry as already selected if missing, and
    /// records the index that StorytellerFlow will show.
    /// </summary>
    void OnOptionClicked (int index)
    {
        if (_usingOptionsDialog != this)
        {
            return;
        }
        if (storiesObject.stories.Count > index)
        {
            StorytellerStory obj = storiesObject.stories[index];
            if (obj.IsUnlocked())
            {
                var key = obj.titleKey;
                StorySaveInfo saveInfo = GameManager.Instance.currentGameSlot.storiesSaveInfo.Find(x => x.key == key);
                if (saveInfo == null)
                {
                    saveInfo = new StorySaveInfo();
                    saveInfo.key = key;
                    saveInfo.hasBeenSelected = true;
                    GameManager.Instance.currentGameSlot.storiesSaveInfo.Add(saveInfo);
                }
                saveInfo.isRead = true;
                _multipleOptionsDialog.SetSlotInfo(index, EvsaLin.Languages.I2.Localization.Get(key), true, saveInfo.hasBeenSelected, saveInfo.isRead);
                _multipleOptionsDialog.RefreshSlots();

                _indexSelected = index;
            }
        }
        else
        {
            Debug.LogError("StorytellerInteractive - OnOptionClicked: Out of range for index " + index);
        }
    }

    /// <summary>
    /// Passing false makes the 0.2 s unblock delay follow time scale.
    /// </summary>
    void AllowPlayerToContinue()
    {
        DOVirtual.DelayedCall(0.2f, stand.UnblockInteraction, false);
        HUDManager.Instance.ShowAll();
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        GUIManager.Instance.canOpenPanels = true;
    }

    void MoveWillToPoint(Action completeCallback = null)
    {
        // Calculate time
        float dt = Vector3.Distance(HeroMerchant.Instance.transform.position, willSitPosition.position)/20f;
        // Calculate direction
        SetWillFacingTo(willSitPosition.position);
        // Move will
        HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(willSitPosition.position, dt)
            .OnComplete(()=>
            {
                if (completeCallback != null)
                {
                    completeCallback();
                }
            });
    }

    void StartWillSitAnimation()
    {
        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();

        willAnimationsController.gameObject.SetActive(true);
        willLogRenderer.gameObject.SetActive(false);

        willAnimationsController.PlaySitDownAnim(OnWillSit);
    }

    void OnWillSit()
    {
        // Play idles
        willAnimationsController.PlayRandomIdleAnim();

        // Start dialogs
        var question = EvsaLin.Languages.I2.Localization.Get(I2MultipleOptionsDialogQuestion);
        _dialogCoroutine = StartCoroutine(StorytellerFlow(question));
    }

    /// <summary>
    /// Picks Right or Left when x exceeds y, otherwise Back or Front by the sign of y. For example
    /// (3,1) gives Right, (-1,-5) gives Left and (-3,1) gives Back.
    /// </summary>
    void SetWillFacingTo (Vector3 pos)
    {
        HeroMerchantController.Direction dir = HeroMerchantController.Direction.Back;
        Vector2 vec = (Vector2)(pos - HeroMerchant.Instance.transform.position);
        if (vec.x > vec.y)
        {
            if (vec.x > 0)
            {
                dir = HeroMerchantController.Direction.Right;
            }
            else
            {
                dir = HeroMerchantController.Direction.Left;
            }
        }
        else
        {
            if (vec.y > 0)
            {
                dir = HeroMerchantController.Direction.Back;
            }
            else
            {
                dir = HeroMerchantController.Direction.Front;
            }
        }
        HeroMerchant.Instance.heroMerchantController.SetDirection(dir);
    }

    void StartWillGetUpAnimation()
    {
        willAnimationsController.PlayGetUpAnim(OnWillStoodUp);
    }

    void OnWillStoodUp()
    {
        // Deactivate it
        willAnimationsController.gameObject.SetActive(false);
        willLogRenderer.gameObject.SetActive(true);

        // Move hero merchant
        HeroMerchant.Instance.transform.position = willGetUpPosition.position;
        HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Back);
        HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt();
        // Hero merchant should be able to move on screen AND open panels
        AllowPlayerToContinue();
    }

    // Avoid errors
    protected virtual void OnDestroy()
    {
        try
        {
            // Any exception from unsubscribing during teardown is swallowed.
            TimeManagerV2.Instance.OnDayTimeChange -= TimeManagerV2_OnDayTimeChange;
        }
        catch (Exception)
        {
            // it does not matter if error because destroyed
        }
    }

    // Action trigger interface
    public string GetInstantActionText()
    {
        return EvsaLin.Languages.I2.Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public bool IsInstantActionBlocked()
    {
        // The stand cannot be used while the shared options dialog is animating or waiting for
        // input.
        return _multipleOptionsDialog.IsAnimatingText() || _multipleOptionsDialog.IsWaitingForInput();
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked()
    {
        // No long-press action is offered.
        return true;
    }
}
