/*
 * Runs a baby slime enemy that starts chasing the hero as soon as it is initialised. On death it
 * removes slime drops from its loot and records a kill statistic chosen by its culture. When the
 * current room's enemy list holds exactly one entry, it plays the miniboss stinger.
 */
using UnityEngine;

public class TinySlimeBehaviour : EnemyBehaviour {
  public CommonEnemyCulture babySlimeCulture;

  public override void Init() {
    base.Init();
    StartTargetingPlayer();
  }

  protected override void OnDeath() { // Avoid modifications to the original list
    // Every drop whose item name contains "Slime Drop" is removed before base.OnDeath handles the
    // drops.
    enemy.itemDrops = Extensions.Where(enemy.itemDrops, x => !x.item.Contains("Slime Drop"));
    base.OnDeath();
    // Cultures other than these four record no statistic.
    switch (babySlimeCulture) {
      case CommonEnemyCulture.Golem:
        HeroStatistics.Instance.RegisterGolemBabySlimeDeath();
        break;

      case CommonEnemyCulture.Forest:
        HeroStatistics.Instance.RegisterForestBabySlimeDeath();
        break;

      case CommonEnemyCulture.Desert:
        HeroStatistics.Instance.RegisterDesertBabySlimeDeath();
        break;

      case CommonEnemyCulture.Tech:
        HeroStatistics.Instance.RegisterTechBabySlimeDeath();
        break;
    }
    CheckIfIsLastEnemy();
  }

  private void CheckIfIsLastEnemy() {
    DungeonRoom dungeonRoom = DungeonManager.Instance.currentDungeonRoom;

    Debug.Log("Enemies left: " + dungeonRoom.roomEnemies.Count);

    // The count is read after base.OnDeath has run; exactly one remaining entry triggers the
    // stinger.
    if (dungeonRoom.roomEnemies.Count == 1) {
      PlaylistManager.Instance.PlayMinibossStingerDLC();
    }
  }
}
