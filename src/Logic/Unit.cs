/*
 * Nine unit kinds that a ValueDef attaches to its value.
 */
namespace DemigodPanel.Logic
{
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
