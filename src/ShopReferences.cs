using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the root of each shop prefab and points at its furniture, containers and the points
/// visitors and cameras use.
/// </summary>
public class ShopReferences : MonoBehaviour
{
	[Header("Containers")]
	public List<Chest> shopChests = new List<Chest>();
	public Chest salesBox;
	public Chest shopHelperChest;
	public List<Showcase> shopShowcases = new List<Showcase>();
	public List<DecorativeSlot> shopDecorativeSlots = new List<DecorativeSlot>();

	[Header("Interaction")]
	public ShopEntranceDoor shopEntranceDoor;
	public CashPoint shopCash;
	public QuestPoint shopQuest;

	[Header("Points")]
	public Transform shopExit;
	public Transform shopEntrancePoint;
	public Transform shopHelperStartPoint;
	public Transform shopCameraPoint;
	public Transform storageCameraPoint;
	/// <summary>
	/// Cash queue positions, the first one at the till; visitors past the end share the last.
	/// </summary>
	public List<TargetPoint> queuePoints = new List<TargetPoint>();
	/// <summary>
	/// Queue positions at the quest point, used the same way.
	/// </summary>
	public List<TargetPoint> queueQuestPoints = new List<TargetPoint>();
	public List<TargetPoint> interestPoints = new List<TargetPoint>();

	[Header("Furniture")]
	public SpriteDepthOrderRender cashTableOrderer;
	public Transform cashMachineSpawnPoint;
	public Transform bedSpawnPoint;
}
