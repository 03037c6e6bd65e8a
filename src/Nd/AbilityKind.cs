/*
 * Three ability kinds: Slot, Special and Teleport.
 */
namespace DemigodPanel.Nd
{
    internal enum AbilityKind
    {
        Slot,
        Special,
        Teleport,
    }
}
