/*
 * Shows day-only town objects in the Morning and hides them at every other day time. The current
 * time is applied at Start and again on each day-time change. Banker, hawker and rival are toggled
 * only once unlocked in the save; while locked, their objects are left as they are.
 */
using Moonlighter.DLC.WandererDungeon;
using System.Collections.Generic;
using UnityEngine;

public class NightTownInstanceHandler : MonoBehaviour {
    public List<GameObject> dayObjects;
    public List<GameObject> dayUpdateOnDemmandObjects;
    public GameObject bankerObject;
    public GameObject hawkerObject;
    public GameObject rivalObject;

    void Start() {

        TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;
        // Applied at once, so the scene matches the current time without waiting for the next
        // change.
        TimeManagerV2_OnDayTimeChange(TimeManagerV2.Instance.CurrrentDayTime);
    }

    private void OnDestroy() {
        try {
            TimeManagerV2.Instance.OnDayTimeChange -= TimeManagerV2_OnDayTimeChange;
        } catch (System.Exception) {
        }
    }

    /// <summary>
    /// Re-syncs only the on-demand list with the current time, for callers that need it outside the
    /// event.
    /// </summary>
    public void UpdateTime() {
        foreach (var obj in dayUpdateOnDemmandObjects) {
            obj.SetActive(TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning);
        }
    }

    private void TimeManagerV2_OnDayTimeChange(DayTime obj) {

        // Drops destroyed objects (Unity null) before toggling, so SetActive is called only on
        // live objects.
        dayObjects.RemoveAll(x => x == false || x == null);

        foreach (var go in dayObjects) {
            go.SetActive(obj == DayTime.Morning);
        }

        dayUpdateOnDemmandObjects.RemoveAll(x => x == false || x == null);

        foreach (var go in dayUpdateOnDemmandObjects) {
            go.SetActive(obj == DayTime.Morning);
        }

        GameSlot gs = GameManager.Instance.currentGameSlot;
        // Only unlocked characters follow the day cycle; locked ones keep their current active
        // state.
        if (gs.townboardSaveInfo.IsHawkerUnlocked())
            hawkerObject.SetActive(obj == DayTime.Morning);

        if (gs.townboardSaveInfo.IsBankerUnlocked())
            bankerObject.SetActive(obj == DayTime.Morning);

        if (gs.townboardSaveInfo.IsRivalUnlocked())
            rivalObject.SetActive(obj == DayTime.Morning);
    }
}
