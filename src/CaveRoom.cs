/*
 * Models rooms as groups of grid cells (units) at offsets from a room position, and each unit
 * holds a link and a block flag for every compass side. Subclasses build the unit list: either one
 * cell at the origin or a block three wide and two high. Connect sets one side of one unit only,
 * so linking two rooms takes one call on each side with opposite directions.
 */
using System.Collections.Generic;
using UnityEngine;

public class CaveRoom{
    /// <summary>
    /// This base class leaves it null, and each subclass constructor must assign it before
    /// AddRoomUnit or any query runs.
    /// </summary>
    public List<CaveRoomUnit> units { get; protected set; }

    public Vector2 position;

    int anchorIndex;

    public List<Vector2> pathFromInit = new List<Vector2>();

    public void AddRoomUnit(CaveRoomUnit unit)
    {
        this.units.Add(unit);
        unit.room = this;
    }

    /// <summary>
    /// Counts linked sides unit by unit, so a room linked to the same neighbour through two sides
    /// or two units counts each of them.
    /// </summary>
    public int GetConnectedCount()
    {
        var output = 0;
        foreach (var unit in this.units)
        {
            if (unit.connectedEast != null)
            {
                output++;
            }
            if (unit.connectedNorth != null)
            {
                output++;
            }
            if (unit.connectedSouth != null)
            {
                output++;
            }
            if (unit.connectedWest != null)
            {
                output++;
            }
        }
        return output;
    }

    /// <summary>
    /// Looks only at units[0] and appends to the caller's list without clearing it, in the order
    /// east, north, south, west.
    /// </summary>
    public void GetAvailableConnectionOffsets(List<Vector2> availableOffsets)
    {
        var firstUnit = this.units[0];

        if (!firstUnit.blockedEast && firstUnit.connectedEast == null)
        {
            availableOffsets.Add(new Vector2(1,0));
        }
        if (!firstUnit.blockedNorth && firstUnit.connectedNorth == null)
        {
            availableOffsets.Add(new Vector2(0,1));
        }
        if (!firstUnit.blockedSouth && firstUnit.connectedSouth == null)
        {
            availableOffsets.Add(new Vector2(0,-1));
        }
        if (!firstUnit.blockedWest && firstUnit.connectedWest == null)
        {
            availableOffsets.Add(new Vector2(-1, 0));
        }
    }

    /// <summary>
    /// True when any unit lacks a north link; the blocked flags are not consulted here, unlike in
    /// GetAvailableConnectionOffsets.
    /// </summary>
    public bool CanConnectNorth()
    {
        var find = this.units.FindIndex(x => x.connectedNorth == null);
        return find != -1;
    }
    public bool CanConnectSouth()
    {
        var find = this.units.FindIndex(x => x.connectedSouth == null);
        return find != -1;
    }
    public bool CanConnectEast()
    {
        var find = this.units.FindIndex(x => x.connectedEast == null);
        return find != -1;
    }
    public bool CanConnectWest()
    {
        var find = this.units.FindIndex(x => x.connectedWest == null);
        return find != -1;
    }
}

public class SingleCaveRoom : CaveRoom
{
    public SingleCaveRoom()
    {
        var unit = new CaveRoomUnit();
        unit.room = this;
        this.units = new List<CaveRoomUnit>{unit};
    }
}

public class BossCaveRoom : CaveRoom
{
    public BossCaveRoom()
    {
        this.units = new List<CaveRoomUnit>();
        // Builds six units at x = -1..1 and y = 0..1, so the unit at (0,0) is the bottom-middle
        // cell.
        for (int x = -1; x < 2; x++)
        {
            for (int y = 0; y < 2; y++)
            {
                var unit = new CaveRoomUnit();
                // The Vector3 converts implicitly to Vector2, dropping z.
                unit.localPos = new Vector3(x,y);
                unit.room = this;
                this.AddRoomUnit(unit);
            }
        }
    }
}

public class CaveRoomUnit
{
    public CaveRoom room;
    public Vector2 localPos;
    
    public CaveRoom connectedNorth;
    public CaveRoom connectedSouth;
    public CaveRoom connectedEast;
    public CaveRoom connectedWest;
    
    public bool blockedNorth;
    public bool blockedSouth;
    public bool blockedEast;
    public bool blockedWest;

    /// <summary>
    /// The x component is checked first, so (1,1) acts as east, while (0,0) changes nothing and
    /// returns true. An existing link on that side is overwritten; false means only that the side
    /// is blocked.
    /// </summary>
    public bool Connect(Vector2 v, CaveRoom room)
    {
        if (v.x != 0)
        {
            if (v.x > 0)
            {
                if (!this.blockedEast)
                {
                    this.connectedEast = room;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (!this.blockedWest)
                {
                    this.connectedWest = room;
                }
                else
                {
                    return false;
                }
            }
        }
        else if (v.y != 0)
        {
            if (v.y > 0)
            {
                if (!this.blockedNorth)
                {
                    this.connectedNorth = room;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (!this.blockedSouth)
                {
                    this.connectedSouth = room;
                }
                else
                {
                    return false;
                }
            }
        }
        return true;
    }
}
