using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Digs one corridor of rooms from its start cell: each move turns at random to a side whose cell
/// is still free and carves a room there. It dies after the number of steps given to Init(int),
/// or earlier when it is walled in.
/// </summary>
public class FixedStepsMiner : Miner
{
    int steps;

    static readonly Vector2[] directions = { Vector2.up, Vector2.down, Vector2.left, Vector2.right };

    public void Init(int steps)
    {
        this.steps = steps;
    }

    public override void ConsumeMovement()
    {
        base.ConsumeMovement();
        if (this.steps <= 0)
        {
            this.Die();
            return;
        }

        var freeDirections = new List<Vector2>();
        foreach (var direction in directions)
        {
            if (!generator.usedRoomUnits.ContainsKey(this.currentPosition + direction))
            {
                freeDirections.Add(direction);
            }
        }

        // A free side can still refuse the link when it is blocked, so the sides are tried in
        // random order until one digs.
        while (freeDirections.Count > 0)
        {
            var index = Random.Range(0, freeDirections.Count);
            if (this.DigRoom(freeDirections[index]))
            {
                this.steps--;
                if (this.steps <= 0)
                {
                    this.Die();
                }
                return;
            }
            freeDirections.RemoveAt(index);
        }

        this.Die();
    }
}
