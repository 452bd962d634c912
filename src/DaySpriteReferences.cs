/*
 * Asset holding the sprites and colors that DayInventorySlotGUI chooses from by quest state and
 * current day, and the selector sprite that MonthPanel puts on a selected day.
 */
using UnityEngine;

/// <summary>
/// Referencess for sprites and colors of the daily calendar
/// </summary>
[CreateAssetMenu(menuName = "Scriptables/GUI/Calendar/DaySpriteReferences")]
public class DaySpriteReferences : ScriptableObject
{
    [Header("Calendar")]
    public Sprite spriteQuestFullfilled;
    public Sprite spriteQuestFailed;
    public Sprite spriteQuestFullfilledCurrentDay;
    public Sprite spriteQuestFailedCurrentDay;
    public Sprite spriteActiveQuest;
    public Sprite spriteCurrentDayActiveQuest;
    public Sprite spriteBaseDay;

    [Space]
    public Color colorNormalDayTitle;
    public Color colorSpecialDayTitle;
    public Color colorCurrentDay;
    public Color colorNormalDay;

    [Space]
    public Font fontTitle;

    [Header("Common")]
    public Sprite spriteSelector;
    public Sprite spriteEmpty;
}
