/*
 * Holds the quest list parsed from the generatedQuests text resource and serves it to callers. The
 * Instance getter takes the first QuestManager object already loaded, or creates an empty one.
 * ReadDefaultFile parses semicolon-separated rows into generatedQuest and registers an item for
 * each quest whose target item is missing. GetQuests reads that list afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestManager : ScriptableObject
{
	private static QuestManager Instance
	{
		get
		{
			if (!_instance)
			{
				QuestManager[] array = Resources.FindObjectsOfTypeAll<QuestManager>();
				if (array != null && array.Length > 0)
				{
					_instance = array[0];
					QuestManager.questItem = ItemDatabase.GetItemByName("Quest Item");
				}
			}
			// Init runs only on the created instance, so a found asset keeps its own lists.
			if (!_instance)
			{
				_instance = CreateInstance<QuestManager>();
				_instance.Init();
			}
			return _instance;
		}
	}

	private void Init()
	{
		this.generatedQuest = new List<Quest>();
        this.uniqueQuest = new List<Quest>();
		QuestManager.questItem = ItemDatabase.GetItemByName("Quest Item");
	}

	public static void ReadDefaultFile()
	{
		QuestManager.ReadFile("generatedQuests", QuestManager.Instance.generatedQuest);
	}

	private static void ReadFile(string file, List<Quest> quests)
	{
		string data = string.Empty;
		data = Resources.Load<TextAsset>(file).text;
		CSVParser.ParseText<Quest>(data, quests, ';');
		for (int i = 0; i < quests.Count; i++)
		{
			Quest quest = quests[i];
			QuestManager.GenerateItemForQuest(quest);
		}
	}

	public static void GenerateItemForQuest(Quest quest)
	{
		// Only a quest with a target the item database lacks gets a clone of questItem, built with
		// the kill-target name and key. A null clone is skipped.
		if (!string.IsNullOrEmpty(quest.target) && !ItemDatabase.HasItem(quest.target))
		{
			ItemMaster itemMaster = ItemDatabase.CloneItem(quest.killQuestTarget, quest.killQuestTargetKey, QuestManager.questItem);
			if (itemMaster != null)
			{
				itemMaster.nameKey = quest.killQuestTargetKey;
			}
		}
	}

	public static List<Quest> GetQuests(Predicate<Quest> predicate = null)
	{
		if (predicate != null)
		{
			return QuestManager.Instance.generatedQuest.FindAll(predicate);
		}
		// Without a predicate the stored list itself is returned, so a caller's edits change it.
		// With a predicate, FindAll returns a new list.
		return QuestManager.Instance.generatedQuest;
	}

	public List<Quest> generatedQuest;

	public List<Quest> uniqueQuest;

	private static QuestManager _instance;

	private static ItemMaster questItem;
}
