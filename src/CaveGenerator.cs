/*
 * Holds the cave layout while it is built: a list of rooms, a map from grid cell to the room unit
 * occupying it, and running bounds. Init must run first to create the collections. IterateMinners
 * advances the miners in passes. Miners created during a pass go through AddMiner into a pending
 * list, which joins the main list only after the pass. Rooms register their cells through AddRoom,
 * and Flip turns the finished layout about a pivot.
 */
using UnityEngine;
using System.Collections.Generic;

public class CaveGenerator  {

    public Dictionary<Vector2, CaveRoomUnit> usedRoomUnits;

    public List<CaveRoom> rooms;

    public Vector2 size;

    public Vector2 maxPos;
    public Vector2 minPos;

    public bool areMinersAlive {get; set;}

    public List<Miner> miners;

    private List<Miner> newMiners;

    public void Init()
    {
        usedRoomUnits = new Dictionary<Vector2, CaveRoomUnit>();
        rooms = new List<CaveRoom>();
        miners = new List<Miner>();
        newMiners = new List<Miner>();
        this.areMinersAlive = true;
    }

    public bool CanPlaceRoomAt(CaveRoom caveRoom, Vector2 pos)
    {
        for (int i = 0; i < caveRoom.units.Count; i++)
        {
            var v = caveRoom.units[i].localPos + pos;
            if (this.usedRoomUnits.ContainsKey(v))
            {
                return false;
            }
        }
        return true;
    }
    public void IterateMinners()
    {
        // count covers miners that moved this pass plus newly joined ones. A miner that dies
        // during its move still counts, so areMinersAlive turns false only after a pass that has
        // neither.
        var count = 0;
        foreach (var miner in this.miners)
        {
            if (!miner.isDead)
            {
                miner.ConsumeMovement();
                count++;
            }
        }

        foreach (var miner in this.newMiners)
        {
            count++;
            miners.Add(miner);
        }
        this.newMiners.Clear();
        this.areMinersAlive = count > 0;
    }

    public void KillAllMiners()
    {
        foreach (var miner in this.miners)
        {
            miner.isDead = true;
        }
        this.newMiners.Clear();
    }

    /// <summary>
    /// Adds straight to miners, so it must not be used while IterateMinners is enumerating that
    /// list, because a List changed during foreach throws; AddMiner is for that case.
    /// </summary>
    public Miner CreateMiner(Miner miner)
    {
        miner.Init(this);
        this.miners.Add(miner);
        return miner;
    }

    public Miner AddMiner(Miner miner)
    {
        miner.Init(this);
        this.newMiners.Add(miner);
        return miner;
    }

    public void AddRoom(CaveRoom room)
    {
        this.rooms.Add(room);
        
        foreach (var roomUnit in room.units)
        {
            // The bounds start at the default (0,0) and only grow, so the origin always lies
            // inside them. For example, a unit at world (3,-2) sets maxPos.x to 3 and minPos.y to
            // -2, which gives a size of (3,2).
            var correctedPos = room.position + roomUnit.localPos;
            
            if (correctedPos.x > this.maxPos.x)
            {
                this.maxPos.x = correctedPos.x;
            }
            if (correctedPos.y > this.maxPos.y)
            {
                this.maxPos.y = correctedPos.y;
            }
            if (correctedPos.x < this.minPos.x)
            {
                this.minPos.x = correctedPos.x;
            }
            if (correctedPos.y < this.minPos.y)
            {
                this.minPos.y = correctedPos.y;
            }

            this.size = this.maxPos - this.minPos;
            
            // The indexer overwrites any unit already recorded at this cell.
            this.usedRoomUnits[correctedPos] = roomUnit;
        }
    }
    public bool isFlipped;

    public void Flip(Vector2 pivot)
    {
        this.isFlipped = true;
        this.usedRoomUnits.Clear();
        for (int i = 0; i < this.rooms.Count; i++)
        {
            var room = this.rooms[i];
            // This is a point reflection, a half-turn about pivot: (2,1) about (0,0) becomes
            // (-2,-1). Negating localPos reflects each unit's world cell the same way, and
            // swapping opposite links and blocks keeps each side facing the same neighbour.
            room.position = new Vector2(pivot.x - (room.position.x - pivot.x), pivot.y - (room.position.y - pivot.y));
            for (int u = 0; u < room.units.Count; u++)
            {
                var unit = room.units[u];
                unit.localPos = -unit.localPos;

                var cachedEast = unit.connectedEast;
                var cachedNorth = unit.connectedNorth;
                var cachedSouth = unit.connectedSouth;
                var cachedWest = unit.connectedWest;
                
                unit.connectedEast = cachedWest;
                unit.connectedNorth = cachedSouth;
                unit.connectedSouth = cachedNorth;
                unit.connectedWest = cachedEast;

                var blockedEast = unit.blockedEast;
                var blockedNorth = unit.blockedNorth;
                var blockedSouth = unit.blockedSouth;
                var blockedWest = unit.blockedWest;

                unit.blockedEast = blockedWest;
                unit.blockedNorth = blockedSouth;
                unit.blockedSouth = blockedNorth;
                unit.blockedWest = blockedEast;
                
                // Add throws if two units land on one cell; minPos, maxPos and size are not
                // recomputed here.
                this.usedRoomUnits.Add(room.position + unit.localPos, unit);
            }

            for (int i1 = 0; i1 < room.pathFromInit.Count; i1++)
            {
                var v = room.pathFromInit[i1];
                room.pathFromInit[i1] = new Vector2(pivot.x - (v.x - pivot.x), pivot.y - (v.y - pivot.y));
            }
        }
    }
}
