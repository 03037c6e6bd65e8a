using System;

namespace DemigodPanel.Logic
{
    /// <summary>
    /// Flags, so a value can carry several modifier kinds; ushort leaves room for five more bits.
    /// </summary>
    [Flags]
    public enum ModKind : ushort
    {
        None = 0,
        Damage = 1 << 0,
        DamageFlat = 1 << 1,
        Healing = 1 << 2,
        HealingFlat = 1 << 3,
        SummonDamage = 1 << 4,
        SummonHealth = 1 << 5,
        AttackSpeed = 1 << 6,
        Jump = 1 << 7,
        Movement = 1 << 8,
        DamageExcess = 1 << 9,
        HealingExcess = 1 << 10,
    }

    /// <summary>
    /// Lookup of settings by id; false means the value is absent and the reader treats it as zero.
    /// </summary>
    public interface ISettingSource
    {
        bool TryGet(string id, out double value);
    }
}
