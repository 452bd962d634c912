namespace Moonlighter.Shop
{
    /// <summary>
    /// Weighted list of the quest visitor setups a spawner may pick from.
    /// </summary>
    public class QuestGenerationWeightList : WeightedList<QuestVisitorGenerationParams>
    {
    }
}
