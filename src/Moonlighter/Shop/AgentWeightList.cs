namespace Moonlighter.Shop
{
    /// <summary>
    /// Weighted list of the visitor agents a spawner may pick from.
    /// </summary>
    public class AgentWeightList : WeightedList<Agent>
    {
    }
}
