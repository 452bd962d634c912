/*
 * Records a quest given by a visitor: the quest itself, the day it falls due, whether it is
 * completed or failed, and the giver's sex flag and animator controller name. The constructor
 * pushes the due day forward until HeroMerchant's IsDayFreeOfQuests accepts it.
 * SetQuestDescriptionParams fills the localization parameters that a quest description uses.
 */
using System;
using I2.Loc;
using UnityEngine;

[Serializable]
public class ActiveQuest
{
	/// <summary>
	/// Reads the giver's sex flag and animator controller name, then hands off to the other
	/// constructor.
	/// </summary>
	public ActiveQuest(Quest quest, QuestVisitor giver) : this(quest, giver.GetComponent<QuestVisitor>().isMale, giver.GetComponent<Animator>().runtimeAnimatorController.name)
	{
	}

	public ActiveQuest(Quest quest, bool giverIsMale, string giverName)
	{
		this.quest = quest;
		// Example: on total day 10 with daysToComplete 3, the due day starts at 13.
		this.completeDay = MoonlighterCalendar.TotalDays + quest.daysToComplete;
		if (HeroMerchant.Instance)
		{
			// Skipped when no HeroMerchant exists. Otherwise it moves one day at a time, so if 13
			// is taken and 14 is free, the due day becomes 14.
			while (!HeroMerchant.Instance.IsDayFreeOfQuests(this.completeDay))
			{
				this.completeDay++;
			}
		}
		this.giverVisitorIsMale = giverIsMale;
		this.giverVisitorPrefabName = giverName;
	}

	public int GetCompleteDay()
	{
		// Returns the stored completeDay, which does not change as days pass.
		return this.completeDay;
	}

	public static void SetQuestDescriptionParams(ActiveQuest activeQuest, LocalizationParamsManager descriptionParams)
	{
		descriptionParams.SetParameterValue("ENEMY_NOTES_NUM", activeQuest.quest.quantity.ToString("0."), true);
		descriptionParams.SetParameterValue("ENEMY_NAME", activeQuest.quest.killQuestTarget, true);
		descriptionParams.SetParameterValue("ITEMS_NUM", activeQuest.quest.quantity.ToString("0."), true);
		// A kill quest uses its own key under QUESTS/. Any other quest uses the target item's
		// nameKey under ITEMS/.
		string text = activeQuest.quest.killQuestTargetKey;
		if (string.IsNullOrEmpty(text))
		{
			text = ItemDatabase.GetItemByName(activeQuest.quest.target).nameKey;
			text = "ITEMS/" + text;
		}
		else
		{
			text = "QUESTS/" + text;
		}
		descriptionParams.SetParameterValue("ITEM_NAME", ScriptLocalization.Get(text), true);
		// Worked out on every call, e.g. due day 14 on day 11 shows 3.
		descriptionParams.SetParameterValue("DAYS_REMAINING", (activeQuest.completeDay - MoonlighterCalendar.TotalDays).ToString("0."), true);
	}

	public Quest quest;

	public bool completed;

	public bool failed;

	public int completeDay;

	public string giverVisitorPrefabName;

	public bool giverVisitorIsMale;
}
