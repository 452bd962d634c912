/*
 * Runs a familiar whose state machine alternates between following the hero and transmuting
 * dead-enemy corpses. Decide and FollowWill switch to TransmuteEnemyCorpse whenever the familiar
 * is in a room and a dead enemy lies on a tile listed in adjacentTiles. That state walks to the
 * corpse, stops, fires the "Transmute" trigger and suspends the state machine. Transmute consumes
 * the corpse with a brief lightning arc and may drop a potion, at most once per room.
 * OnEndTransmuteAnimation restores Decide. The per-room record lives in familiar data under
 * ROOMS_USED_KEY, which is the only key FollowWill keeps when it clears its data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;

public class RechargerFamiliar : FamiliarBase
{
    [Header("(Specific) FX")]
    public ElectricArcMesh lightningAttack;

    public List<string> possibleItems;

    public List<string> wandererPotions;

    /// <summary>
    /// Key for the list of rooms that already produced a potion.
    /// </summary>
    private const string ROOMS_USED_KEY = "rooms_used";

    protected override void Decide(float delta)
    {
        if (ShouldAttack())
        {
            FamiliarMovement.StopMoving();
            SetState(TransmuteEnemyCorpse);
        }
        else
        {
            SetState(FollowWill);
        }
    }

    protected override void FollowWill(float delta)
    {
        if (ShouldAttack())
        {
            FamiliarMovement.StopMoving();
            SetState(TransmuteEnemyCorpse);
            return;
        }

        // Clears the stored corpse target along with all other data, while keeping the
        // potion-per-room record.
        DeleteAllDataExcept(ROOMS_USED_KEY);
        if (!CheckIfWillDestinationIsReachable())
        {
            FamiliarMovement.StopMoving();
            if (CheckIfWillPositionIsWalkable())
            {
                // Returning here skips the walk-animation update for this frame.
                TeleportInFrontOfWill(true, true);
                return;
            }
        }
        else
        {
            SetStoppingDistance(stoppingDistance_followWill);
            SetMaxSpeed(followWillSpeed);
            MoveFollowWill();
        }

        animator.SetBool("Walk", FamiliarMovement.IsMoving());
    }

    /// <summary>
    /// Choosing the preferred corpse also stores it under TARGET_KEY, so this check has the side
    /// effect of picking the transmute target.
    /// </summary>
    protected override bool ShouldAttack()
    {
        return IsTransmutationAvailable() &&  GetPreferredAvailableAndReachableCorpse() != null;
    }

    protected override bool ShouldFollowWill()
    {
        return !ShouldAttack();
    }

    private bool IsTransmutationAvailable()
    {
        return CurrentDungeonRoom != null;
    }

    private List<DungeonRoomInfo.EnemySpawn> GetAllAvailableAndReachableCorpses()
    {
        if (CurrentDungeonRoom == null) return new List<DungeonRoomInfo.EnemySpawn>();

        var availableCorpses = new List<DungeonRoomInfo.EnemySpawn>();
        // Only corpses whose tile index is a key in adjacentTiles count as reachable.
        availableCorpses = this.GetDeadEnemies(null).FindAll(enemySpawn => adjacentTiles.ContainsKey(enemySpawn.index));
        return availableCorpses;
    }

    private DungeonRoomInfo.EnemySpawn GetPreferredAvailableAndReachableCorpse()
    {
        var candidates = GetAllAvailableAndReachableCorpses();
        var target = GetData<DungeonRoomInfo.EnemySpawn>(TARGET_KEY, null);
        // The stored target is kept while it remains a candidate, so the familiar does not switch
        // corpses between frames; otherwise a random candidate replaces it.
        if (target == null || !candidates.Contains(target))
        {
            target = candidates.GetRandom(null);
            SetData(TARGET_KEY, target);
        }
        return target;
    }

    public void Transmute()
    {
        var target = GetData<DungeonRoomInfo.EnemySpawn>(TARGET_KEY, null);
        // The corpse must still be in the room's dead list, so a corpse already consumed is never
        // transmuted twice.
        if (target != null && CurrentDungeonRoom.deadEnemies.Contains(target))
        {
            ArcAttack(GetEnemySpawnPosition(target));
            CurrentDungeonRoom.deadEnemies.Remove(target);
            var usedCurrentRoom = GetData<List<DungeonRoom>>(ROOMS_USED_KEY, new List<DungeonRoom>()).Contains(CurrentDungeonRoom);
            // A room that has not yet produced a potion has a 10% chance of producing one now.
            if (!usedCurrentRoom && UnityEngine.Random.value <= 0.1f)
            {
                SpawnItem(GetRandomPossibleItem(), target);
                var usedRooms = GetData<List<DungeonRoom>>(ROOMS_USED_KEY, new List<DungeonRoom>());
                usedRooms.AddUnique(CurrentDungeonRoom);
                Debug.LogFormat("Transmute | Add {0} to ROOMS_USED", CurrentDungeonRoom.name);
                SetData(ROOMS_USED_KEY, usedRooms);
            }
        }
    }

    public void OnEndTransmuteAnimation()
    {
        SetState(Decide);
    }

    private string GetRandomPossibleItem()
    {
        if (DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer)
        {
            // Wanderer culture picks by dungeon level rather than by culture.
            return wandererPotions[DungeonManager.Instance.level];
        }
        else
        {
            // Other cultures map their enum value minus one to an index, clamped to the list. A
            // value of 3 gives index 2. With only two items it clamps to 1, and a value of 0
            // clamps to 0.
            var potionIndex = (int) DungeonManager.Instance.culture - 1;
            potionIndex = Mathf.Clamp(potionIndex, 0, possibleItems.Count - 1);
            return possibleItems[potionIndex];
        }
    }

    private ItemStack SpawnItem(string prefabName, DungeonRoomInfo.EnemySpawn enemySpawn)
    {
        var item = ItemDatabase.GetItemByName(prefabName, GameManager.Instance.GetCurrentGamePlusLevel());
        if (item != null)
        {
            var stack = ItemStack.Create(item, 1);
            stack.Drop(GetEnemySpawnPosition(enemySpawn), 1f, CurrentDungeonRoom.transform);
            MasterAudio.PlaySound("familiar_recharger_potion");
            return stack;
        }

        return null;
    }

    private Vector2 GetEnemySpawnPosition(DungeonRoomInfo.EnemySpawn enemySpawn)
    {
        return CurrentDungeonRoom.TranslateTileToPosition(enemySpawn.index) + (Vector2) CurrentDungeonRoom.transform.position;
    }

    private void ArcAttack(Vector2 position)
    {
        this.lightningAttack.Begin.position = base.transform.position;
        this.lightningAttack.End.position = position;
        this.lightningAttack.isEnabled = true;
        // The arc is shown for 0.3 s.
        this.Invoke("EndArcAttack", 0.3f);
    }

    private void EndArcAttack()
    {
        // Also cancels any pending call so a direct call does not leave a stale disable queued.
        this.CancelInvoke("EndArcAttack");
        this.lightningAttack.isEnabled = false;
    }

    private float GetDistanceToTarget()
    {
        var target = GetData<DungeonRoomInfo.EnemySpawn>(TARGET_KEY, null);
        if (target == null) return 0;

        var targetPosition = GetEnemySpawnPosition(target);
        return Vector2.Distance(targetPosition, position2D);
    }

    private void TransmuteEnemyCorpse(float delta)
    {
        var target = GetPreferredAvailableAndReachableCorpse();
        if (target == null)
        {
            SetState(Decide);
            return;
        }

        // A new path is requested only while the agent is idle, so it is not recomputed every
        // frame during the approach.
        if (GetDistanceToTarget() > stoppingDistance_attack)
        {
            if (!FamiliarMovement.IsMoving())
            {
                SetStoppingDistance(stoppingDistance_attack);
                MoveTo(GetEnemySpawnPosition(target));
            }
        }
        else
        {
            FamiliarMovement.StopMoving();
            animator.SetTrigger("Transmute");
            // A null state leaves the familiar idle until OnEndTransmuteAnimation sets Decide
            // again.
            SetState(null);
        }
    }

}
