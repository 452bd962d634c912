/*
 * One day cell in the calendar grid. Init from MonthPanel sets its number, its background sprite
 * and colors from DaySpriteReferences by quest state and current day, and whether it can be
 * clicked. It then shows or hides the banker warning; showing it also asks the parent MonthPanel
 * to place the shared last-day label over this cell. Awake hooks selection to a short size punch
 * on the selector image.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// ==============================================================
// - Calendar day Panel -
// ==============================================================
public class DayInventorySlotGUI : MonoBehaviour
{
    public Button button;

    public Text textTitle;
    public Image imageBase;
    public Image imageSelector;
    public GameObject bankerWarningGO;

    public DaySpriteReferences data;

    private ActiveQuest _activeQuest;
    private int _day = 0;
    private bool _current = false;

    /// <summary>
    /// Cached selection tween; it is reused by Restart and reset to null in its OnKill.
    /// </summary>
    private Tween targetGraphicTweener;

    private MonthPanel _monthPanel;

    public ActiveQuest ActiveQuest { get { return _activeQuest; } }
    public int DayNumber { get { return _day; } }
    public bool Current { get { return _current; } }

    private RectTransform rectTransform { get { return transform as RectTransform; } }

    /// <summary>
    /// Parent must not be null when activeBankerWarning is true, because TrySetBankerWarningOnMyDay
    /// calls back into it.
    /// </summary>
    public void Init(MonthPanel parent, int day, bool current, ActiveQuest quest, bool activeBankerWarning = false)
    {
        this._monthPanel = parent;
        this._day = day;
        this._current = current;
        this._activeQuest = quest;

        // A day of zero or less marks a blank cell; MonthPanel passes -1 for slots past the
        // month's length.
        if (day > 0)
        {
            // Title
            this.textTitle.text = day.ToString();

            // Background base
            if (quest != null)
            {
                if (quest.completed)
                {
                    // question fullfilled or failed
                    imageBase.overrideSprite = quest.failed ? (current ? data.spriteQuestFailedCurrentDay : data.spriteQuestFailed) : (current ? data.spriteQuestFullfilledCurrentDay : data.spriteQuestFullfilled);
                }
                else
                {
                    // question not completed
                    imageBase.overrideSprite = current ? data.spriteCurrentDayActiveQuest : data.spriteActiveQuest;
                }

                imageBase.color = Color.white;
                textTitle.color = data.colorSpecialDayTitle;
            }
            else if (current)
            {
                // no question
                imageBase.overrideSprite = quest == null ? data.spriteBaseDay : data.spriteCurrentDayActiveQuest;
                imageBase.color = quest != null ? Color.white : data.colorCurrentDay;
                textTitle.color = data.colorSpecialDayTitle;
            }
            else
            {
                // Normal day with no custom sprite
                imageBase.overrideSprite = data.spriteBaseDay;
                imageBase.color = data.colorNormalDay;
                textTitle.color = data.colorNormalDayTitle;
            }

            this._activeQuest = quest;
            button.interactable = true; // can be clicked
        }
        else
        {
            // No day on this one: empty it
            this.textTitle.text = string.Empty;
            // With overrideSprite cleared, the Image falls back to its own sprite.
            this.imageBase.overrideSprite = null;
            this.button.interactable = false;
        }

        // Runs for blank cells too, so a warning left from an earlier month is switched off.
        TrySetBankerWarningOnMyDay(activeBankerWarning);
    }

    private void Awake()
    {
        SelectableEvents selectableEvents = this.gameObject.GetOrAddComponent<SelectableEvents>();
        // Uses the same SelectableEvents component that MonthPanel's Awake also sets up for this
        // slot.
        selectableEvents.OnSelectEvent += this.PlayDefaultPunchAnimation;
    }

    private void PlayDefaultPunchAnimation()
    {
        PlaySelectedAnimation(Constants.GetFloat("inventorySlotSelectPunchValue"));
    }

    /// <summary>
    /// The first call builds a 0.3 s tween that starts at the selector size times punchValue and
    /// shrinks back to the current size; e.g. 34 at 1.2 starts at 40.8. Later calls restart the
    /// cached tween.
    /// </summary>
    public void PlaySelectedAnimation(float punchValue)
    {
        if (targetGraphicTweener == null)
        {
            RectTransform selectionRectTransform = imageSelector.transform as RectTransform;
            targetGraphicTweener = selectionRectTransform.DOSizeDelta(selectionRectTransform.sizeDelta * punchValue, 0.3f).From().OnKill(delegate ()
            {
                // Once killed, the selector returns to 34 by 34 and the reference is cleared, so
                // the next call builds a new tween.
                selectionRectTransform.sizeDelta = new Vector2(34, 34);
                targetGraphicTweener = null;
            });
        }
        else
        {
            targetGraphicTweener.Restart();
        }
    }

    private void TrySetBankerWarningOnMyDay(bool mustCenterOnMe)
    {
        bankerWarningGO.SetActive(mustCenterOnMe);

        // Actually move banker's warning
        if (mustCenterOnMe) 
        {
            _monthPanel.SetBankerWarningLastDayLabelPosition(transform);
        }
    }
}
