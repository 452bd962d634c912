/*
 * Drives the save-slot screen. It shows one row per entry in GameManager's save-slot array, and
 * from it the player can load a filled slot, start a new game in an empty one, copy a slot into an
 * empty one, erase a slot, or turn a beaten Normal game into a New Game Plus run in an empty slot.
 * A private State value decides what every click, move and back press means. The SetState methods
 * switch that value and move a shared set of pooled decorations (spirals, lines, brackets, the
 * option selector and the instant-action button) under whichever row or option is current. Enable
 * must rebuild the rows before any state setter runs. Every change to save data goes through
 * GameManager, then RefreshSlots and SerializeGameSlot, and the static helpers convert a slot for
 * New Game Plus by selling items into gold at half value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FullSerializer;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Input arrives through SelectableEvents hooks added in Awake and InitSlots, and through the Panel
/// overrides. blockInput is set to true while a fade tween hides one step, and each SetState method
/// sets it back to false, so presses cannot land between two states.
/// </summary>
public class StartGamePanel : Panel
{
    [Header("StartGamePanel")]
    public GameSlotOptionSelector gameSlotOptionSelector;
    public SelectGameSlotKeys selectGameSlotKeys;
    public SelectGameSlotReferences selectGameSlotReferences;
    public PoolReferences poolReferences;
    public NewGameTypeRefences newGameTypeRefences;
    public DifficultyReferences difficultyReferences;

    [Space]
    public GameSlotGUIData gameSlotGUIData;

    [Space]
    public MainMenuPanel mainMenuPanel;

    /// <summary>
    /// Row components, rebuilt by InitSlots on every Enable. Element i shows save slot i and
    /// reports i as its Index, so array positions and Index values can be used interchangeably.
    /// </summary>
    private GameSlotGUI[] _gameSlotGUIs;
    /// <summary>
    /// Row that is highlighted. It can differ from the EventSystem selection while option1, option2
    /// or the instant-action button has focus, and every up or down move from those controls is
    /// measured from this row's Index.
    /// </summary>
    private GameSlotGUI _lastSelectedGameSlotGUI;
    /// <summary>
    /// Row the current copy, erase, new-game or New Game Plus step applies to. SetStateSelecting
    /// clears it, and GameSlot_OnClick, SetStateCopying or SetStateErasing set it again.
    /// </summary>
    private GameSlotGUI _targetGameSlotGUI;
    private State _currentState;
    /// <summary>
    /// Row indexes the cursor may jump to, in ascending order because they are added by increasing
    /// index. In Selecting and Copying they are the empty or invalid slots, which are the copy
    /// destinations. In SelectingBeatedGame they are the beaten Normal slots, which are the New
    /// Game Plus sources.
    /// </summary>
    private List<int> _validSlotIndexes = new List<int>();

    #region Inner Classes

    /// <summary>
    /// Steps of the screen. Option1_OnClickEvent, Option2_OnClickEvent, InstantAction_OnClickEvent,
    /// OnBButtonPressed and the move handlers all switch on this value.
    /// </summary>
    enum State
    {
        Selecting,
        Copying,
        Erasing,
        SelectingNewGameType,
        SelectingDifficulty,
        SelectingBeatedGame,
    }

    /// <summary>
    /// One reusable pair of choices plus a title. PlaceOptions reparents it under a row's options
    /// parent and sets its terms for each state.
    /// </summary>
    [Serializable]
    public class GameSlotOptionSelector
    {
        public RectTransform rectTransform;

        [Space]
        public GameObject optionsSpacer;

        public Localize title;

        public Localize option1;

        public Localize option2;
    }

    /// <summary>
    /// Slot-list references. The height, spacing and padding fields are the numbers InitSlots uses
    /// to stack the rows from the top.
    /// </summary>
    [Serializable]
    public class SelectGameSlotReferences
    {
        public GameObject selectGameSlotParent;

        [Space]
        public GameObject gameSlotPrefab;

        [Space]
        public Transform gameSlotParent;

        [Space]
        public CanvasGroup slotCanvasGroup;
        public CanvasGroup titleCanvasGroup;
        public Localize title;
        public Localize subtitle;

        [Space]
        public float gameSlotHeight;
        public float gameSlotSpacing;
        public Vector2 gameSlotPadding;
    }

    /// <summary>
    /// Decorations that move between rows and options. ReturnToPool parks a decoration under pool
    /// whenever it should not be shown.
    /// </summary>
    [Serializable]
    public class PoolReferences
    {
        public Transform pool;

        [Space]
        public RectTransform spiralLeft;
        public RectTransform spiralRight;

        public RectTransform lineUp;
        public RectTransform lineDown;

        public RectTransform bracketLeft;
        public RectTransform bracketRight;

        public Localize instantAction;
    }

    /// <summary>
    /// Game-type screen shown for an empty row. Its selectables are wired in Awake, and their
    /// interactable flags are set in SetStateSelectingNewGameType.
    /// </summary>
    [Serializable]
    public class NewGameTypeRefences
    {
        public GameObject newGameTypeSelectionParent;

        [Space]
        public CanvasGroup slotCanvasGroup;
        public CanvasGroup titleCanvasGroup;

        [Space]
        public Selectable newGame;
        public Selectable customGame;
        public Selectable newGamePlus;

        [Space]
        public Localize newGamePlusDescription;
    }

    /// <summary>
    /// Difficulty screen that follows the normal new-game choice. Its three selectables form a
    /// vertical list wired in Awake.
    /// </summary>
    [Serializable]
    public class DifficultyReferences
    {
        public GameObject difficultySelectionSlotParent;

        [Space]
        public CanvasGroup slotCanvasGroup;
        public CanvasGroup titleCanvasGroup;

        [Space]
        public Selectable normalGame;
        public Selectable hardGame;
        public Selectable veryHardGame;
    }

    /// <summary>
    /// I2 Localization term names picked in the inspector through TermsPopup. They are passed to
    /// SetTerm, to SetNotValidText on rows, or to PlaceOptions and ChangeInstantActionText.
    /// </summary>
    [Serializable]
    public struct SelectGameSlotKeys
    {
        [TermsPopup()]
        public string I2KeyTitle;

        [TermsPopup()]
        public string I2KeySubtitle;

        [Space]
        [TermsPopup()]
        public string I2KeyNewGame;

        [Space]
        [TermsPopup()]
        public string I2KeyNewGamePlusDescriptionUnlocked;

        [TermsPopup()]
        public string I2KeyNewGamePlusDescriptionLocked;

        [TermsPopup()]
        public string I2KeyNewGamePlusOrigin;

        [TermsPopup()]
        public string I2KeyNewGamePlusDestination;

        [TermsPopup()]
        public string I2KeyNewGamePlusSelectCompletedTitle;

        [Space]
        [TermsPopup()]
        public string I2KeyNewGamePlusSelectBeatedGameTitle;

        [TermsPopup()]
        public string I2KeyNewGamePlusSelectBeatedGameSubtitle;

        [Space]
        [TermsPopup()]
        public string I2KeyCopyTitle;

        [TermsPopup()]
        public string I2KeyCopy;

        [TermsPopup()]
        public string I2KeyCopyHere;

        [Space]
        [TermsPopup()]
        public string I2KeyEraseTitle;

        [TermsPopup()]
        public string I2KeyErase;

        [Space]
        [TermsPopup()]
        public string I2KeyCancel;

        [TermsPopup()]
        public string I2KeyYes;

        [TermsPopup()]
        public string I2KeyNo;

        [Space]
        [TermsPopup()]
        public string I2KeyEmptySlot;
    }

    #endregion

    /// <summary>
    /// Wires move, select, deselect and click hooks once for each fixed control. Slot rows get
    /// their hooks in InitSlots as they are created. The lambdas read the fields when they run, so
    /// they follow whatever state and rows are current.
    /// </summary>
    void Awake()
    {
        #region Option 1 Options

        //SelectableEvents
        var selectableEvents = gameSlotOptionSelector.option1.GetOrAddComponent<SelectableEvents>();

        // Moves from option1, which sits under the target row. Left goes back to the row only in
        // Selecting. Right goes to option2 only when PlaceOptions has left option2 active.
        selectableEvents.OnMoveEvent += dir =>
        {
            if (dir.x < 0)
            {
                if (_currentState == State.Selecting)
                {
                    Select(_lastSelectedGameSlotGUI.GetComponent<Selectable>());
                }
            }

            if (dir.x > 0)
            {
                if (gameSlotOptionSelector.option2.gameObject.activeInHierarchy)
                {
                    Select(gameSlotOptionSelector.option2.GetComponent<Selectable>());
                }
            }

            // In Copying or SelectingBeatedGame, up jumps to the nearest valid row above the
            // highlighted one. The target row counts as an extra stop, so focus can come back to
            // option1 on it.
            if (dir.y > 0)
            {
                switch (_currentState)
                {
                    case State.Selecting:
                        if (_lastSelectedGameSlotGUI.Index > 0)
                        {
                            _lastSelectedGameSlotGUI.Deselect();
                            Select(_gameSlotGUIs[_lastSelectedGameSlotGUI.Index - 1].GetComponent<Selectable>());
                        }

                        break;
                    case State.Copying:
                    case State.SelectingBeatedGame:
                        // Scans _validSlotIndexes backwards for the largest entry below the
                        // highlighted index, ending at -1 when there is none. Example: valid
                        // {1,3,4}, highlighted 4, target 2. The scan stops on the entry holding 3,
                        // and because 2 is not above 3, the instant action moves to row 3.
                        var validIndex = _validSlotIndexes.Count - 1;
                        for (; validIndex > -1; validIndex--)
                        {
                            if (_validSlotIndexes[validIndex] < _lastSelectedGameSlotGUI.Index)
                            {
                                break;
                            }
                        }

                        // No valid row is above, so the only remaining stop is the target, taken
                        // only if it lies above the highlighted row.
                        if (validIndex == -1)
                        {
                            if (_targetGameSlotGUI.Index < _lastSelectedGameSlotGUI.Index)
                            {
                                ReselectTargetGameSlot();
                            }

                        }
                        else
                        {

                            // From here on, validIndex holds the row index itself rather than its
                            // position in the list.
                            validIndex = _validSlotIndexes[validIndex];

                            // The target lies between the found row and the highlighted row, so it
                            // is the nearer stop. Example: valid {1,3,4}, highlighted 3, target 2.
                            // The found row is 1, and since 1 < 2 < 3, focus returns to option1 on
                            // row 2.
                            if (_targetGameSlotGUI.Index < _lastSelectedGameSlotGUI.Index && _targetGameSlotGUI.Index > validIndex)
                            {
                                ReselectTargetGameSlot();
                            }
                            else
                            {
                                // The highlight moves to the valid row, and the instant-action
                                // button, now placed on that row, takes focus.
                                _lastSelectedGameSlotGUI.Deselect();
                                var selectGameSlotGUI = _gameSlotGUIs[validIndex];
                                PlaceInstantActionInSlot(selectGameSlotGUI);
                                _lastSelectedGameSlotGUI = selectGameSlotGUI;

                                Select(poolReferences.instantAction.GetComponent<Selectable>());
                            }
                        }

                        break;
                }
            }

            if (dir.y < 0)
            {
                switch (_currentState)
                {
                    // In Selecting, this is a plain step to the next row down, with nothing
                    // happening on the last row.
                    case State.Selecting:
                        if (_lastSelectedGameSlotGUI.Index < _gameSlotGUIs.Length - 1)
                        {
                            _lastSelectedGameSlotGUI.Deselect();
                            Select(_gameSlotGUIs[_lastSelectedGameSlotGUI.Index + 1].GetComponent<Selectable>());
                        }

                        break;
                    case State.Copying:
                    case State.SelectingBeatedGame:
                        // Finds the first valid row below the highlighted one, the mirror of the
                        // upward scan. FindIndex returns -1 when no entry is larger.
                        var validIndex = _validSlotIndexes.FindIndex(x => x > _lastSelectedGameSlotGUI.Index);
                        if (validIndex == -1)
                        {
                            if (_targetGameSlotGUI.Index > _lastSelectedGameSlotGUI.Index)
                            {
                                ReselectTargetGameSlot();
                            }
                        }
                        else
                        {
                            validIndex = _validSlotIndexes[validIndex];

                            // The target lies between the highlighted row and the next valid row
                            // below, so it is reached first. Example: valid {0,4}, highlighted 0,
                            // target 2. The next valid row is 4, and 0 < 2 < 4 sends focus back to
                            // the target.
                            if (_targetGameSlotGUI.Index > _lastSelectedGameSlotGUI.Index && validIndex > _targetGameSlotGUI.Index)
                            {
                                ReselectTargetGameSlot();
                            }
                            else
                            {
                                _lastSelectedGameSlotGUI.Deselect();
                                var selectGameSlotGUI = _gameSlotGUIs[validIndex];
                                PlaceInstantActionInSlot(selectGameSlotGUI);
                                _lastSelectedGameSlotGUI = selectGameSlotGUI;

                                Select(poolReferences.instantAction.GetComponent<Selectable>());
                            }
                        }

                        break;
                }
            }
        };

        selectableEvents.OnSelectEvent += () =>
        {
            // Offset 5 makes the spirals start 10 units out and slide to 5. They are tinted
            // colorRed only while Erasing, because here option1 confirms the erase.
            PlaceSpirals(gameSlotOptionSelector.option1.transform, 5, _currentState == State.Erasing ? gameSlotGUIData.colorRed : gameSlotGUIData.baseNumberBaseColorSelected);
            var localizeText = (gameSlotOptionSelector.option1.mTarget as Text);
            localizeText.DOColor(gameSlotGUIData.colorOptionSelected, .1f);
        };

        selectableEvents.OnDeselectEvent += () =>
        {
            var localizeText = (gameSlotOptionSelector.option1.mTarget as Text);
            localizeText.DOColor(gameSlotGUIData.colorOptionDeselected, .1f);
        };

        selectableEvents.OnClickEvent += Option1_OnClickEvent;

        (gameSlotOptionSelector.option1.mTarget as Text).color = gameSlotGUIData.colorOptionSelected;

        #endregion

        #region Option 2 Options

        //SelectableEvents
        selectableEvents = gameSlotOptionSelector.option2.GetOrAddComponent<SelectableEvents>();

        selectableEvents.OnMoveEvent += dir =>
        {
            if (dir.x < 0)
            {
                // In Selecting with no empty slot, SetStateSelecting paints option1 in the
                // unavailable colour, so left skips it and returns to the row instead.
                if (_currentState == State.Selecting && _validSlotIndexes.Count == 0)
                {
                    Select(_lastSelectedGameSlotGUI.GetComponent<Selectable>());
                }
                else
                {
                    Select(gameSlotOptionSelector.option1.GetComponent<Selectable>());
                }
            }

            // While Erasing, vertical moves are ignored, so focus stays on the Yes/No pair until
            // one is clicked or the back button is pressed.
            if (_currentState != State.Erasing)
            {
                if (dir.y > 0)
                {
                    if (_lastSelectedGameSlotGUI.Index > 0)
                    {
                        // Unlike the option1 handler, the highlighted row is not unhighlighted
                        // here. GameSlot_OnSelect does that when the new row gains focus.
                        Select(_gameSlotGUIs[_lastSelectedGameSlotGUI.Index - 1].GetComponent<Selectable>());
                    }
                }

                if (dir.y < 0)
                {
                    if (_lastSelectedGameSlotGUI.Index < _gameSlotGUIs.Length - 1)
                    {
                        Select(_gameSlotGUIs[_lastSelectedGameSlotGUI.Index + 1].GetComponent<Selectable>());
                    }
                }
            }

        };

        selectableEvents.OnSelectEvent += () =>
        {
            PlaceSpirals(gameSlotOptionSelector.option2.transform, 5, _currentState == State.Erasing ? gameSlotGUIData.colorRed : gameSlotGUIData.baseNumberBaseColorSelected);
            var localizeText = (gameSlotOptionSelector.option2.mTarget as Text);
            localizeText.DOColor(gameSlotGUIData.colorOptionSelected, .1f);
        };

        selectableEvents.OnDeselectEvent += () =>
        {
            var localizeText = (gameSlotOptionSelector.option2.mTarget as Text);
            localizeText.DOColor(gameSlotGUIData.colorOptionDeselected, .1f);
        };

        selectableEvents.OnClickEvent += Option2_OnClickEvent;

        (gameSlotOptionSelector.option2.mTarget as Text).color = gameSlotGUIData.colorOptionSelected;

        #endregion

        #region Instant Action Options

        //SelectableEvents
        selectableEvents = poolReferences.instantAction.GetOrAddComponent<SelectableEvents>();

        // Same up and down search as option1's Copying branch, used while the instant-action
        // button has focus. It ends without a Select call because this button keeps its focus
        // while it is reparented to the new row.
        selectableEvents.OnMoveEvent += dir =>
        {
            if (dir.y > 0)
            {
                var validIndex = _validSlotIndexes.Count - 1;
                for (; validIndex > -1; validIndex--)
                {
                    if (_validSlotIndexes[validIndex] < _lastSelectedGameSlotGUI.Index)
                    {
                        break;
                    }
                }

                if (validIndex == -1)
                {
                    if (_targetGameSlotGUI.Index < _lastSelectedGameSlotGUI.Index)
                    {
                        ReselectTargetGameSlot();
                    }

                }
                else
                {

                    validIndex = _validSlotIndexes[validIndex];

                    if (_targetGameSlotGUI.Index < _lastSelectedGameSlotGUI.Index && _targetGameSlotGUI.Index > validIndex)
                    {
                        ReselectTargetGameSlot();
                    }
                    else
                    {
                        _lastSelectedGameSlotGUI.Deselect();
                        var selectGameSlotGUI = _gameSlotGUIs[validIndex];
                        PlaceInstantActionInSlot(selectGameSlotGUI);
                        _lastSelectedGameSlotGUI = selectGameSlotGUI;
                    }
                }
            }

            if (dir.y < 0)
            {
                var validIndex = _validSlotIndexes.FindIndex(x => x > _lastSelectedGameSlotGUI.Index);
                if (validIndex == -1)
                {
                    if (_targetGameSlotGUI.Index > _lastSelectedGameSlotGUI.Index)
                    {
                        ReselectTargetGameSlot();
                    }
                }
                else
                {
                    validIndex = _validSlotIndexes[validIndex];

                    if (_targetGameSlotGUI.Index > _lastSelectedGameSlotGUI.Index && validIndex > _targetGameSlotGUI.Index)
                    {
                        ReselectTargetGameSlot();
                    }
                    else
                    {
                        _lastSelectedGameSlotGUI.Deselect();
                        var selectGameSlotGUI = _gameSlotGUIs[validIndex];
                        PlaceInstantActionInSlot(selectGameSlotGUI);
                        _lastSelectedGameSlotGUI = selectGameSlotGUI;
                    }
                }
            }
        };

        selectableEvents.OnClickEvent += InstantAction_OnClickEvent;
        selectableEvents.OnSelectEvent += () =>
        {
            // Uses the untinted overload, so the spirals keep the colour of the control they were
            // on before.
            PlaceSpirals(poolReferences.instantAction.transform, 5);
        };

        //I2Localize
        (poolReferences.instantAction.mTarget as Text).DOColor(gameSlotGUIData.colorOptionSelected, .1f);

        #endregion

        #region New Game Type Options

        #region New Game

        selectableEvents = newGameTypeRefences.newGame.GetOrAddComponent<SelectableEvents>();

        selectableEvents.OnSelectEvent += () => { CustomOption_OnSelect(newGameTypeRefences.newGame); };
        selectableEvents.OnClickEvent += NewGame_OnClickEvent;

        // Down skips customGame when it is not interactable and stays put if neither lower choice
        // is interactable. SetStateSelectingNewGameType always disables customGame, so in practice
        // down reaches newGamePlus only when that choice is enabled.
        selectableEvents.OnMoveEvent += dir =>
        {
            if (dir.y < 0)
            {
                var customGame = newGameTypeRefences.customGame.GetComponent<Selectable>();
                var newGamePlus = newGameTypeRefences.newGamePlus.GetComponent<Selectable>();

                if (customGame.interactable)
                {
                    Select(customGame);
                }
                else if (newGamePlus.interactable)
                {
                    Select(newGameTypeRefences.newGamePlus.GetComponent<Selectable>());
                }
            }
        };

        #endregion

        #region Custom Game

        selectableEvents = newGameTypeRefences.customGame.GetOrAddComponent<SelectableEvents>();

        selectableEvents.OnSelectEvent += () => { CustomOption_OnSelect(newGameTypeRefences.customGame); };
        selectableEvents.OnClickEvent += CustomGame_OnClickEvent;

        // Middle entry: up always returns to newGame, and down goes to newGamePlus.
        selectableEvents.OnMoveEvent += dir =>
        {
            if (dir.y > 0)
            {
                Select(newGameTypeRefences.newGame.GetComponent<Selectable>());
            }

            if (dir.y < 0)
            {
                Select(newGameTypeRefences.newGamePlus.GetComponent<Selectable>());
            }
        };

        #endregion

        #region New Game Plus

        selectableEvents = newGameTypeRefences.newGamePlus.GetOrAddComponent<SelectableEvents>();

        selectableEvents.OnSelectEvent += () => { CustomOption_OnSelect(newGameTypeRefences.newGamePlus); };
        selectableEvents.OnClickEvent += NewGamePlus_OnClickEvent;

        // Up prefers customGame and falls back to newGame when customGame is disabled.
        selectableEvents.OnMoveEvent += dir =>
        {
            if (dir.y > 0)
            {
                var selectable = newGameTypeRefences.customGame.GetComponent<Selectable>();
                if (selectable.interactable)
                {
                    Select(selectable);
                }
                else
                {
                    Select(newGameTypeRefences.newGame.GetComponent<Selectable>());
                }
            }
        };

        #endregion

        #endregion

        #region Difficulty Options

        // Difficulty choices form a plain vertical list of normal, hard and very hard, with no
        // wrap at either end.
        selectableEvents = difficultyReferences.normalGame.GetOrAddComponent<SelectableEvents>();
        selectableEvents.OnSelectEvent += () => { CustomOption_OnSelect(difficultyReferences.normalGame); };
        selectableEvents.OnClickEvent += NormalDifficulty_OnClickEvent;
        selectableEvents.OnMoveEvent += dir =>
        {
            if (dir.y < 0)
            {
                Select(difficultyReferences.hardGame.GetComponent<Selectable>());
            }
        };

        selectableEvents = difficultyReferences.hardGame.GetOrAddComponent<SelectableEvents>();
        selectableEvents.OnSelectEvent += () => { CustomOption_OnSelect(difficultyReferences.hardGame); };
        selectableEvents.OnClickEvent += HardDifficulty_OnClickEvent;
        selectableEvents.OnMoveEvent += dir =>
        {
            if (dir.y > 0)
            {
                Select(difficultyReferences.normalGame.GetComponent<Selectable>());
            }

            if (dir.y < 0)
            {
                Select(difficultyReferences.veryHardGame.GetComponent<Selectable>());
            }
        };

        selectableEvents = difficultyReferences.veryHardGame.GetOrAddComponent<SelectableEvents>();
        selectableEvents.OnSelectEvent += () => { CustomOption_OnSelect(difficultyReferences.veryHardGame); };
        selectableEvents.OnClickEvent += VeryHardDifficulty_OnClickEvent;
        selectableEvents.OnMoveEvent += dir =>
        {
            if (dir.y > 0)
            {
                Select(difficultyReferences.hardGame.GetComponent<Selectable>());
            }
        };

        #endregion

        #region Localization
        // The callback is linked by object and method name, so OnLocalizeCallback must keep that
        // exact name for the description to be post-processed.
        newGameTypeRefences.newGamePlusDescription.LocalizeCallBack.Target = this;
        newGameTypeRefences.newGamePlusDescription.LocalizeCallBack.MethodName = "OnLocalizeCallback";
        #endregion
    }

    /// <summary>
    /// Runs on the New Game Plus description's localize event. Regex.Unescape turns escape
    /// sequences written literally in the translation, such as a backslash followed by n, into the
    /// characters they stand for. A null or empty translation is left untouched.
    /// </summary>
    void OnLocalizeCallback()
    {
        if (!string.IsNullOrEmpty(Localize.MainTranslation))
        {
            var doubleBackslashs = Localize.MainTranslation;
            doubleBackslashs = System.Text.RegularExpressions.Regex.Unescape(doubleBackslashs);
            Localize.MainTranslation = doubleBackslashs;
        }
    }

    #region Panel Methods

    #region Enable

    /// <summary>
    /// Opens input and makes this panel GUIManager's current inventory. InitSlots must run before
    /// the index 0 read and SetStateSelecting, because both need the freshly built _gameSlotGUIs,
    /// and the first row becomes the starting highlight.
    /// </summary>
    public override void Enable()
    {
        base.Enable();

        receiveInput = true;
        GUIManager.Instance.currentInventory = this;

        InitSlots();

        _lastSelectedGameSlotGUI = _gameSlotGUIs[0];

        SetStateSelecting();
    }

    #endregion

    #region Disable

    /// <summary>
    /// Unhighlights the row and forgets it, so no stale highlight remains when the panel is shown
    /// again.
    /// </summary>
    public override void Disable()
    {
        base.Disable();

        if (_lastSelectedGameSlotGUI)
        {
            _lastSelectedGameSlotGUI.Deselect();
            _lastSelectedGameSlotGUI = null;
        }
    }

    #endregion

    #region On Select

    /// <summary>
    /// Back button steps one level back from the current state, for example from difficulty to game
    /// type, or from copying to the list. The base class decides whether the press is handled at
    /// all, and false is returned unchanged when it is not.
    /// </summary>
    public override bool OnBButtonPressed()
    {
        if (base.OnBButtonPressed())
        {
            switch (_currentState)
            {
                case State.Selecting:
                    ReturnToMainMenu();
                    break;
                case State.Copying:
                    CancelCopy();
                    break;
                case State.Erasing:
                    CancelErase();
                    break;
                case State.SelectingNewGameType:
                    CancelSelectNewGameType();
                    break;
                case State.SelectingDifficulty:
                    CancelSelectDifficulty();
                    break;
                case State.SelectingBeatedGame:
                    CancelSelectBeatedGame();
                    break;
            }
            return true;
        }

        return false;
    }
    #endregion

    #endregion

    #region State Machine

    /// <summary>
    /// Returns to the plain list. Titles are reset, both canvas groups fade in from 0 over 0.1 s,
    /// input opens, and every row is made available, with empty rows showing the new-game text.
    /// </summary>
    private void SetStateSelecting()
    {
        _currentState = State.Selecting;

        selectGameSlotReferences.title.SetTerm(selectGameSlotKeys.I2KeyTitle);
        selectGameSlotReferences.subtitle.SetTerm(selectGameSlotKeys.I2KeySubtitle);
        selectGameSlotReferences.slotCanvasGroup.alpha = 0;
        selectGameSlotReferences.slotCanvasGroup.DOFade(1.0f, 0.1f);
        selectGameSlotReferences.titleCanvasGroup.alpha = 0;
        selectGameSlotReferences.titleCanvasGroup.DOFade(1.0f, 0.1f);
        selectGameSlotReferences.selectGameSlotParent.SetActive(true);
        blockInput = false;

        // No action target exists in this state. Later steps set it from the clicked or
        // highlighted row.
        _targetGameSlotGUI = null;
        for (int i = 0; i < _gameSlotGUIs.Length; i++)
        {
            _gameSlotGUIs[i].MarkAsAvailable();
            _gameSlotGUIs[i].SetNotValidText(selectGameSlotKeys.I2KeyNewGame);
        }

        // Focus returns to the remembered row, which fires GameSlot_OnSelect and redraws its
        // options.
        if (_lastSelectedGameSlotGUI)
        {
            Select(_lastSelectedGameSlotGUI.GetComponent<Selectable>());
        }

        // Rebuilds the copy destinations from current data: a slot with no data or data that is
        // not valid is a destination. Example: slots [filled, empty, filled] gives {1}.
        _validSlotIndexes.Clear();
        for (int i = 0; i < _gameSlotGUIs.Length; i++)
        {
            var gameSlotGUI = _gameSlotGUIs[i];
            var gameSlot = gameSlotGUI.GameSlot;
            if (gameSlot == null || !gameSlot.IsValid)
            {
                _validSlotIndexes.Add(i);
            }
        }

        (gameSlotOptionSelector.option1.mTarget as Text).DOColor(_validSlotIndexes.Count == 0 ? gameSlotGUIData.colorOptionUnavailable : gameSlotGUIData.colorOptionDeselected, .1f);
        (gameSlotOptionSelector.option2.mTarget as Text).DOColor(gameSlotGUIData.colorOptionDeselected, .1f);
    }

    /// <summary>
    /// Uses the highlighted filled row as the copy source. Filled rows other than the source are
    /// greyed, empty rows stay available with the empty-slot text, and focus starts on option1
    /// (Cancel). The up and down handlers then reach the destinations from there.
    /// </summary>
    private void SetStateCopying()
    {
        _currentState = State.Copying;

        _targetGameSlotGUI = _lastSelectedGameSlotGUI;

        int i;
        for (i = 0; i < _gameSlotGUIs.Length; i++)
        {
            if (!_validSlotIndexes.Contains(i) && _gameSlotGUIs[i] != _targetGameSlotGUI)
            {
                _gameSlotGUIs[i].MarkAsUnavailable();
            }

            _gameSlotGUIs[i].SetNotValidText(selectGameSlotKeys.I2KeyEmptySlot);
        }

        // An empty second key hides option2, leaving Cancel as the only choice under the title.
        PlaceOptions(_targetGameSlotGUI.optionsParent.transform, selectGameSlotKeys.I2KeyCancel, string.Empty, selectGameSlotKeys.I2KeyCopyTitle);
        var validIndex = _validSlotIndexes[0];
        // Lines and brackets mark the source row while the instant-action button travels over the
        // destinations.
        PlaceLines(_targetGameSlotGUI.transform);
        PlaceBrackets(_targetGameSlotGUI.transform);
        // ChangeInstantActionText reads _currentState, so it must run after the state was set to
        // Copying above so the button sizes to its text.
        ChangeInstantActionText(selectGameSlotKeys.I2KeyCopyHere);

        Select(gameSlotOptionSelector.option1.GetOrAddComponent<Selectable>());
    }

    /// <summary>
    /// Only the row to erase stays marked, drawn with red lines. Every other row is greyed, and
    /// focus starts on option2, the No choice.
    /// </summary>
    private void SetStateErasing()
    {
        _currentState = State.Erasing;

        _targetGameSlotGUI = _lastSelectedGameSlotGUI;

        PlaceOptions(_targetGameSlotGUI.optionsParent.transform, selectGameSlotKeys.I2KeyYes, selectGameSlotKeys.I2KeyNo, selectGameSlotKeys.I2KeyEraseTitle);
        (gameSlotOptionSelector.option1.mTarget as Text).DOColor(gameSlotGUIData.colorOptionSelected, .1f);
        _targetGameSlotGUI.MarkToErase();
        PlaceLines(_targetGameSlotGUI.transform, gameSlotGUIData.colorRed);
        for (int i = 0; i < _gameSlotGUIs.Length; i++)
        {
            var gameSlotGUI = _gameSlotGUIs[i];
            if (gameSlotGUI != _targetGameSlotGUI)
            {
                gameSlotGUI.MarkAsUnavailable();
            }
        }

        // Selection is cleared first so option2 gets a fresh select event even if it already had
        // focus. That event re-places the spirals in red, because the state is already Erasing.
        Select(null);
        Select(gameSlotOptionSelector.option2.GetComponent<Selectable>());
    }

    /// <summary>
    /// Shows the game-type choices for the empty row stored by GameSlot_OnClick. The screen fades
    /// in from 0 and focus starts on newGame.
    /// </summary>
    private void SetStateSelectingNewGameType()
    {
        _currentState = State.SelectingNewGameType;

        newGameTypeRefences.slotCanvasGroup.alpha = 0;
        newGameTypeRefences.slotCanvasGroup.DOFade(1.0f, 0.1f);
        newGameTypeRefences.titleCanvasGroup.alpha = 0;
        newGameTypeRefences.titleCanvasGroup.DOFade(1.0f, 0.1f);
        newGameTypeRefences.newGameTypeSelectionParent.SetActive(true);

        blockInput = false;
        Select(newGameTypeRefences.newGame.GetComponent<Selectable>());

        // Custom game is always faded to baseAlphaNotAvailable and made non-interactable on this
        // screen.
        var customGameCanvasGroup = newGameTypeRefences.customGame.GetOrAddComponent<CanvasGroup>();
        customGameCanvasGroup.DOFade(gameSlotGUIData.baseAlphaNotAvailable, .1f);
        var customGameSelectable = newGameTypeRefences.customGame.GetOrAddComponent<Selectable>();
        customGameSelectable.interactable = false;

        // Array.Find returns null when no row reports HasBeatedGame. New Game Plus is therefore
        // enabled, fully opaque and given the unlocked description only when at least one row
        // does.
        var hasAnyCompletedGame = Array.Find(_gameSlotGUIs, x => { return x.HasBeatedGame; }) != null;
        var newGamePlusCanvasGroup = newGameTypeRefences.newGamePlus.GetOrAddComponent<CanvasGroup>();
        newGamePlusCanvasGroup.DOFade(!hasAnyCompletedGame ? gameSlotGUIData.baseAlphaNotAvailable : 1, .1f);
        var newGamePlusSelectable = newGameTypeRefences.newGamePlus.GetOrAddComponent<Selectable>();
        newGamePlusSelectable.interactable = hasAnyCompletedGame;
        newGameTypeRefences.newGamePlusDescription.SetTerm(!hasAnyCompletedGame ? selectGameSlotKeys.I2KeyNewGamePlusDescriptionLocked : selectGameSlotKeys.I2KeyNewGamePlusDescriptionUnlocked);
    }

    private void SetStateSelectingDifficulty()
    {
        _currentState = State.SelectingDifficulty;

        difficultyReferences.slotCanvasGroup.alpha = 0;
        difficultyReferences.slotCanvasGroup.DOFade(1.0f, 0.1f);
        difficultyReferences.titleCanvasGroup.alpha = 0;
        difficultyReferences.titleCanvasGroup.DOFade(1.0f, 0.1f);
        difficultyReferences.difficultySelectionSlotParent.SetActive(true);
        blockInput = false;
        // Hard is the choice selected when the difficulty screen opens.
        Select(difficultyReferences.hardGame.GetComponent<Selectable>());
    }

    /// <summary>
    /// Reuses the slot list so the player can pick the beaten game to start New Game Plus from.
    /// _targetGameSlotGUI stays the empty destination chosen earlier and is kept available.
    /// </summary>
    private void SetStateSelectingBeatedGame()
    {
        _currentState = State.SelectingBeatedGame;

        selectGameSlotReferences.title.SetTerm(selectGameSlotKeys.I2KeyNewGamePlusSelectBeatedGameTitle);
        selectGameSlotReferences.subtitle.SetTerm(selectGameSlotKeys.I2KeyNewGamePlusSelectBeatedGameSubtitle);
        selectGameSlotReferences.slotCanvasGroup.alpha = 0;
        selectGameSlotReferences.slotCanvasGroup.DOFade(1.0f, 0.1f);
        selectGameSlotReferences.titleCanvasGroup.alpha = 0;
        selectGameSlotReferences.titleCanvasGroup.DOFade(1.0f, 0.1f);
        selectGameSlotReferences.selectGameSlotParent.SetActive(true);
        blockInput = false;

        // Rebuilt so that only valid slots of GameType.Normal with a beaten game are stops. Valid
        // slots of other types, or not yet beaten, are greyed.
        _validSlotIndexes.Clear();
        for (int i = 0; i < _gameSlotGUIs.Length; i++)
        {
            var gameSlotGUI = _gameSlotGUIs[i];
            if (gameSlotGUI == _targetGameSlotGUI)
            {
                gameSlotGUI.MarkAsAvailable();
            }
            else if (gameSlotGUI.GameSlot != null && gameSlotGUI.GameSlot.IsValid)
            {
                if (gameSlotGUI.GameSlot.gameType == GameSlot.GameType.Normal && gameSlotGUI.HasBeatedGame)
                {
                    gameSlotGUI.MarkAsAvailable();
                    _validSlotIndexes.Add(i);
                }
                else
                {
                    gameSlotGUI.MarkAsUnavailable();
                }
            }
            else
            {
                // Empty or invalid rows other than the target cannot be a source, so they are
                // greyed with the empty-slot text.
                gameSlotGUI.MarkAsUnavailable();
                gameSlotGUI.SetNotValidText(selectGameSlotKeys.I2KeyEmptySlot);
            }
        }

        // This must come after the state change, because PlaceOptions gives option1 a fixed 120
        // width only in SelectingBeatedGame.
        PlaceOptions(_targetGameSlotGUI.optionsParent.transform, selectGameSlotKeys.I2KeyCancel, string.Empty, selectGameSlotKeys.I2KeyNewGamePlusSelectCompletedTitle);

        PlaceBrackets(_targetGameSlotGUI.transform);
        ChangeInstantActionText(selectGameSlotKeys.I2KeyNewGamePlusOrigin);
        // The instant-action button is labelled as the origin, and the target row as the
        // destination.
        _targetGameSlotGUI.SetNotValidText(selectGameSlotKeys.I2KeyNewGamePlusDestination);

        Select(gameSlotOptionSelector.option1.GetOrAddComponent<Selectable>());
    }

    #endregion

    #region ON ACTIONS

    #region Copying

    /// <summary>
    /// The slot entry becomes null. If it was GameManager's current slot, the most recent remaining
    /// slot takes over. The result is saved, rows are redrawn from the array, and CancelErase
    /// returns to Selecting.
    /// </summary>
    private void ConfirmEraseSlot(GameSlotGUI gameSlotGUI)
    {
        GameManager.Instance.gameSaveData.gameSlots[gameSlotGUI.Index] = null;

        if (GameManager.Instance.currentGameSlot == gameSlotGUI.GameSlot)
        {
            GameManager.Instance.currentGameSlot = GameManager.Instance.GetMostRecentSlot();
        }

        GameManager.Instance.SerializeGameSlot();
        RefreshSlots();
        CancelErase();
    }

    /// <summary>
    /// Copies by serializing the source to fsData and deserializing its compressed JSON into a new
    /// GameSlot, so the destination is built from text rather than sharing the source object.
    /// RefreshSlots runs before CancelCopy, so SetStateSelecting already counts the destination as
    /// filled. The save is written last.
    /// </summary>
    private void ConfirmCopySlot(GameSlotGUI from, GameSlotGUI to)
    {
        fsData fsdata;
        FsJSONManager.Serialize(from.GameSlot, out fsdata);
        var copy = new GameSlot();
        FsJSONManager.Deserialize(fsJsonPrinter.CompressedJson(fsdata), ref copy);
        GameManager.Instance.gameSaveData.gameSlots[to.Index] = copy;
        RefreshSlots();
        CancelCopy();
        GameManager.Instance.SerializeGameSlot();
    }

    /// <summary>
    /// Copies the beaten slot into the empty destination, converts the copy through
    /// StartNewGamePlusGame, then makes it GameManager's current slot and saves. The source slot is
    /// left unchanged.
    /// </summary>
    private void ConfirmNewGamePlus(GameSlotGUI from, GameSlotGUI to)
    {
        CopySlot(from.Index, to.Index);
        StartNewGamePlusGame(to.Index);

        GameManager.Instance.currentGameSlot = GameManager.Instance.gameSaveData.gameSlots[to.Index];
        GameManager.Instance.SerializeGameSlot();
    }

    /// <summary>
    /// Parks the brackets and the instant-action button, unhighlights the destination, and moves
    /// the highlight back to the source row before returning to Selecting.
    /// </summary>
    private void CancelCopy()
    {
        ReturnToPool(poolReferences.bracketLeft);
        ReturnToPool(poolReferences.bracketRight);
        ReturnToPool(poolReferences.instantAction.transform);

        _lastSelectedGameSlotGUI.Deselect();
        _lastSelectedGameSlotGUI = _targetGameSlotGUI;

        SetStateSelecting();
    }

    /// <summary>
    /// Removes the erase mark and returns the highlight to the target row, which now may hold no
    /// data after a confirmed erase.
    /// </summary>
    private void CancelErase()
    {
        _targetGameSlotGUI.UnmarkErase();
        _lastSelectedGameSlotGUI = _targetGameSlotGUI;
        SetStateSelecting();
    }

    #endregion

    #region Select New Game Type

    /// <summary>
    /// Clears focus and blocks input while the game-type screen fades out over 0.1 s. Only when the
    /// fade completes is the screen hidden and the list restored with the clicked empty row
    /// highlighted.
    /// </summary>
    private void CancelSelectNewGameType()
    {
        Select(null);
        blockInput = true;

        newGameTypeRefences.titleCanvasGroup.DOFade(0.0f, 0.1f);

        newGameTypeRefences.slotCanvasGroup.DOFade(0.0f, 0.1f).OnComplete(() =>
        {
            newGameTypeRefences.newGameTypeSelectionParent.SetActive(false);

            _lastSelectedGameSlotGUI = _targetGameSlotGUI;

            SetStateSelecting();
        });

    }

    #endregion

    #region Select Difficulty

    /// <summary>
    /// Back from difficulty goes to the game-type screen, not the list, after the same blocked 0.1
    /// s fade.
    /// </summary>
    private void CancelSelectDifficulty()
    {
        Select(null);
        blockInput = true;

        difficultyReferences.titleCanvasGroup.DOFade(0.0f, 0.1f);

        difficultyReferences.slotCanvasGroup.DOFade(0.0f, 0.1f).OnComplete(() =>
        {
            difficultyReferences.difficultySelectionSlotParent.SetActive(false);
            SetStateSelectingNewGameType();
        });
    }

    #endregion

    #region Select Beated Game

    /// <summary>
    /// Leaves New Game Plus source selection. Once the fade completes, the decorations are parked
    /// and the highlight returns from the source row to the empty target row.
    /// </summary>
    private void CancelSelectBeatedGame()
    {
        Select(null);
        blockInput = true;

        selectGameSlotReferences.titleCanvasGroup.DOFade(0.0f, 0.1f);

        selectGameSlotReferences.slotCanvasGroup.DOFade(0.0f, 0.1f).OnComplete(() =>
        {
            selectGameSlotReferences.selectGameSlotParent.SetActive(false);

            ReturnToPool(poolReferences.bracketLeft);
            ReturnToPool(poolReferences.bracketRight);
            ReturnToPool(poolReferences.instantAction.transform);

            _lastSelectedGameSlotGUI.Deselect();
            _lastSelectedGameSlotGUI = _targetGameSlotGUI;

            SetStateSelecting();
        });
    }

    #endregion

    #region On Game Slot


    /// <summary>
    /// Intentionally empty deselect hook: rows are unhighlighted by whichever code moves the
    /// highlight instead.
    /// </summary>
    private void GameSlot_OnDeselect(GameSlotGUI gameSlotGUI)
    {
    }

    /// <summary>
    /// Runs whenever a row gains focus. It moves the highlight there and puts spirals and lines on
    /// it. In Selecting, filled rows show Copy and Erase, and for empty rows the option selector
    /// goes back to the pool.
    /// </summary>
    private void GameSlot_OnSelect(GameSlotGUI gameSlotGUI)
    {
        if (_lastSelectedGameSlotGUI)
        {
            _lastSelectedGameSlotGUI.Deselect();
        }

        _lastSelectedGameSlotGUI = gameSlotGUI;

        gameSlotGUI.Select();
        PlaceSpirals(gameSlotGUI.selectableParent.transform, 5, gameSlotGUIData.baseNumberBaseColorSelected);
        PlaceLines(gameSlotGUI.transform, gameSlotGUIData.baseNumberBaseColorSelected);

        if (_currentState == State.Selecting)
        {
            if (gameSlotGUI.GameSlot != null && gameSlotGUI.GameSlot.IsValid)
            {
                PlaceOptions(gameSlotGUI.optionsParent.transform, selectGameSlotKeys.I2KeyCopy,
                    selectGameSlotKeys.I2KeyErase, string.Empty);
            }
            else
            {
                ReturnToPool(gameSlotOptionSelector.rectTransform);
            }
        }
    }

    /// <summary>
    /// option1 means Copy in Selecting, Cancel in Copying, Yes in Erasing and Cancel in
    /// SelectingBeatedGame. In the other states the click does nothing.
    /// </summary>
    private void Option1_OnClickEvent()
    {
        switch (_currentState)
        {
            case State.Selecting:
                SetStateCopying();
                break;
            case State.Copying:
                CancelCopy();
                break;
            case State.Erasing:
                ConfirmEraseSlot(_targetGameSlotGUI);
                break;
            case State.SelectingBeatedGame:
                CancelSelectBeatedGame();
                break;
        }
    }

    /// <summary>
    /// option2 means Erase in Selecting and No in Erasing. Elsewhere it is hidden or ignored.
    /// </summary>
    private void Option2_OnClickEvent()
    {
        switch (_currentState)
        {
            case State.Selecting:
                SetStateErasing();
                break;
            case State.Erasing:
                CancelErase();
                break;
        }
    }

    /// <summary>
    /// The two calls use opposite argument orders. Copying goes from the target to the highlighted
    /// empty row, while New Game Plus goes from the highlighted beaten row to the target.
    /// </summary>
    private void InstantAction_OnClickEvent()
    {
        switch (_currentState)
        {
            case State.Copying:
                ConfirmCopySlot(_targetGameSlotGUI, _lastSelectedGameSlotGUI);
                break;
            case State.SelectingBeatedGame:
                ConfirmNewGamePlus(_lastSelectedGameSlotGUI, _targetGameSlotGUI);
                break;
        }
    }

    #endregion

    #region Select New Game Type

    /// <summary>
    /// Normal new game: the type screen fades out with input blocked, then the difficulty screen
    /// opens.
    /// </summary>
    private void NewGame_OnClickEvent()
    {
        Select(null);
        blockInput = true;

        newGameTypeRefences.titleCanvasGroup.DOFade(0.0f, 0.1f);

        newGameTypeRefences.slotCanvasGroup.DOFade(0.0f, 0.1f).OnComplete(() =>
        {
            newGameTypeRefences.newGameTypeSelectionParent.SetActive(false);
            SetStateSelectingDifficulty();
        });
    }

    /// <summary>
    /// The click does nothing, and the option is also kept non-interactable.
    /// </summary>
    private void CustomGame_OnClickEvent()
    {
    }

    /// <summary>
    /// After the fade, the slot list reopens in SelectingBeatedGame to choose which beaten game to
    /// carry over.
    /// </summary>
    private void NewGamePlus_OnClickEvent()
    {
        Select(null);
        blockInput = true;

        newGameTypeRefences.titleCanvasGroup.DOFade(0.0f, 0.1f);

        newGameTypeRefences.slotCanvasGroup.DOFade(0.0f, 0.1f).OnComplete(() =>
        {
            newGameTypeRefences.newGameTypeSelectionParent.SetActive(false);
            SetStateSelectingBeatedGame();
        });
    }

    #endregion

    #region Select Difficulty

    /// <summary>
    /// Difficulty is written as 0, 1 or 2 to the GAME section before the target slot is reset and
    /// started. The hard and very hard handlers differ only in that value.
    /// </summary>
    private void NormalDifficulty_OnClickEvent()
    {
        OptionsManager.Set("GAME", "Difficulty", 0);
        StartNewNormalGame(_targetGameSlotGUI.Index);
    }

    private void HardDifficulty_OnClickEvent()
    {
        OptionsManager.Set("GAME", "Difficulty", 1);
        StartNewNormalGame(_targetGameSlotGUI.Index);
    }

    private void VeryHardDifficulty_OnClickEvent()
    {
        OptionsManager.Set("GAME", "Difficulty", 2);
        StartNewNormalGame(_targetGameSlotGUI.Index);
    }

    #endregion

    /// <summary>
    /// Shared select look for the type and difficulty choices. The spirals go on a child that must
    /// be named Text - Title.
    /// </summary>
    private void CustomOption_OnSelect(Selectable option)
    {
        PlaceLines(option.transform);
        PlaceSpirals(option.transform.Find("Text - Title"), 5);
    }

    /// <summary>
    /// A filled, valid row loads its game. Otherwise the list fades out with input blocked, and the
    /// row becomes the target only once the fade completes, just before the game-type screen opens.
    /// </summary>
    private void GameSlot_OnClick(int currentGameSlotGUIIndex)
    {
        var thisGameSlot = _gameSlotGUIs[currentGameSlotGUIIndex];

        if (thisGameSlot.GameSlot != null && thisGameSlot.GameSlot.IsValid)
        {
            StartGame(thisGameSlot.GameSlot);
        }
        else
        {
            Select(null);
            blockInput = true;

            selectGameSlotReferences.titleCanvasGroup.DOFade(0.0f, 0.1f);

            selectGameSlotReferences.slotCanvasGroup.DOFade(0.0f, 0.1f).OnComplete(() =>
            {
                _targetGameSlotGUI = thisGameSlot;
                selectGameSlotReferences.selectGameSlotParent.SetActive(false);
                SetStateSelectingNewGameType();
            });
        }
    }

    #endregion

    /// <summary>
    /// Initializes the game slot data
    /// </summary>
    private void InitSlots()
    {
        // Reuses existing row children and only creates rows past the current child count, so
        // hooks are added once per row object. Every row is repositioned and given its slot data
        // on each call.
        var gameSlots = GameManager.Instance.gameSaveData.gameSlots;
        _gameSlotGUIs = new GameSlotGUI[gameSlots.Length];
        for (int i = 0; i < gameSlots.Length; i++)
        {
            GameSlotGUI currentGameSlotGUI = null;

            if (selectGameSlotReferences.gameSlotParent.childCount <= i)
            {
                currentGameSlotGUI = selectGameSlotReferences.gameSlotParent.AddChild(selectGameSlotReferences.gameSlotPrefab).GetComponent<GameSlotGUI>();
                
                // Per-iteration copy: all closures share the for variable i, so without this copy
                // every hook would see the final value.
                int currentGameSlotGUIIndex = i;

                //SelectableEvents
                currentGameSlotGUI.GetOrAddComponent<SelectableEvents>().Init(() =>
                {
                    // Looked up when the hook runs, so it follows the array rebuilt by later
                    // InitSlots calls.
                    var gameSlotGUI = _gameSlotGUIs[currentGameSlotGUIIndex];
                    GameSlot_OnSelect(gameSlotGUI);
                }, () =>
                {
                    var gameSlotGUI = _gameSlotGUIs[currentGameSlotGUIIndex];
                    GameSlot_OnDeselect(gameSlotGUI);

                }, () =>
                {
                    GameSlot_OnClick(currentGameSlotGUIIndex);
                },
                    dir =>
                    {
                        // Up and down move between neighbouring rows. Right opens the options of a
                        // filled row.
                        var gameSlotGUI = _gameSlotGUIs[currentGameSlotGUIIndex];
                        if (dir.y > 0)
                        {
                            if (gameSlotGUI.Index > 0)
                            {
                                // Recorded before Select so GameSlot_OnSelect unhighlights this
                                // row when the neighbour gains focus.
                                _lastSelectedGameSlotGUI = gameSlotGUI;
                                Select(_gameSlotGUIs[gameSlotGUI.Index - 1].GetComponent<Selectable>());
                            }
                        }

                        if (dir.y < 0)
                        {
                            if (gameSlotGUI.Index < _gameSlotGUIs.Length - 1)
                            {
                                _lastSelectedGameSlotGUI = gameSlotGUI;
                                Select(_gameSlotGUIs[gameSlotGUI.Index + 1].GetComponent<Selectable>());
                            }
                        }

                        if (dir.x > 0)
                        {
                            // Empty rows have no options to move to. For a filled row, right goes
                            // to Erase when Selecting with no empty slot, because Copy is
                            // unavailable then, and to option1 otherwise.
                            if (gameSlotGUI.GameSlot != null && gameSlotGUI.GameSlot.IsValid)
                            {
                                if (_currentState == State.Selecting &&
                                    _validSlotIndexes.Count == 0)
                                {
                                    gameSlotOptionSelector.option2.GetComponent<Selectable>().Select();
                                }
                                else
                                {
                                    gameSlotOptionSelector.option1.GetComponent<Selectable>().Select();
                                }
                            }
                        }
                    });
            }
            else
            {
                currentGameSlotGUI = selectGameSlotReferences.gameSlotParent.GetChild(i).GetComponent<GameSlotGUI>();
            }

            //Set Y Pos
            currentGameSlotGUI.GetRectTransform().anchoredPosition = new Vector2(
                selectGameSlotReferences.gameSlotPadding.x,
                selectGameSlotReferences.gameSlotPadding.y - i * (selectGameSlotReferences.gameSlotHeight + selectGameSlotReferences.gameSlotSpacing));
            // The position set above steps down by height plus spacing for each row. For example,
            // with padding.y -10, height 60 and spacing 10, row 2 sits at -150.
            currentGameSlotGUI.Init(i, gameSlots[i]);

            _gameSlotGUIs[i] = currentGameSlotGUI;
        }
    }

    /// <summary>
    /// Reloads each row's data in place after the save array changes, without rebuilding or
    /// repositioning rows. It relies on the array length matching the one InitSlots used.
    /// </summary>
    private void RefreshSlots()
    {
        var gameSlots = GameManager.Instance.gameSaveData.gameSlots;
        for (int i = 0; i < gameSlots.Length; i++)
        {
            _gameSlotGUIs[i].Init(i, gameSlots[i]);
        }
    }

    /// <summary>
    /// Clears focus and the input owner, then hands GUIManager.FadeBoth two steps: switch to the
    /// dungeon loading panel, and load the slot.
    /// </summary>
    private void StartNewGame(GameSlot gameSlot)
    {
        Select(null);
        GUIManager.Instance.currentInventory = null;
        GUIManager.Instance.FadeBoth(() =>
        {
            GUIManager.Instance.GoToDungeonLoadingPanel();

        }, () =>
        {
            GameManager.Instance.LoadSlot(gameSlot);
        });
    }

    /// <summary>
    /// Loads a slot. When hasInvalidDLC is set, the DLC pop-ups are shown instead and nothing is
    /// loaded.
    /// </summary>
    private void StartGame(GameSlot gameSlot)
    {
        Select(null);

        if (gameSlot.hasInvalidDLC)
        {
            StartCoroutine(ShowInvalidDLCInfo(gameSlot));
            return;
        }

        GUIManager.Instance.currentInventory = null;
        GUIManager.Instance.FadeBoth(() =>
        {
            // showHUDSOnDisable is false only around this panel switch and is set back to true
            // right after.
            GUIManager.Instance.dungeonLoadingPanel.showHUDSOnDisable = false;
            GUIManager.Instance.GoToDungeonLoadingPanel(false, ItemMaster.Culture.Golem, 0, false);
            GUIManager.Instance.dungeonLoadingPanel.showHUDSOnDisable = true;
        }, () =>
        {
            GameManager.Instance.LoadSlot(gameSlot);
        });
    }

    /// <summary>
    /// Blocks input while GameManager shows the DLC pop-ups. It then restores focus on the
    /// highlighted row, or on row 0 if none is recorded.
    /// </summary>
    private IEnumerator ShowInvalidDLCInfo(GameSlot gameSlot)
    {
        blockInput = true;
        yield return StartCoroutine(GameManager.ShowInvalidDLCPopUps(gameSlot));
        blockInput = false;
        if (_lastSelectedGameSlotGUI)
        {
            Select(_lastSelectedGameSlotGUI.GetComponent<Selectable>());
        }
        else
        {
            Select(_gameSlotGUIs[0].GetComponent<Selectable>());
        }
    }

    #region OPTION SELECTOR

    /// <summary>
    /// Moves the highlight from a destination row back to the target row, puts focus on option1
    /// there, and parks the instant-action button.
    /// </summary>
    private void ReselectTargetGameSlot()
    {
        _lastSelectedGameSlotGUI.Deselect();

        _targetGameSlotGUI.Select();
        _lastSelectedGameSlotGUI = _targetGameSlotGUI;

        PlaceLines(_targetGameSlotGUI.transform);
        PlaceSpirals(gameSlotOptionSelector.option1.transform, 5);
        Select(gameSlotOptionSelector.option1.GetComponent<Selectable>());
        ReturnToPool(poolReferences.instantAction.transform);
    }

    /// <summary>
    /// Highlights the row, records it, and moves the lines, the instant-action button and its
    /// spirals onto it. The empty key keeps the button's current text.
    /// </summary>
    private void PlaceInstantActionInSlot(GameSlotGUI emptySlot)
    {
        emptySlot.Select();
        _lastSelectedGameSlotGUI = emptySlot;

        PlaceLines(emptySlot.transform);
        PlaceInstantAction(emptySlot.optionsParent.transform, string.Empty);
        PlaceSpirals(poolReferences.instantAction.transform, 5);
    }


    #endregion

    /// <summary>
    /// Wraps EventSystem selection. Selecting the object that already has focus is skipped, so no
    /// events fire. Otherwise the selection is cleared first, which deselects the old object before
    /// the new one is selected, and a null argument just clears focus.
    /// </summary>
    private void Select(Selectable selectable)
    {
        //if trying to select the same game object, exit
        var eventSystem = EventSystem.current;
        if (selectable && selectable.gameObject == eventSystem.currentSelectedGameObject)
        {
            return;
        }

        //otherwise, clear selection first...
        eventSystem.SetSelectedGameObject(null);

        //...exit if given null...
        if (selectable == null)
        {
            return;
        }

        //...and finally, attempt to select the given gameobject
        selectable.Select();
    }

    #region Game Slot Sub-Options

    /// <summary>
    /// Parks a decoration under the pool transform. It stays there until a Place method reparents
    /// it.
    /// </summary>
    private void ReturnToPool(Transform transform)
    {
        transform.SetParent(poolReferences.pool);
    }

    /// <summary>
    /// The spirals start twice the offset away and slide in over 0.1 s. An offset of 5 starts them
    /// at -10 and 10 and ends them at -5 and 5.
    /// </summary>
    private void PlaceSpirals(Transform transform, float offset)
    {
        poolReferences.spiralLeft.SetParent(transform);
        poolReferences.spiralLeft.anchoredPosition = new Vector3(-offset * 2, 0);
        poolReferences.spiralRight.SetParent(transform);
        poolReferences.spiralRight.anchoredPosition = new Vector3(offset * 2, 0);

        poolReferences.spiralLeft.DOAnchorPosX(-offset, .1f);
        poolReferences.spiralRight.DOAnchorPosX(offset, .1f);
    }

    private void PlaceSpirals(Transform transform, float offset, Color color)
    {
        PlaceSpirals(transform, offset);

        poolReferences.spiralLeft.GetComponent<Image>().DOColor(color, .1f);
        poolReferences.spiralRight.GetComponent<Image>().DOColor(color, .1f);
    }

    /// <summary>
    /// The lines start at minus half the target's width and grow to 40 wide over 0.15 s while
    /// fading in. A width of 200 starts them at -100. They sit 3 units above and below in the
    /// slot-list states and 6 units on the type and difficulty choices.
    /// </summary>
    private void PlaceLines(Transform transform)
    {
        float width;
        var transformRect = (transform as RectTransform).rect;
        width = transformRect.width;

        var x = 0;
        var initialWidth = 40;
        var finalY = 6;
        if (_currentState == State.Selecting || _currentState == State.Copying || _currentState == State.Erasing || _currentState == State.SelectingBeatedGame)
        {
            finalY = 3;
        }

        // A line already under this transform is left alone, so repeated calls on the same row do
        // not restart its animation.
        if (poolReferences.lineDown.parent != transform)
        {
            poolReferences.lineDown.SetParent(transform);
            poolReferences.lineDown.anchoredPosition = new Vector2(x, -finalY);
            poolReferences.lineDown.sizeDelta = new Vector2(-width / 2, 1);
            poolReferences.lineDown.DOSizeDelta(new Vector2(initialWidth, 1), 0.15f);
            poolReferences.lineDown.GetComponent<Image>().DOFade(0, .1f).From();
        }

        if (poolReferences.lineUp.parent != transform)
        {
            poolReferences.lineUp.SetParent(transform);
            // As the first sibling, lineUp is drawn behind the other children.
            poolReferences.lineUp.SetAsFirstSibling();
            poolReferences.lineUp.anchoredPosition = new Vector2(x, finalY);
            poolReferences.lineUp.sizeDelta = new Vector2(-width / 2, 1);
            poolReferences.lineUp.DOSizeDelta(new Vector2(initialWidth, 1), 0.15f);
            poolReferences.lineUp.GetComponent<Image>().DOFade(0, .1f).From();
        }
    }

    /// <summary>
    /// Colour overload. The tint tween runs even when the lines were already in place and skipped
    /// the position reset.
    /// </summary>
    private void PlaceLines(Transform transform, Color color)
    {
        PlaceLines(transform);
        poolReferences.lineDown.GetComponent<Image>().DOColor(color, .1f);
        poolReferences.lineUp.GetComponent<Image>().DOColor(color, .1f);
    }

    /// <summary>
    /// Brackets are reparented to the row at -40 and 40 and fade in from transparent over 0.1 s.
    /// </summary>
    private void PlaceBrackets(Transform transform)
    {
        poolReferences.bracketLeft.SetParent(transform);
        poolReferences.bracketLeft.anchoredPosition = new Vector2(-40, 0);
        poolReferences.bracketRight.SetParent(transform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(gameSlotOptionSelector.rectTransform);
        poolReferences.bracketRight.anchoredPosition = new Vector2(40, 0);
        poolReferences.bracketLeft.GetComponent<Image>().DOFade(0, .1f).From();
        poolReferences.bracketRight.GetComponent<Image>().DOFade(0, .1f).From();
    }

    /// <summary>
    /// Moves the instant-action button to the given parent at its origin. The term changes only
    /// when a non-empty key is passed.
    /// </summary>
    private void PlaceInstantAction(Transform transform, string I2Key)
    {
        var rectTransform = poolReferences.instantAction.transform as RectTransform;
        rectTransform.SetParent(transform);
        rectTransform.anchoredPosition = new Vector2(0, 0);

        if (!string.IsNullOrEmpty(I2Key))
        {
            ChangeInstantActionText(I2Key);
        }
    }

    #endregion

    #region Shared Methods

    /// <summary>
    /// Converts a slot in place for New Game Plus. Quests, familiars, shop, progress counters and
    /// DLC lists are reset, and items that are not kept are sold into willGold at half price
    /// through GetCorrectPriceToUpgradeToNewGamePlus. Steps that read old values come before the
    /// steps that reset them.
    /// </summary>
    public static void UpdateSlotToNewGamePlus(GameSlot slotToUpdate)
    {
        // Reads bit 128 of culturesDefeated before that field is set to 1 further down. The stored
        // result picks the Training Sword's plus level.
        slotToUpdate.wasDlcCompleted = ((slotToUpdate.culturesDefeated & 128) > 0);
        slotToUpdate.playedTutorial = 3;
        slotToUpdate.achievements.totalPlayTime = 0;
        slotToUpdate.emblemDungeon = null;
        slotToUpdate.completedQuests.Clear();
        slotToUpdate.willActiveQuests.Clear();

        //BANKER
        //put the banker's saved money back
        slotToUpdate.willGold += slotToUpdate.bankerSaveInfo.moneyInvested;
        slotToUpdate.willWishlistedRecipes = "";
        slotToUpdate.townboardSaveInfo.blacksmithAvailable = false;
        slotToUpdate.townboardSaveInfo.witchAvailable = false;
        slotToUpdate.townboardSaveInfo.rivalAvailable = false;
        slotToUpdate.townboardSaveInfo.hawkerAvailable = false;
        slotToUpdate.townboardSaveInfo.bankerAvailable = false;
        // bankerSaveInfo is replaced only after its invested money was added to willGold above.
        slotToUpdate.bankerSaveInfo = new BankerSaveInfo();
        slotToUpdate.itemPriceInfo.itemPrizeInfos.Clear();

        slotToUpdate.achievements.ngpStart_golemTurretsKilled = 0;
        slotToUpdate.achievements.ngpStart_golemFlyingRepairsKilled = 0;
        slotToUpdate.achievements.ngpStart_bladeTreeSproutsKilled = 0;
        slotToUpdate.achievements.ngpStart_windTreeSproutsKilled = 0;
        slotToUpdate.achievements.ngpStart_motherGolemsKilled = 0;
        slotToUpdate.achievements.ngpStart_bardPuppetsKilled = 0;
        slotToUpdate.achievements.ngpStart_graafGeneratorsKilled = 0;
        slotToUpdate.achievements.ngpStart_rechargersKilled = 0;
        slotToUpdate.achievements.ngpStart_woodMimicsKilled = 0;
        slotToUpdate.achievements.ngpStart_ironMimicsKilled = 0;
        slotToUpdate.achievements.ngpStart_goldMimicsKilled = 0;
        slotToUpdate.achievements.ngpStart_gasSuitsKilled = 0;
        slotToUpdate.achievements.ngpStart_spikeChainsKilled = 0;
        slotToUpdate.achievements.ngpStart_golemBabySlimeKilled = 0;
        slotToUpdate.achievements.ngpStart_forestBabySlimeKilled = 0;
        slotToUpdate.achievements.ngpStart_desertBabySlimeKilled = 0;
        slotToUpdate.achievements.ngpStart_techBabySlimeKilled = 0;

        slotToUpdate.achievements.weaponsDiscovered.Clear();

        //familiars
        foreach (var familiarItem in slotToUpdate.mimicFamiliarChest.items)
        {
            // Each familiar in the chest is sold before the chest is replaced with an empty one.
            // Entries with empty names add nothing.
            if (!string.IsNullOrEmpty(familiarItem.name))
            {
                slotToUpdate.willGold += GetCorrectPriceToUpgradeToNewGamePlus(familiarItem.name);
            }
        }
        slotToUpdate.mimicFamiliarChest = new ChestSaveInfo();
        slotToUpdate.familiarEggs.Clear();
        slotToUpdate.familiarsDiscovered.Clear();
        slotToUpdate.equippedFamiliar = string.Empty;

        //ITEMS: turn everything but equipment into gold
        foreach (var item in slotToUpdate.willInventory)
        {
            // Gold is summed here before RemoveAll drops the same items. Names not found in
            // ItemDatabase count as non-equipment, add 0 gold and are removed.
            if (!string.IsNullOrEmpty(item.name) && !IsItemAnEquipment(item.name))
            {
                slotToUpdate.willGold += GetCorrectPriceToUpgradeToNewGamePlus(item.name);
            }
        }
        // clear up all non-equipment in inventory and leave equipment.
        slotToUpdate.willInventory.RemoveAll(x => !string.IsNullOrEmpty(x.name) && !IsItemAnEquipment(x.name));

        // add a poor woodie weapon into the player's inventory...
        slotToUpdate.willInventory.Add(new ItemSaveInfo(ItemDatabase.GetItemByName("Broom Spear", 1), 1));

        //Keep the equipped weapon in the inventory
        var equippedWeapon = slotToUpdate.willEquippedItems[(int)HeroMerchantInventory.EquipmentSlot.Weapon1];
        // The old Weapon1 item is kept in the inventory before a Training Sword replaces it.
        // Equipment already in the inventory stays, along with the added Broom Spear.
        if (equippedWeapon != null && !string.IsNullOrEmpty(equippedWeapon.name))
        {
            if (slotToUpdate.willInventory.Count == 0)
            {
                slotToUpdate.willInventory.Add(equippedWeapon);
            }
            else
            {
                slotToUpdate.willInventory.Add(equippedWeapon);
            }
        }

        // something as lame as Training Sword would suffice. 
        slotToUpdate.willEquippedItems[(int)HeroMerchantInventory.EquipmentSlot.Weapon1] = new ItemSaveInfo(ItemDatabase.GetItemByName("Training Sword", slotToUpdate.wasDlcCompleted ? 2 : 1), 1);
        // The weapon set index goes back to 0, and the discovered-weapons list, already cleared
        // above, is cleared again.
        slotToUpdate.equippedWeaponSet = 0;
        slotToUpdate.achievements.weaponsDiscovered.Clear();

        //RESET: shop, cultures
        ResetShop(slotToUpdate);

        // Any DLC bit was already read into wasDlcCompleted above, so it can be overwritten here.
        slotToUpdate.culturesDefeated = 1;

        // Every entry is set to -1, whatever the array length.
        for (int i = 0; i < slotToUpdate.maxDungeonLevelVisited.Length; i++)
        {
            slotToUpdate.maxDungeonLevelVisited[i] = -1;
        }

        slotToUpdate.decorativeItemsDiscovered = new List<string> { "MerchantTablePot", "MerchantWallPot" };

        //reset DLCs
        slotToUpdate.dlc.Clear();
    }

    /// <summary>
    /// Sells items from the sales box, bed chest, shop chests and showcases into willGold at half
    /// price, then empties those containers and replaces the townboard info. Only shop chest items
    /// are checked for null before their names are read.
    /// </summary>
    public static void ResetShop(GameSlot gameSlotToModify)
    {
        //Salesbox: move items to gold
        foreach (var itemInSalesBox in gameSlotToModify.shopSaveInfo.salesBox.items)
        {
            if (!string.IsNullOrEmpty(itemInSalesBox.name))
            {
                gameSlotToModify.willGold += GetCorrectPriceToUpgradeToNewGamePlus(itemInSalesBox.name);
            }
        }
        gameSlotToModify.shopSaveInfo.salesBox.items.Clear();

        //BedChest: move items to gold.
        foreach (var itemInBedChest in gameSlotToModify.shopSaveInfo.bedChest.items)
        {
            if (!string.IsNullOrEmpty(itemInBedChest.name))
            {
                gameSlotToModify.willGold += GetCorrectPriceToUpgradeToNewGamePlus(itemInBedChest.name);
            }
        }
        gameSlotToModify.shopSaveInfo.bedChest.items.Clear();

        //ShopChests (display that can be looted)
        foreach (var chest in gameSlotToModify.shopSaveInfo.shopChests)
        {
            foreach (var itemInChest in chest.items)
            {
                if (itemInChest != null && !string.IsNullOrEmpty(itemInChest.name))
                {
                    gameSlotToModify.willGold += GetCorrectPriceToUpgradeToNewGamePlus(itemInChest.name);
                }
            }
        }

        //ShopShowcases (decorative chest, can't be looted)
        foreach (var itemInShowcase in gameSlotToModify.shopSaveInfo.shopShowcases)
        {
            if (!string.IsNullOrEmpty(itemInShowcase.name))
            {
                gameSlotToModify.willGold += GetCorrectPriceToUpgradeToNewGamePlus(itemInShowcase.name);
            }
        }

        //shopcustomization
        gameSlotToModify.shopSaveInfo.shopChests.Clear();
        // Shop chests and showcases are emptied only after all their items were priced in the
        // loops above.
        gameSlotToModify.shopSaveInfo.shopShowcases.Clear();
        gameSlotToModify.shopSaveInfo.shopDecorativeItems.Clear();

        //townboardsaveinfo
        gameSlotToModify.townboardSaveInfo = new TownboardSaveInfo();
    }

    /// <summary>
    /// Returns half of an item's value. The recipe's total cost is used when a recipe exists for
    /// that name and plus level, and goldValue otherwise, while unknown names are worth 0. The
    /// shift drops the remainder, so 250 gives 125 and 7 gives 3.
    /// </summary>
    private static int GetCorrectPriceToUpgradeToNewGamePlus(string itemName)
    {
        var item = ItemDatabase.GetItemByName(itemName);
        if (item == null)
        {
            return 0;
        }

        var price = item.goldValue;
        var recipe = RecipeManager.Instance.GetRecipe(item.name, item.plusLevel);

        if (recipe != null)
        {
            price = recipe.GetTotalCost();
        }

        return price >> 1;
    }

    /// <summary>
    /// Returns true only for items found in ItemDatabase whose master is an EquipmentItemMaster,
    /// and false for unknown names.
    /// </summary>
    private static bool IsItemAnEquipment(string itemName)
    {
        var isEquipment = false;
        var itemMaster = ItemDatabase.GetItemByName(itemName);
        if (itemMaster == null)
        {
            return false;
        }

        isEquipment = itemMaster is EquipmentItemMaster;

        return isEquipment;
    }

    /// <summary>
    /// In SelectingBeatedGame the button gets a fixed width of 120. In every other state it sizes
    /// to its text, so the state must be set before this call.
    /// </summary>
    private void ChangeInstantActionText(string I2Key)
    {
        if (_currentState == State.SelectingBeatedGame)
        {
            poolReferences.instantAction.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            poolReferences.instantAction.GetRectTransform().sizeDelta = new Vector2(120, 0);
        }
        else
        {
            poolReferences.instantAction.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        poolReferences.instantAction.SetTerm(I2Key);
    }

    /// <summary>
    /// Moves the option selector under a row at its origin with zero size delta, then sets its
    /// terms. An empty second key hides option2 and the spacer, and an empty title key hides the
    /// title.
    /// </summary>
    private void PlaceOptions(Transform transform, string option1Key, string options2Key, string titleKey)
    {
        gameSlotOptionSelector.rectTransform.SetParent(transform);
        gameSlotOptionSelector.rectTransform.anchoredPosition = new Vector2(0, 0);
        gameSlotOptionSelector.rectTransform.sizeDelta = new Vector2(0, 0);

        gameSlotOptionSelector.option1.SetTerm(option1Key);
        gameSlotOptionSelector.option2.gameObject.SetActive(!string.IsNullOrEmpty(options2Key));
        if (!string.IsNullOrEmpty(options2Key))
        {
            gameSlotOptionSelector.option2.SetTerm(options2Key);
            // With two choices, both options size to their text and the spacer separates them.
            gameSlotOptionSelector.option1.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            gameSlotOptionSelector.option2.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            gameSlotOptionSelector.optionsSpacer.SetActive(true);
        }
        else
        {
            // With one choice in SelectingBeatedGame, option1 gets a fixed width of 120, the same
            // width ChangeInstantActionText gives the button in that state.
            if (_currentState == State.SelectingBeatedGame)
            {
                gameSlotOptionSelector.option1.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                gameSlotOptionSelector.option1.GetRectTransform().sizeDelta = new Vector2(120, 0);
            }
            else
            {
                gameSlotOptionSelector.option1.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            }

            gameSlotOptionSelector.optionsSpacer.SetActive(false);
        }

        gameSlotOptionSelector.title.gameObject.SetActive(!string.IsNullOrEmpty(titleKey));
        if (!string.IsNullOrEmpty(titleKey))
        {
            gameSlotOptionSelector.title.SetTerm(titleKey);

            RectTransform titleRect = (gameSlotOptionSelector.title.transform as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(titleRect);
            // After a forced layout pass, the title's height grows to the text's preferred height.
            // It is never reduced below its current value.
            titleRect.sizeDelta = new Vector2(titleRect.sizeDelta.x, Mathf.Max(titleRect.sizeDelta.y, ((gameSlotOptionSelector.title.mTarget as Text).preferredHeight)));
        }
    }

    /// <summary>
    /// Resets the slot through GameManager, marks it Normal, and starts it. The difficulty was
    /// already written by the click handler.
    /// </summary>
    private void StartNewNormalGame(int index)
    {
        GameManager.Instance.ResetSlot(index);
        var slotToUpdate = GameManager.Instance.gameSaveData.gameSlots[index];
        slotToUpdate.gameType = GameSlot.GameType.Normal;

        StartNewGame(slotToUpdate);
    }

    /// <summary>
    /// The type is set before conversion, and the slot is loaded through StartGame, so the
    /// invalid-DLC check applies to it.
    /// </summary>
    private void StartNewGamePlusGame(int index)
    {
        var slotToUpdate = GameManager.Instance.gameSaveData.gameSlots[index];
        slotToUpdate.gameType = GameSlot.GameType.NewGamePlus;
        UpdateSlotToNewGamePlus(slotToUpdate);

        StartGame(slotToUpdate);
    }

    /// <summary>
    /// Static form of the serialize and deserialize copy used by ConfirmCopySlot, working on array
    /// indexes. It places a new GameSlot at toIndex and passes it by ref to Deserialize.
    /// </summary>
    private static void CopySlot(int fromIndex, int toIndex)
    {
        fsData fsData;
        FsJSONManager.Serialize(GameManager.Instance.gameSaveData.gameSlots[fromIndex], out fsData);
        var copy = new GameSlot();
        GameManager.Instance.gameSaveData.gameSlots[toIndex] = copy;
        FsJSONManager.Deserialize(fsJsonPrinter.CompressedJson(fsData), ref copy);
    }

    #endregion

    /// <summary>
    /// Hides this panel, which clears the row highlight, and then shows the main menu.
    /// </summary>
    private void ReturnToMainMenu()
    {
        Disable();
        mainMenuPanel.Enable();
    }
}
