namespace DemigodPanel.Logic
{
    /// <summary>
    /// Ranking of an entry; stored in a single byte.
    /// </summary>
    public enum Tier : byte
    {
        Best,
        Good,
        Trade,
        When,
    }

    /// <summary>
    /// Three-way condition where Any matches either state.
    /// </summary>
    public enum Tri : byte
    {
        Any,
        Yes,
        No,
    }

    /// <summary>
    /// Facts about the weapon in hand that entries are matched against.
    /// </summary>
    public struct WeaponProbe
    {
        public int Skill;
        public int ItemType;
        public bool Himminafl;
        public bool Bare;
        public bool HandsFull;
        public bool FrostStaff;
    }
}
