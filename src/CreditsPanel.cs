/*
 * Runs the scrolling credits screen. The static ShowCredits entry points find the panel, block
 * input on the current panel and popup, and enable it. Enable lays the backer names out in three
 * columns, sizes the scroll content and starts the credits music. After 0.2 s it starts a linear
 * scroll tween from top to bottom. Update shows a skip hint, speeds the scroll while Action1 is
 * held and skips when Action2 is held long enough. CreditsEnd fades to black and calls HidePanel,
 * which restores music, selection and input, may show New Game Plus or DLC popups, and then lets
 * the hero merchant move again.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using EvsaLin;
using EvsaLin.Platforms;
using InControl;
using EvsaLin.Languages.I2;
using UnityEngine.EventSystems;

public class CreditsPanel : Panel
{
    public ScrollRect scroll;
    /// <summary>
    /// Scroll speed in content units per second: a 4000-unit content height takes 4000 / 4 = 1000 s
    /// at the default.
    /// </summary>
    public float speed = 4;

    public Text creditsText;
    public CanvasGroup skipGroup;
    public CanvasGroup fade;
    public Image chargeSkip;
    public bool keyPressed;
    public bool fromEndGame;
    public bool fromDLC;

    /// <summary>
    /// Static, so the selection saved in Enable can be restored in HidePanel.
    /// </summary>
    public static GameObject _selectedGameObjectBefore;

    // Backers
    public RectTransform textDevsTransform;
    [Header("Backers")]
    public RectTransform backerNameParent;  
    public GameObject backerNamePrefab;
    public float backerElementOffsetX;
    public RectTransform elementsAfterBackersParent;
    /// <summary>
    /// Backer names longer than this are cut to this many characters, with "..." added.
    /// </summary>
    public int maxNameChars = 2000;

    private List<GameObject> _backerNameTexts = new List<GameObject>();

    /// <summary>
    /// Number of columns that backer names are dealt into, one name per column in turn.
    /// </summary>
    private int _physicColumns = 3;

    private bool _canSkipOrAcelerate;
    private Tweener scrollMove;
    public float timePressed;
    /// <summary>
    /// Seconds Action2 must be held to skip; chargeSkip fills from 0 to 1 over this time.
    /// </summary>
    public float timeToPress = 1.0f;
    private bool isEnding;
    /// <summary>
    /// Time.time of the last fresh action press; the skip hint fades once 2 s have passed with no
    /// button held.
    /// </summary>
    float whenAnyButtonWasPressed;

    private void Awake()
    {
        // Makes the fade group opaque over 0.1 s, then fades it out over 0.6 s.
        fade.DOFade(1f, 0.1f);
        fade.DOFade(0f, 0.6f).SetDelay(0.1f);
    }

    public static void ShowCredits(bool fromEndGame)
    {
        var creditsPanel = FindObjectOfType<CreditsPanel>();
        // Sets the flag on the scene's panel before the shared ShowCredits reads it.
        creditsPanel.fromEndGame = fromEndGame;
        ShowCredits();
    }

    public static void ShowCreditsFromDLC()
    {
        var creditsPanel = FindObjectOfType<CreditsPanel>();
        // DLC entry clears fromEndGame, so HidePanel takes only the fromDLC branch.
        creditsPanel.fromDLC = true;
        creditsPanel.fromEndGame = false;
        ShowCredits();
    }


    public static void ShowCredits()
    {
        var creditsPanel = FindObjectOfType<CreditsPanel>();

        // Blocks input on whatever panel and popup are open; HidePanel unblocks only the current
        // panel.
        if (GUIManager.Instance.CurrentPanel)
        {
            GUIManager.Instance.CurrentPanel.blockInput = true;
        }
        if (GUIManager.Instance.currentPopUp)
        {
            GUIManager.Instance.currentPopUp.blockInput = true;
        }

        creditsPanel.Enable();

        // At the end of the game, the hero merchant is stopped and move input is cut until
        // EnableHeroMerchantMovement runs after the popups.
        if (HeroMerchant.Instance != null && creditsPanel.fromEndGame)
        {
            HeroMerchant.Instance.heroMerchantController.StopMovement();
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        }




    }

    /// <summary>
    /// Returns the index of the n-th match, searching from idx + 1 each time. For example,
    /// IndexOfN("a,b,c", ",", 2) finds 1 and then 3, and returns 3. It returns -1 if there are too
    /// few matches, and 0 when n is 0 or less.
    /// </summary>
    static int IndexOfN(string theString, string toFind, int n)
    {
        int pos = 0;
        int idx = 0;
        for (; pos < n; pos++)
        {
            idx = theString.IndexOf(toFind, idx + 1);
            if (idx == -1)
            {
                return -1;
            }
        }

        return idx;
    }


    public override void Enable()
    {
        isEnding = false;
        base.Enable();

        GetComponent<Canvas>().enabled = true;
        // Saves the current selection, then clears it, so navigation has no target while the
        // credits run.
        _selectedGameObjectBefore = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(null);

        keyPressed = false;
        skipGroup.alpha = 0;
        chargeSkip.fillAmount = 0;
        _canSkipOrAcelerate = false;

        InstantiateBackerTextObjects();

        // A first size pass, so the content starts at the top with its height set.
        CalculateSizesAndPositions();

        scroll.normalizedPosition = Vector2.up;

        PlaylistManager.Instance.StopAllMusic();
        PlaylistManager.Instance.StartCreditsPlaylist();

        this.enabled = true;

        // The scroll tween starts only after this delay; until then, skipping and speeding up stay
        // disabled.
        DOVirtual.DelayedCall(0.2f, FixSizesAndStartScrolling);
    }

    private void CalculateSizesAndPositions()
    {

        // Content height is the backer block's preferred height, the devs text and the
        // after-backers block, plus the absolute vertical offsets of both anchored blocks.
        float totalHeight = backerNameParent.GetComponent<LayoutElement>().preferredHeight   // Backers
                            + elementsAfterBackersParent.sizeDelta.y                         // After Backers
                            + Mathf.Abs(backerNameParent.anchoredPosition.y)               // OffSet
                            + textDevsTransform.sizeDelta.y                                  // Devs
                            + Mathf.Abs(elementsAfterBackersParent.anchoredPosition.y);    // OffSetAfter


        scroll.content.sizeDelta = new Vector2(scroll.content.sizeDelta.x, totalHeight);
    }

    private void FixSizesAndStartScrolling()
    {

        // Kills any earlier scroll tween before building a new one.
        if (scrollMove != null) scrollMove.Kill();

        CalculateSizesAndPositions();

        scroll.normalizedPosition = Vector2.up;

        // With the view reset to the top (y = 1), this gives 0, so the tween scrolls to the
        // bottom.
        float endPosition = 1 - scroll.normalizedPosition.y;
        float scrollTime = scroll.content.sizeDelta.y / speed;

        // CreditsEnd runs when the scroll reaches the bottom, or earlier from Update.
        scrollMove = scroll.DOVerticalNormalizedPos(endPosition, scrollTime).SetEase(Ease.Linear).OnComplete(CreditsEnd);


        _canSkipOrAcelerate = true;
    }


    private void HidePanel()
    {
        fade.DOFade(0f, 0.6f).SetDelay(0.1f);
        scroll.DOKill();

        PlaylistManager.Instance.StopAllMusic();

        // Music comes back only when the town scene is loaded: the shop playlist if the player is
        // in the shop, otherwise the town playlist.
        if (GameManager.Instance.IsTownSceneLoaded())
        {
            if (ShopManager.Instance.isWillInShop)
            {
                PlaylistManager.Instance.StartShopPlaylist();
            }
            else
            {
                PlaylistManager.Instance.StartTownPlaylist();
            }
        }

        GameManager.Instance.ClosedCreditsPopup();
        Disable();

        if (GUIManager.Instance.CurrentPanel)
        {
            GUIManager.Instance.CurrentPanel.blockInput = false;
        }


        if (_selectedGameObjectBefore)
        {
            // The selection is cleared before the saved object is selected again. The static is
            // then nulled, so the next Enable saves a fresh one.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(_selectedGameObjectBefore);
            _selectedGameObjectBefore = null;
        }

        if (fromEndGame)
        {

            // In a Normal game the New Game Plus popup comes first. The DLC check and the return
            // of movement wait for that popup's callback.
            if (GameManager.Instance.currentGameSlot.gameType == GameSlot.GameType.Normal)
            {
                var text = Localization.Get("GUI/NEW_GAME_PLUS_POPUP_INFO");
                // A line break is put after every period before the text is passed to
                // SplitLines(35).
                text = string.Join("\n", text.Replace(".", ".\n").SplitLines(35));
                InfoPopUp.Show(text, () =>
                {
                    if (!CheckToSHowDLCPopup())
                    {
                        EnableHeroMerchantMovement();
                    }
                });
            }
            else
            {
                if (!CheckToSHowDLCPopup())
                {
                    EnableHeroMerchantMovement();
                }
            }
        }

        if (fromDLC)
        {
            EnableHeroMerchantMovement();
        } 

        // Both flags are reset, so a later ShowCredits() call without arguments behaves as neither
        // end-game nor DLC.
        fromEndGame = false;
        fromDLC = false;
    }

    /// <summary>
    /// Returns true only when the DLC handle is found and valid and the popup coroutine has
    /// started. Callers then leave movement to that popup's callback.
    /// </summary>
    private bool CheckToSHowDLCPopup()
    {
        DLCHandle dlc = Platform.DLC.GetByName("WANDERER_DLC");
        if (dlc != null && dlc.IsValid)
        {
            StartCoroutine(ShowDLCPopup());

            return true;
        }

        return false;
    }

    IEnumerator ShowDLCPopup()
    {
        // Waits 3 s of scaled time before the DLC popup appears.
        yield return new WaitForSeconds(3);

        string info = Localization.Get("WANDERER_DLC/DLC_START_POPUP_INFO");
        info = string.Join("\n", info.Replace(".", ".\n").SplitLines(35));
        InfoPopUp.Show(info, () =>
        {
            EnableHeroMerchantMovement();

        });
    }

    private static void EnableHeroMerchantMovement()
    {
        if (HeroMerchant.Instance != null)
        {
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            GUIManager.Instance.AllowPanelChange();
        }
    }

    public override void Disable()
    {
        // The canvas is hidden only after the fade finishes, so the fade stays visible.
        fade.DOFade(0f, 0.6f).SetDelay(0.1f).OnComplete(()=>
        {
            GetComponent<Canvas>().enabled = false;
        });

        scroll.DOKill();
        base.Disable();

        this.enabled = false;

        // Destroys the backer objects built in Enable, so the next Enable does not stack a second
        // copy.
        DestroyAllBackerTextObjects();
    }


    private void InstantiateBackerTextObjects()
    {
        // The trailing newline makes the loop below flush the last name too.
        string backers = BackersDatabase.backers + "\n";

        int backerCounter = 0;
        int backerCountTotal = 0;
        List<List<string>> backerListSplit = new List<List<string>>();
  
        for (backerCounter = 0; backerCounter < _physicColumns; backerCounter++)
        {
            backerListSplit.Add(new List<string>());
        }

        int backerSplitCounter = 0;


        string backerName = string.Empty;
        for (backerCounter = 0; backerCounter < backers.Length; backerCounter++)
        {
            if (backers[backerCounter] == '\n')
            {
                // Names of 0 or 1 characters, such as blank lines, are skipped and do not use up a
                // column slot.
                if (backerName.Length > 1)
                {
                    if(backerName.Length > maxNameChars)
                    {
                        backerName = backerName.Substring(0, maxNameChars)+"...";
                        
                    }

                    backerListSplit[backerSplitCounter].Add(backerName);
                    // Names are dealt in turn: the i-th kept name goes to column i % 3, row i / 3.
                    backerSplitCounter = (backerSplitCounter + 1) % _physicColumns;
                    backerCountTotal++;
                }

                backerName = string.Empty;
            }
            else
            {
                backerName += backers[backerCounter];
            }
        }

        Vector2 sizeDelta = backerNamePrefab.GetComponent<RectTransform>().sizeDelta;

        // Ceiling division: for 7 names, (7 + 3 - 1) / 3 = 3 rows, and the last row holds only
        // column 0.
        int rowCount = (backerCountTotal + _physicColumns - 1) / _physicColumns;

        for (backerCounter = 0; backerCounter < rowCount; backerCounter++)
        {
            for(int x = 0; x < _physicColumns; x++)
            {

                // Short columns on the last row get no object.
                if(backerListSplit[x].Count > backerCounter)
                {
                    GameObject go = CreateBackerTextObject(backerListSplit[x][backerCounter]);
                    _backerNameTexts.Add(go);
                    // x - 1 gives -width, 0 and +width, so the three columns sit centered around
                    // the parent, shifted by backerElementOffsetX. Rows step down by the prefab
                    // height.
                    go.GetComponent<RectTransform>().anchoredPosition = new Vector2((x - 1) * sizeDelta.x + backerElementOffsetX, -backerCounter * sizeDelta.y);

                }
            }
         
        }

        float parentSize = rowCount * sizeDelta.y;
        Debug.Log("backerNameParent size: " + parentSize);

        // Both the layout element and the rect get the row-based height, which
        // CalculateSizesAndPositions then reads.
        backerNameParent.GetComponent<LayoutElement>().preferredHeight = parentSize;
        backerNameParent.sizeDelta = new Vector2(backerNameParent.sizeDelta.x, parentSize);
    }

    private GameObject CreateBackerTextObject(string backerName)
    {
        GameObject backerObject = Instantiate(backerNamePrefab, backerNameParent);
        Text backerText = backerObject.GetComponent<Text>();
        backerText.text = backerName;

        return backerObject;
    }

    private void DestroyAllBackerTextObjects()
    {
        for (int i = 0; i < _backerNameTexts.Count; i++)
        {
            Destroy(_backerNameTexts[i]);
        }

        _backerNameTexts.Clear();
    }

    public override bool OnAnyKeyPressed()
    {
        // Any key press shows the skip hint before the base panel handles the key.
        skipGroup.DOFade(1, 0.2f);
        return base.OnAnyKeyPressed();
    }
    private void Update()
    {

        // Once CreditsEnd has set isEnding, skipping and speed-up stop responding.
        if (!isEnding)
        {
            for (int i = 0; i < GUIManager.Instance.input.Actions.Count; i++)
            {
                // Only fresh presses, not repeats, show the hint and reset the skip charge.
                if (GUIManager.Instance.input.Actions[i].WasPressed && !GUIManager.Instance.input.Actions[i].WasRepeated)
                {
                    skipGroup.DOFade(1, 0.2f);
                    whenAnyButtonWasPressed = Time.time;
                    chargeSkip.fillAmount = 0;
                    timePressed = 0;
                }
            }

            if (GUIManager.Instance.input.Action2.WasReleased)
            {
                chargeSkip.fillAmount = 0;
            }

            if (GUIManager.Instance.input.Action2.IsPressed)
            {
                // Unscaled time is used, so the charge still fills if Time.timeScale is changed.
                timePressed += Time.unscaledDeltaTime;
                chargeSkip.fillAmount = timePressed / timeToPress;
                if (timePressed >= timeToPress)
                {
                    // Set to -1, and CreditsEnd sets isEnding, so the skip fires only once.
                    timePressed = -1;
                    CreditsEnd();
                }
            }

			if (!(bool)GUIManager.Instance.input.ActiveDevice.AnyButton && Time.time > whenAnyButtonWasPressed + 2.0f)
			{
				skipGroup.DOFade(0, 0.2f);
			}


			float endPosition = 1 - scroll.normalizedPosition.y;
            float scrollTime = speed / scroll.content.sizeDelta.y;
            // While Action1 is held, the tween runs 20 times faster, for example 1000 s becomes 50
            // s. Before the tween starts, _canSkipOrAcelerate keeps this off.
            if (GUIManager.Instance.input.Action1.IsPressed && _canSkipOrAcelerate)
            {
                
                if (scrollMove != null) scrollMove.timeScale = 20;
            }
            else
            {

                if (scrollMove != null) scrollMove.timeScale = 1;
            }
        }

		if (!(bool)GUIManager.Instance.input.ActiveDevice.AnyButton && Time.time > whenAnyButtonWasPressed + 2.0f)
		{
			skipGroup.DOFade(0, 0.2f);
		}

	}

    /// <summary>
    /// Stops the scroll, then after 5 s fades to black over 1.5 s (after a 0.1 s step to clear).
    /// HidePanel runs 3 s after that fade begins.
    /// </summary>
    private void CreditsEnd()
    {
        scrollMove.Kill();
        isEnding = true;
        DOVirtual.DelayedCall(5, () =>
        {
            fade.DOFade(0f, 0.1f);
            fade.DOFade(1f, 1.5f).SetDelay(0.1f);

            DOVirtual.DelayedCall(3, () =>
            {
                HidePanel();

            });
        });

    }
}
