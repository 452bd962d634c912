using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Digger of a CaveGenerator. It stands on one cell of the cave (currentPosition, the origin at
/// first, which is where the initial room sits) and makes one move each time the generator
/// iterates its miners. A dead miner is skipped.
/// </summary>
public abstract class Miner
{
    public CaveGenerator generator;

    public Vector2 currentPosition;

    public bool isDead;

    public virtual void Init(CaveGenerator generator)
    {
        this.generator = generator;
    }

    public virtual void ConsumeMovement()
    {
    }

    public void Die()
    {
        this.isDead = true;
    }

    /// <summary>
    /// Carves a single room in the free cell beside currentPosition, links it both ways with the
    /// room the miner stands in and moves the miner into it. Returns false and changes nothing when
    /// the cell is taken or the current room's side is blocked.
    /// </summary>
    protected bool DigRoom(Vector2 direction)
    {
        var cell = this.currentPosition + direction;
        CaveRoomUnit unit;
        if (generator.usedRoomUnits.ContainsKey(cell) || !generator.usedRoomUnits.TryGetValue(this.currentPosition, out unit))
        {
            return false;
        }

        var singleRoom = new SingleCaveRoom();
        singleRoom.position = cell;
        // Connect refuses a blocked side before it links anything, and the new room has no
        // blocked side, so a refusal leaves both rooms untouched.
        if (!unit.Connect(direction, singleRoom))
        {
            return false;
        }
        singleRoom.units[0].Connect(-direction, unit.room);

        // The two generators keep pathFromInit apart: the namespaced one lists the room's own cell
        // last (its initial room starts with its own position), the global one only the cells
        // before the room (its initial room starts empty). The new room extends the path of the
        // room it was dug from in that room's own way.
        var path = new List<Vector2>(unit.room.pathFromInit);
        if (path.Count > 0 && path[path.Count - 1] == unit.room.position)
        {
            path.Add(cell);
        }
        else
        {
            path.Add(unit.room.position);
        }
        singleRoom.pathFromInit = path;

        generator.AddRoom(singleRoom);
        this.currentPosition = cell;
        return true;
    }
}
