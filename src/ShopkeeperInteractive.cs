/*
 * Base behaviour for a stand the player talks to. When its action trigger fires, it stops the
 * hero, shows greeting pages and an optional two-choice dialog, then waits for any opened panel to
 * close before the stand can be used again. One CitizenDialog and one OptionsDialog are loaded
 * from Resources once and shared through statics by every instance. The instance recorded as the
 * current user moves them above its stand each frame. Subclasses plug in through the empty virtual
 * hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvsaLin.Languages.I2;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public class ShopkeeperInteractive : MonoBehaviour
{
    #region Types and internal classes

    /// <summary>
    /// Load performs Resources.LoadAsync only the first time; Get returns null until it finishes or
    /// when no asset of type T exists at the path.
    /// </summary>
    public class AsyncResource<T> where T : UnityEngine.Object
    {
        private string _path;
        private T _object;
        private bool _loaded = false;

        public static AsyncResource<T> Create(string path)
        {
            var element = new AsyncResource<T>();
            element._path = path;

            return element;
        }

        public string Path => _path;
        public bool IsLoaded => _loaded;

        public T Get()
        {
            return _object;
        }

        public IEnumerator Load()
        {
            if(!_loaded)
            {
                ResourceRequest req = Resources.LoadAsync<T>(_path);
                yield return req;

                _object = req.asset as T;
                _loaded = true;
            }
        }
    }

    #endregion

    #region Protected attributes

    [Header("Shopkeeper Interactive")]
    public GameObject gameObjectWarningSignal;
    public ActionTrigger stand;

    [Space]
    [I2.Loc.TermsPopup()]
    public string I2UnlockGreetingPrefix;
    [I2.Loc.TermsPopup()]
    public string I2GreetingPrefix;

    [Space]
    [I2.Loc.TermsPopup()]
    public string I2SelectionKey;
    [I2.Loc.TermsPopup()]
    public string I2SelectionFirstOptionKey;
    [I2.Loc.TermsPopup()]
    public string I2SelectionSecondOptionKey;

    [Space]
    public string citizenName;
    public Sprite portrait;
    public Material portraitMaterial;
    public int numOfGreetings = 3;

    #endregion

    #region Internal variables

    /// <summary>
    /// Shared by all shopkeepers and null until the first Start finishes loading; OnWillInteract
    /// ignores interactions until then.
    /// </summary>
    protected static CitizenDialog _dialog;
    protected static OptionsDialog _optionsDialog;

    /// <summary>
    /// The instance currently showing each shared dialog; Update repositions a dialog only for the
    /// instance recorded here.
    /// </summary>
    protected static ShopkeeperInteractive _usingDialog;
    protected static ShopkeeperInteractive _usingOptionsDialog;

    /// <summary>
    /// A non-null resource marks that loading has begun, so later instances never create a second
    /// dialog.
    /// </summary>
    private static AsyncResource<CitizenDialog> _dialogResource;
    private static AsyncResource<OptionsDialog> _optionsResource;

    /// <summary>
    /// Non-null while ShowDialogs runs, which rejects further interactions on this stand.
    /// </summary>
    private Coroutine _dialogCoroutine = null;

    #endregion

    #region Virtual methods

    public virtual void RefreshHasToSeeSomething()
    {
    }

    protected virtual void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
    }

    protected virtual void Init()
    {
    }

    protected virtual void OpenPanel()
    {
    }
    protected virtual void OnOption1Selected()
    {
    }
    protected virtual void OnOption2Selected()
    {
    }

    protected virtual bool HasToPlayUnlockText()
    {
        // MarkUnlockTextAsPlayed does nothing here, so without overrides the unlock text plays on
        // every visit whenever its key is set.
        return !String.IsNullOrEmpty(I2UnlockGreetingPrefix);
    }

    protected virtual KeyValuePair<string, string>[] GetDialogParams()
    {
        return null;
    }

    protected virtual void MarkUnlockTextAsPlayed()
    {
    }

    #endregion

    #region Methods

    void OnWillInteract()
    {
        if (_dialogCoroutine != null || _dialog == null || _optionsDialog == null)
        {
            return;
        }

        _dialogCoroutine = StartCoroutine(ShowDialogs());

        // Unblocked later by the delayed call at the end of ShowDialogs or by
        // AllowPlayerToContinue.
        stand.BlockInteraction();

    }

    IEnumerator ShowDialogs()
    {
        HeroMerchant.Instance.heroMerchantController.StopMovement();
        // Stays off until AllowPlayerToContinue or a subclass option callback sets it back; the
        // back branch calls AllowPanelChange instead.
        GUIManager.Instance.canOpenPanels = false;

        List<string> dialogTokens = new List<string>();

        if (HasToPlayUnlockText())
        {
            dialogTokens.AddRange(GetTokens(Localization.Get(I2UnlockGreetingPrefix)));
            MarkUnlockTextAsPlayed();
        }
        else if(!String.IsNullOrEmpty(I2GreetingPrefix))
        {
            //Select a greeting of greetings in I2, for this special case
            int index = UnityEngine.Random.Range(0, numOfGreetings) + 1; //first index is 1
            // The prefix's last character is dropped, so "NPC/HELLO_X" with numOfGreetings 3
            // yields NPC/HELLO_1, NPC/HELLO_2 or NPC/HELLO_3.
            var key = I2GreetingPrefix.Remove(I2GreetingPrefix.Length - 1, 1) + index; //this will give: XXX1, XXX2, XXX3... 
            dialogTokens.AddRange(GetTokens(Localization.Get(key)));
        }

        if (dialogTokens.Count > 0)
        {
            for (int i = 0; i < dialogTokens.Count; i++)
            {
                // Back skips the remaining pages; the checks below read the same frame's input, so
                // that press also skips the options and restores movement.
                if (GUIManager.Instance.input.Action2.WasPressed) break;

                yield return StartCoroutine(ShowDialog(dialogTokens[i]));
            }
            _dialog.HideDialog(null);
        }

        var optionsDialogText = Localization.Get(I2SelectionKey);

        if (!GUIManager.Instance.input.Action2.WasPressed)
        {
            if (!String.IsNullOrEmpty(optionsDialogText))
            {
                yield return StartCoroutine(ShowOptionsDialog(optionsDialogText));
            }
            else
            {
                // Without an options text, the player is released and OpenPanel runs directly.
                AllowPlayerToContinue();
                OpenPanel(); //if the dialog doesn't have options, we just open the panel
            }
        }

        if (GUIManager.Instance.input.Action2.WasPressed) //back pressed
        {
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            GUIManager.Instance.AllowPanelChange();
        }


        //wait for the panel
        while (GUIManager.Instance.currentInventory != null)
        {
            yield return null;
        }

        // Reached only once no inventory panel is open, so the refresh and the unblock follow any
        // panel opened by the choice.
        RefreshHasToSeeSomething();

        //allow shop item to be interacted
        DOVirtual.DelayedCall(0.2f, stand.UnblockInteraction);

        // Cleared last, so a new interaction is accepted only after the whole sequence, panel wait
        // included.
        _dialogCoroutine = null;
    }

    IEnumerator ShowOptionsDialog(string optionsDialogText)
    {
        var option1 = Localization.Get(I2SelectionFirstOptionKey);
        var option2 = Localization.Get(I2SelectionSecondOptionKey);

        _usingOptionsDialog = this;
        _optionsDialog.ShowDialog(optionsDialogText, option1, option2, portrait, portraitMaterial);
        _optionsDialog.Init(OnOption1Selected, OnOption2Selected);

        // Skips a frame so the input checks below start on the frame after the dialog opened.
        yield return null;


        while (_optionsDialog.IsAnimatingText())
        {
            if (GUIManager.Instance.input.Action1.WasPressed || GUIManager.Instance.input.Action2.WasPressed)
            {
                _optionsDialog.CompleteTextAnimation();
            }
            yield return null;
        }

        // Choices run through the callbacks given to Init; back instead hides the dialog and
        // releases the player.
        while (_optionsDialog.IsWaitingForInput())
        {
            if (GUIManager.Instance.input.Action2.WasPressed)
            {
                _optionsDialog.HideDialog();
                AllowPlayerToContinue();
                _usingOptionsDialog = null;
            }
            yield return null;
        }

        _usingOptionsDialog = null;
    }

    string[] GetTokens(string v)
    {
        if (String.IsNullOrEmpty(v)) return new string[0];

        // Each "(n)" in a localized text starts a new page; an empty or null text yields no pages.
        return v.Split(new[] { "(n)" }, StringSplitOptions.None);
    }

    IEnumerator ShowDialog(string dialogText)
    {
        _usingDialog = this;
        if (!String.IsNullOrEmpty(citizenName))
        {
            // A non-empty citizenName adds a coloured header with the name localized under "GUI/".
            dialogText = String.Format("<color=#422909FF>{0}:</color>\n{1}", ScriptLocalization.Get("GUI/" + citizenName), dialogText);
        }

        _dialog.ShowDialog(dialogText, portrait, portraitMaterial, GetDialogParams());

        yield return null;

        // The first press while text animates finishes it, and a later press closes the page; the
        // loop also ends if the dialog deactivates.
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

    #endregion

    #region Unity methods

    private void Awake()
    {
        if(gameObjectWarningSignal)
        gameObjectWarningSignal.SetActive(false);
    }

    IEnumerator Start()
    {
        // Waits one frame before Init and the subscriptions below.
        yield return null;

        Init();

        if (stand == false)
        {
            Debug.LogFormat("{0} does not have action trigger.", gameObject.name);
        }
        else
        {
            stand.onExecuteAction.AddListener(OnWillInteract);
        }

        if(TimeManagerV2.Instance)
        {
            TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;
            // Called once with the current day time so subclass state matches it without waiting
            // for the next change.
            TimeManagerV2_OnDayTimeChange(TimeManagerV2.Instance.CurrrentDayTime);
        }

        RefreshHasToSeeSomething();

        
        // Only the first instance to get here loads and instantiates each shared dialog, even
        // while that load is still running.
        if(_dialogResource == null)
        {
            _dialogResource = AsyncResource<CitizenDialog>.Create("Citizen/CitizenDialog");
            yield return StartCoroutine(_dialogResource.Load());

            GameObject dialogGO = GameObject.Instantiate(_dialogResource.Get().gameObject);
            _dialog = dialogGO.GetComponent<CitizenDialog>();
            _dialog.HideDialog();
        }

        if (_optionsResource == null)
        {
            _optionsResource = AsyncResource<OptionsDialog>.Create("Dialogs/OptionsDialog");
            yield return StartCoroutine(_optionsResource.Load());

            GameObject dialogGO = GameObject.Instantiate(_optionsResource.Get().gameObject);
            _optionsDialog = dialogGO.GetComponent<OptionsDialog>();
            _optionsDialog.HideDialog();
        }
    }

    private void Update()
    {
        if(_usingOptionsDialog == this && _optionsDialog)
        {
            Vector3 dialogPosition = stand.transform.position + stand._worldOffset;
            // Placed at the stand plus its world offset, with z forced to 0.
            dialogPosition.z = 0;

            _optionsDialog.transform.position = dialogPosition;
            _optionsDialog.CheckOrientation();
        }

        if (_usingDialog == this && _dialog)
        {
            Vector3 dialogPosition = stand.transform.position + stand._worldOffset;
            dialogPosition.z = 0;

            _dialog.transform.position = dialogPosition;
            _dialog.CheckOrientation();
        }
    }

    protected void AllowPlayerToContinue()
    {
        // DOTween's third argument false makes this delay follow Time.timeScale, unlike the
        // default call in ShowDialogs.
        DOVirtual.DelayedCall(0.2f, stand.UnblockInteraction, false);
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        GUIManager.Instance.canOpenPanels = true;
    }

    protected virtual void OnDestroy()
    {
        try
        {
            // Exceptions here, such as TimeManagerV2 already being gone, are swallowed so
            // destruction continues.
            TimeManagerV2.Instance.OnDayTimeChange -= TimeManagerV2_OnDayTimeChange;
        }
        catch (Exception e) { }
    }

    #endregion


}
