/*
 * A byte-sized enum of three movement modes.
 */
namespace DemigodPanel.Logic
{
    public enum Movement : byte
    {
        Normal,
        Capped,
        ArmorFree,
    }
}
