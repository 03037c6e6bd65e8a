using System;

namespace DemigodPanel.Logic
{
    /// <summary>
    /// Flags, so a value can carry several modifier kinds; ushort leaves room for five more bits.
    /// Which reader reads a NorseDemigods modifier. An unlisted id stays <see cref="None"/> rather than
    /// being guessed.
    /// </summary>
    [Flags]
    public enum ModKind : ushort
    {
        /// <summary>
        /// The zero value is what Of returns for null and unlisted ids, and what an override uses
        /// to take an id off the generated map.
        /// </summary>
        None = 0,
        /// <summary>
        /// Each kind is a distinct bit so kinds can be combined, but every entry in both maps holds
        /// exactly one.
        /// </summary>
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
