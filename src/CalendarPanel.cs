/*
 * Shows a browsable month calendar in the side inventory, paged with the bumper buttons. Enable
 * resets browsing to the current month, hides one quest image per active quest, hides the minimap
 * in the dungeon and pauses the game; Disable unpauses it. _daysPassedOffset shifts the day count
 * passed to MonthPanel.Init, and _monthOffset tracks which month of the year the view has moved
 * to.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CalendarPanel : SideInventoryPanelContainer
{
	[Header("Calendar Panel")]
    [Header("References")]
    public List<Image> imageQuest;
    public MonthPanel monthPanel;
    public DayInfoPanel dayInfoPanel;
    
    private int _daysPassedOffset = 0;
    private int _monthOffset = 0;

    protected override void Awake()
    {
        base.Awake();
        
        monthPanel.OnDaySelected += this.MonthPanel_OnDaySelected;
    }

    void MonthPanel_OnDaySelected(DayInventorySlotGUI day)
    {
        dayInfoPanel.Init(day);
    }
    
    public override void Enable()
    {
        base.Enable();
        _daysPassedOffset = 0;
        _monthOffset = 0;
        monthPanel.Init(MoonlighterCalendar.TotalDays);

        for (var i = 0; i < imageQuest.Count; i++)
        {
            // Images are hidden from the end of the list: with three images and one active quest,
            // the last one is hidden and the first two stay enabled.
            imageQuest[imageQuest.Count - i - 1].enabled = i >= HeroMerchant.Instance.activeQuests.Count;
        }

        if (GameManager.Instance.IsWillInDungeon())
        {
            HUDManager.Instance.DisableMinimap();
        }

        GameManager.Instance.PauseGame(0.0f);
    }

    public override void Disable()
    {
        base.Disable();
        if (GameManager.Instance.isGamePaused)
            GameManager.Instance.UnpauseGame();
    }

    public override bool OnRightBumperButtonPressed()
    {
        if (base.OnRightBumperButtonPressed())
        {
            ShowNextMonth();
            return true;
        }

        return false;
    }

    public override bool OnLeftBumperButtonPressed()
    {
        if (base.OnLeftBumperButtonPressed())
        {
            ShowPreviousMonth();
            return true;
        }

        return false;
    }

    void ShowNextMonth()
    {
        // Adds the length of the month being left, then wraps the month index within 0 to 11.
        _daysPassedOffset += MoonlighterCalendar.DaysPerMonth(_monthOffset);
        _monthOffset = (_monthOffset + 1) % 12;
        InitMonthPanel();
    }
    
    void ShowPreviousMonth()
    {
        // Adding 11 and taking the result mod 12 steps back one month without going negative:
        // month 0 gives 11. The view only moves back if the shifted day count stays at zero or
        // above.
        var previousMonth = (_monthOffset + 11) % 12;
        var daysPerMonth = MoonlighterCalendar.DaysPerMonth(previousMonth);
        if (MoonlighterCalendar.TotalDays + _daysPassedOffset - daysPerMonth >= 0)
        {
            _daysPassedOffset -= daysPerMonth;
            _monthOffset = previousMonth;
            InitMonthPanel();
        }
    }

    void InitMonthPanel()
    {
        monthPanel.Init(MoonlighterCalendar.TotalDays + _daysPassedOffset);
    }
}
