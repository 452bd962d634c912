/*
 * Lays out one calendar month from a count of days passed. Each slot gets its day number, a
 * current-day flag, the quest due that day, and whether the banker's last day falls on it.
 * hideLastDayLabel is reset at the start of Init, cleared by any slot that calls
 * SetBankerWarningLastDayLabelPosition during the loop, and checked afterwards to hide the label.
 * Awake wires each slot's selection to the OnDaySelected event and to the selector sprite.
 */
using System;
using System.Collections.Generic;
using EvsaLin.Languages.I2;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main panel fo the calendar screen
/// </summary>
public class MonthPanel : MonoBehaviour
{
    public Text textMonthName;
    public Transform lastDayLabelBankerTransform;

    public List<DayInventorySlotGUI> days = new List<DayInventorySlotGUI>();

    /// <summary>
    /// Places the banker label 27 units below the day cell it marks.
    /// </summary>
    private Vector3 offsetBankerWarning = new Vector3(0, -27, 0);
    private bool hideLastDayLabel = true;

    public event Action<DayInventorySlotGUI> OnDaySelected;

    public void Init(int daysPassed)
    {
        hideLastDayLabel = true;

        // Gather info

        int year = MoonlighterCalendar.GetYear(daysPassed);
        int month = MoonlighterCalendar.GetMonth(daysPassed);
        textMonthName.text = Localization.Get(MoonlighterCalendar.MonthNames[month], 16);
        int nDays = MoonlighterCalendar.DaysPerMonth(month);
        int startDay = MoonlighterCalendar.GetDays(month, year);
        bool currentYear = MoonlighterCalendar.Year == year;
        bool currentMonth = currentYear && MoonlighterCalendar.Month == month;
        // -1 when another month is shown, so no slot index matches it.
        int currentDay = (currentMonth ? MoonlighterCalendar.Day : -1);

        // Check banker warning

        GameSlot currentGS = GameManager.Instance.currentGameSlot;
        BankerSaveInfo bankerInfo = currentGS.bankerSaveInfo;

        // dayAccepted of -1 means no banker deal was accepted.
        bool bankerAccepted = !(bankerInfo.dayAccepted == -1);
        bool investingOnBanker = bankerAccepted && bankerInfo.moneyInvested > 0 && !bankerInfo.gathered;
        // Last banker's day
        int lastBankerDay = (bankerInfo.dayAccepted + MoonlighterCalendar.DaysPerWeek - 1);
        // Turned into a day within the month so it can be compared with the slot index i.
        int relativeDayInMonth = MoonlighterCalendar.GetDay(lastBankerDay);
        bool equalMonthBanker = MoonlighterCalendar.GetMonth(lastBankerDay) == month;

        // Apply

        for (int i = 0; i < days.Count; i++)
        {
            // Slots beyond the month's length are blanked with day -1.
            if (i >= nDays)
            {
                this.days[i].Init(this, -1, false, null);
            }
            else
            {
                // Current one?
                bool current = currentYear && currentMonth && i == currentDay;

                // Get quest info
                ActiveQuest q = null;
                // Check quest in the future
                if (i > currentDay || (i == currentDay && TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning))
                {
                    q = HeroMerchant.Instance.activeQuests.Find(delegate (ActiveQuest x) { return x.completeDay == (startDay + i); });
                    if (q == null)
                    {
                        q = HeroMerchant.Instance.completedQuests.Find(delegate (ActiveQuest x) { return x.completeDay == (startDay + i); });
                    }
                }
                // Or in the past
                if (i < currentDay || (i == currentDay && TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon))
                {
                    GameManager.Instance.currentGameSlot.completedQuests.TryGetValue(startDay + i, out q);
                }

                // Slot indices start at 0, so i + 1 is the day number shown.
                this.days[i].Init(this, i + 1, current, q, investingOnBanker && equalMonthBanker && i == relativeDayInMonth);
            }
        }

        if (hideLastDayLabel) lastDayLabelBankerTransform.gameObject.SetActive(false);

        // Select current
        if (currentDay >= 0)
        {
            this.days[currentDay].GetComponent<Selectable>().Select();
        }
        else
        {
            this.days[0].GetComponent<Selectable>().Select();
        }
    }

    public void SetBankerWarningLastDayLabelPosition(Transform newPosition)
    {
        hideLastDayLabel = false;

        // Positions and shows the label after a 0.01 s delay, using the cell's localPosition at
        // that moment.
        DOVirtual.DelayedCall(0.01f, delegate ()
        {
            lastDayLabelBankerTransform.localPosition = newPosition.localPosition + offsetBankerWarning;
            lastDayLabelBankerTransform.gameObject.SetActive(true);
        });
    }

    private void Awake()
    {
        for (int i = 0; i < days.Count; i++)
        {
            DayInventorySlotGUI day = days[i];
            // Each handler captures its own day variable from this iteration, so it reports its
            // own slot. The first callback raises OnDaySelected and shows the selector sprite; the
            // second one removes it.
            day.GetOrAddComponent<SelectableEvents>().Init(delegate ()
            {
                if (OnDaySelected != null)
                    OnDaySelected(day);

                day.imageSelector.overrideSprite = day.data.spriteSelector;
            }, delegate ()
            {
                day.imageSelector.overrideSprite = null;
            });
        }
    }
}
