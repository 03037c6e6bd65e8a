/*
 * Two meter style choices, DemigodPanel and NorseDemigods.
 */
namespace DemigodPanel
{
    internal enum MeterStyle
    {
        DemigodPanel,
        NorseDemigods,
    }
}
