/*
 * Serializable record of one quest, filled from CSV rows by QuestManager. descriptionDisplay looks
 * up the localized text under QUESTS/ followed by description.
 */
using System;
using I2.Loc;
using UnityEngine;

[Serializable]
public class Quest
{
	public string descriptionDisplay
	{
		get
		{
			return EvsaLin.Languages.I2.Localization.Get("QUESTS/" + this.description);
		}
	}

	public ItemMaster.Culture culture;

	public int floor;

	public string target;

	public int quantity;

	public int daysToComplete;

	public int reward;

	public string killQuestTarget;

	public string killQuestTargetKey;

	public QuestVisitorMind.QuestVisitorType giverType;

	[Multiline]
	public string description;
}
