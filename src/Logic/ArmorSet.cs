/*
 * Armor data: ArmorNeed is a byte enum of five requirement values, and ArmorState carries a
 * heavy-piece count plus three flags.
 */
namespace DemigodPanel.Logic
{
    public enum ArmorNeed : byte
    {
        NoHeavy,
        TwoHeavy,
        SetFenris,
        SetBerserker,
        Always,
    }

    public struct ArmorState
    {
        public int Heavy;
        public bool FenrisSet;
        public bool BerserkerSet;
        public bool NoSpeed;
    }
}
