namespace SeasonalBehaviours
{
    /// <summary>
    /// The seasonal variants of the town; Default is used outside every season's dates.
    /// </summary>
    public enum Seasons
    {
        Default,
        Christmas,
        Halloween
    }
}
