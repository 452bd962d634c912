/*
 * Sinks a chest with a timed tween and destroys it, unless every enemy in the room is defeated
 * first. Start gives the chest a new material, turns off its collider and moves it 18 units down
 * over fixedTime seconds. When fixedTime is not positive, the time is five seconds per room enemy,
 * so 4 enemies give 20 seconds. Leaving the room before the enemies are defeated also destroys the
 * chest.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using EvsaLin;

public class TimedChestSlime : MonoBehaviour {

	public Material chestMaterial;
	public Chest chest;

	private DungeonRoom room;

	private float time;

	public float fixedTime = -1f;
	private float distance = -18f;
	private Tweener chestDeathAnimation;
	private float chestPosY;

	// Use this for initialization
	void Start () {
		room = DungeonManager.Instance.currentDungeonRoom;
		room.OnRoomExit += DestroyChest;
		if(chest)
		{
			transform.position = chest.transform.position;
			room.OnAllEnemiesDefeated += PreventChestDestruction;
			time = fixedTime > 0? fixedTime:room.roomEnemies.Count*5;
			var renderers = chest.chestRenderers;
			foreach (var renderer in renderers) {
				renderer.material = chestMaterial;
			}
			chestPosY = chest.transform.position.y;
			chest.GetComponent<Collider2D>().enabled = false;
			chestDeathAnimation = chest.transform.DOMoveY(chestPosY+distance,time).SetUpdate(false).OnComplete(()=>
				{
					DestroyChest();
				}).OnKill(()=>
					{
						if(chest)
							chest.GetComponent<Collider2D>().enabled = true;
					});
		}
	}

	void PreventChestDestruction()
	{
		room.OnRoomExit -= DestroyChest;
		if(chest)
		{
			// Killing the tween runs its OnKill, which turns the collider back on before the chest
			// rises back to its start height.
			chestDeathAnimation.Kill();
			chest.transform.DOMoveY(chestPosY,0.5f).SetEase(Ease.OutBack);
		}
	}



	void DestroyChest()
	{
		if(chest)
		{
			room.roomChests.Remove(chest);
			Destroy(chest.gameObject);
			chest = null;
		}
	}
}
