using UnityEngine;

/// <summary>
/// Random-walk digger that grows the cave. Each move picks one of the four sides at random: a free
/// cell becomes a new room linked both ways with the current one, a neighbour already linked to
/// the current room is walked into, anything else wastes the move. After digging it may start
/// another common miner on its new cell. It never dies on its own; the generator stops digging
/// once the cave has enough rooms.
/// </summary>
public class CommonRoomMiner : Miner
{
    /// <summary>
    /// Cap on the common miners of a cave, counted over the miners already running; miners started
    /// during a pass join the generator, and the count, on the next one.
    /// </summary>
    public static int maxCommonMiners = 200;

    /// <summary>
    /// Chance, per room dug, of starting another common miner there.
    /// </summary>
    const float newMinerProbability = 0.1f;

    static readonly Vector2[] directions = { Vector2.up, Vector2.down, Vector2.left, Vector2.right };

    public override void ConsumeMovement()
    {
        base.ConsumeMovement();
        var direction = directions[Random.Range(0, directions.Length)];
        var target = this.currentPosition + direction;

        if (!generator.usedRoomUnits.ContainsKey(target))
        {
            if (this.DigRoom(direction) && Random.value < newMinerProbability && this.CountCommonMiners() < maxCommonMiners)
            {
                var miner = generator.AddMiner(new CommonRoomMiner());
                miner.currentPosition = this.currentPosition;
            }
        }
        else if (this.IsLinkedTo(direction))
        {
            this.currentPosition = target;
        }
    }

    private bool IsLinkedTo(Vector2 direction)
    {
        CaveRoomUnit unit;
        if (!generator.usedRoomUnits.TryGetValue(this.currentPosition, out unit))
        {
            return false;
        }
        if (direction == Vector2.up)
        {
            return unit.connectedNorth != null;
        }
        if (direction == Vector2.down)
        {
            return unit.connectedSouth != null;
        }
        if (direction == Vector2.left)
        {
            return unit.connectedWest != null;
        }
        return unit.connectedEast != null;
    }

    private int CountCommonMiners()
    {
        return generator.miners.FindAll(x => x is CommonRoomMiner && !x.isDead).Count;
    }
}
