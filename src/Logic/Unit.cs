namespace DemigodPanel.Logic
{
    /// <summary>
    /// Display unit that chooses how a computed value is formatted.
    /// </summary>
    public enum Unit
    {
        Number,
        Plus,
        Percent,
        PlusPercent,
        Seconds,
        Meters,
        Hp,
        HpPerSecond,
        Times,
    }
}
