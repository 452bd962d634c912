/*
 * Base for mimic enemies. On Start it picks the item drop list that matches the current dungeon
 * room's culture, and subclasses override mimicType to name their chest kind.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Mimic : EnemyBehaviour
{
	[Header("ItemDropsByCulture")]
	public List<ItemDrop> golemItemDrops;
	public List<ItemDrop> forestItemDrops;
	public List<ItemDrop> desertItemDrops;
	public List<ItemDrop> techItemDrops;
	public List<ItemDrop> unknownItemDrops;

	/// <summary>
	/// Defaults to WOOD when not overridden.
	/// </summary>
	public virtual Chest.chestType mimicType
	{
		get
		{
			return Chest.chestType.WOOD;
		}
	}

	private void Start()
	{
		switch (DungeonManager.Instance.currentDungeonRoom.roomInfo.culture)
		{
		case ItemMaster.Culture.Golem:
			enemy.itemDrops = golemItemDrops;
			break;
		case ItemMaster.Culture.Forest:
			enemy.itemDrops = forestItemDrops;
			break;
		case ItemMaster.Culture.Desert:
			enemy.itemDrops = desertItemDrops;
			break;
		case ItemMaster.Culture.Tech:
			enemy.itemDrops = techItemDrops;
			break;
		case ItemMaster.Culture.Unknown:
			enemy.itemDrops = unknownItemDrops;
			break;
		// Any other culture leaves enemy.itemDrops as it was.
		default:
			{
				break;
			}
		}
	}
}
