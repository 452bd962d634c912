/*
 * Places a six-cell boss room on the cave grid directly above a chosen position, digging north one
 * single-cell room per step until the boss room fits. Init starts from the position of a randomly
 * drawn existing miner and builds the room at once if it already fits. Otherwise each call to
 * ConsumeMovement checks the fit again and either moves up or builds the room. Fit is tested
 * against generator.usedRoomUnits, the shared map of occupied cells, and building the room ends
 * the miner through Die.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossRoomMiner : Miner
{
    public BossCaveRoom bossRoom;

    public List<Miner> positionsToCheck;

    public override void Init(CaveGenerator generator)
    {
        base.Init(generator);
        // Refers to generator.miners itself rather than a copy, so each RemoveAt in the loop below
        // also takes that miner out of the generator's list.
        this.positionsToCheck = generator.miners;
        this.bossRoom = new BossCaveRoom();
        // The loop stops at the first fit or once every candidate is tried; if none fits,
        // currentPosition keeps the last tried miner's position for ConsumeMovement.
        while (this.positionsToCheck.Count > 0)
        {
            var random = Random.Range(0, this.positionsToCheck.Count - 1);
            this.currentPosition = this.positionsToCheck[random].currentPosition;

            var isGood = true;
            for (int u = 0; u < this.bossRoom.units.Count; u++)
            {
                var pos = this.currentPosition + Vector2.up + this.bossRoom.units[u].localPos;
                if (generator.usedRoomUnits.ContainsKey(pos))
                {
                    isGood = false;
                    break;
                }
            }
            this.positionsToCheck.RemoveAt(random);
            if (isGood)
            {
                this.CreateBossRoom();
                break;
            }
        }
    }
    public override void ConsumeMovement()
    {
        base.ConsumeMovement();
        var isGood = true;
        for (int u = 0; u < this.bossRoom.units.Count; u++)
        {
            var pos = this.currentPosition + Vector2.up + this.bossRoom.units[u].localPos;
            if (generator.usedRoomUnits.ContainsKey(pos))
            {
                isGood = false;
                break;
            }
        }

        // When the room does not fit, a single cell is dug north and linked both ways to the unit
        // at currentPosition; it inherits that unit's path plus currentPosition. A blocked side
        // leaves the miner in place until the next pass.
        if (!isGood)
        {
            var direction = Vector2.up;
            var singleRoom = new SingleCaveRoom();
            singleRoom.position = this.currentPosition + direction;

            var canMove = true;
            if (generator.usedRoomUnits.ContainsKey(this.currentPosition))
            {
                var unit = generator.usedRoomUnits[this.currentPosition];
                canMove = canMove && unit.Connect(direction, singleRoom);
                if (canMove)
                {
                    canMove = canMove && singleRoom.units[0].Connect(-direction, unit.room);   
                }
                if (canMove)
                {
                    singleRoom.pathFromInit = new List<Vector2>(unit.room.pathFromInit);
                    singleRoom.pathFromInit.Add(this.currentPosition);
                }
            }
            if (canMove)
            {
                this.currentPosition += direction;
                generator.AddRoom(singleRoom);    
            }
        }
        else
        {
            this.CreateBossRoom();
        }
    }

    private void CreateBossRoom()
    {
        var pos = this.currentPosition + Vector2.up;
        this.bossRoom.position = pos;
        foreach (var unit in this.bossRoom.units)
        {
            if (unit.localPos == Vector2.zero)
            {
                // Requires a unit registered at currentPosition, since the dictionary indexer
                // throws otherwise; only the bottom-middle unit at (0,0) gets the southward link.
                unit.Connect(-Vector2.up, generator.usedRoomUnits[this.currentPosition].room);
                generator.usedRoomUnits[this.currentPosition].Connect(Vector2.up, this.bossRoom);
                
                this.bossRoom.pathFromInit = new List<Vector2>(generator.usedRoomUnits[this.currentPosition].room.pathFromInit);
                this.bossRoom.pathFromInit.Add(this.currentPosition);
            }
        }
            
        // The room is added to rooms directly rather than through AddRoom, so its cells are not
        // entered in usedRoomUnits and the bounds are not updated.
        generator.rooms.Add(this.bossRoom);
        this.Die();
    }
}
