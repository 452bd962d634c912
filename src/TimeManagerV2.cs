/*
 * Tracks whether it is morning or afternoon in town and announces every change through
 * OnDayTimeChange. Init restores the saved day time and day count. Each town load flips between
 * the two times, and only the switch to morning advances the calendar and stores the new day count
 * in the game slot. Both save events copy the current day time into the slot.
 */
using UnityEngine;
using System;

public class TimeManagerV2 : MonoBehaviour 
{
	static TimeManagerV2 _instance;
    public static TimeManagerV2 Instance
    {
		get 
		{
			// Looked up in the scene on first access, then cached.
			if (_instance == null)
				_instance = GameObject.FindObjectOfType<TimeManagerV2> ();

			return _instance;
		}
	}

    public DayTime CurrrentDayTime { get { return currentDayTime; } }
    private DayTime currentDayTime;

    public event Action<DayTime> OnDayTimeChange;

    void Start()
    {
        GameManager.Instance.OnTownLoaded += OnTownLoaded;

        GameManager.Instance.OnSaveFromDungeon += GameManager_OnSaveFromDungeon;
        GameManager.Instance.OnSaveToDungeon += GameManager_OnSaveToDungeon;
    }

    /// <summary>
    /// Restores the saved day time and day count and notifies listeners without advancing the calendar.
    /// </summary>
    public void Init()
    {
        currentDayTime = GameManager.Instance.currentGameSlot.dayTime;
        MoonlighterCalendar.Instance.Init(GameManager.Instance.currentGameSlot.daysPassed);
        if (OnDayTimeChange != null)
            OnDayTimeChange(currentDayTime);
    }

    private void GameManager_OnSaveToDungeon(GameSlot obj)
    {
        obj.dayTime = currentDayTime;
    }

    private void GameManager_OnSaveFromDungeon(GameSlot obj)
    {
        obj.dayTime = currentDayTime;
    }

    private void OnTownLoaded()
    {
        SwapDayTime();
        PlaylistManager.Instance.StartTownPlaylist();
    }

    [ContextMenu("Swap Day Time")]
    public void SwapDayTime()
    {
        Debug.Log("Swap day time");
        // Any value other than Morning leads to morning, which adds a day.
        if (currentDayTime == DayTime.Morning)
            ChangeToAfternoon();
        else
            ChangeToMorning();
    }

    [ContextMenu("ChangeToMorning")]
    public void ChangeToMorning()
    {
        // The day is added before the day time changes, so listeners already see the new day
        // count.
        MoonlighterCalendar.AddDay();
        GameManager.Instance.currentGameSlot.daysPassed = MoonlighterCalendar.TotalDays;
        currentDayTime = DayTime.Morning;
        if (OnDayTimeChange != null)
            OnDayTimeChange(currentDayTime);
    }

    [ContextMenu("ChangeToAfternoon")]
    public void ChangeToAfternoon()
    {
        currentDayTime = DayTime.Afternoon;
        if (OnDayTimeChange != null)
            OnDayTimeChange(currentDayTime);
    }
}
