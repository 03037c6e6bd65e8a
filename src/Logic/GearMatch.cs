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
    /// Three-way condition where Any matches either state: how strictly a flag has to match a rule.
    /// </summary>
    public enum Tri : byte
    {
        Any,
        Yes,
        No,
    }

    /// <summary>
    /// Facts about the weapon in hand that entries are matched against: what a weapon attack
    /// resolves to.
    /// </summary>
    public struct WeaponProbe
    {
        public int Skill;
        public int ItemType;
        public bool Himminafl;
        public bool Bare;       // no weapon drawn
        public bool HandsFull;
        public bool FrostStaff;
    }
}
