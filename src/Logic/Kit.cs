/*
 * Models a god's kit as ability and trait entries and compares them by value. KitEntry normalises
 * its skills on construction so SameAs can compare arrays position by position. Kit builds Has,
 * HasForText, SamePowers and HasClass on those comparisons.
 */
using System;

namespace DemigodPanel.Logic
{
    // One power a god's kit gives: an ability (with an input and a prefab) or a trait (a class and a theme).
    public sealed class KitEntry
    {
        public readonly bool IsAbility;
        public readonly string Class, Input, Theme, Prefab;
        /// <summary>
        /// Never null: Normalize returns an empty array for traits and most inputs, and otherwise
        /// the sorted, unique, non-zero values.
        /// </summary>
        public readonly int[] Skills;

        private KitEntry(bool ability, string cls, string input, int[] skills, string theme, string prefab)
        {
            IsAbility = ability; Class = cls; Input = input;
            Skills = Normalize(input, skills); Theme = theme; Prefab = prefab;
        }
        public static KitEntry Ability(string cls, string input, int[] skills, string theme, string prefab)
            => new KitEntry(true, cls, input, skills, theme, prefab);
        public static KitEntry Trait(string cls, string theme)
            => new KitEntry(false, cls, null, null, theme, null);

        // Only special-attack inputs (other than the air one) keep their skills: sorted ascending,
        // with zeros and repeats dropped.
        static int[] Normalize(string input, int[] skills)
        {
            // The prefix test is ordinal, and the air special attack is the one special input that
            // drops its skills.
            if (skills == null || skills.Length == 0 || input == null || !input.StartsWith("SPECIAL_ATTACK", StringComparison.Ordinal)
                || input == "SPECIAL_ATTACK_AIR")
                return Array.Empty<int>();
            var a = new int[skills.Length];
            int n = 0;
            foreach (var x in skills) if (x != 0) a[n++] = x;
            Array.Sort(a, 0, n);
            int m = 0;
            // Example: {7, 0, 3, 7} keeps 7, 3, 7 (n is 3), sorts to 3, 7, 7, and this pass leaves
            // {3, 7} with m at 2.
            for (int i = 0; i < n; i++) if (m == 0 || a[m - 1] != a[i]) a[m++] = a[i];
            Array.Resize(ref a, m);
            return a;
        }

        /// <summary>
        /// String == is ordinal; Skills compare by position, which is sound because Normalize
        /// sorted both arrays.
        /// </summary>
        public bool SameAs(KitEntry other)
        {
            if (other == null || IsAbility != other.IsAbility || Class != other.Class
                || Input != other.Input || Theme != other.Theme || Prefab != other.Prefab
                || Skills.Length != other.Skills.Length) return false;
            for (int i = 0; i < Skills.Length; i++)
                if (Skills[i] != other.Skills[i]) return false;
            return true;
        }

        // Two slot powers that differ only in their input read as the same for the warnings.
        static bool IsSlot(string input) => input != null && input.StartsWith("SLOT_", StringComparison.Ordinal);

        /// <summary>
        /// For two slot inputs, a copy of other carrying this entry's input is compared, so only
        /// the slot differs. Normalize gives a slot input no skills, so the copy's skills stay
        /// empty.
        /// </summary>
        public bool SameForText(KitEntry other)
            => other != null && (SameAs(other)
               || (IsSlot(Input) && IsSlot(other.Input) && SameAs(other.WithInput(Input))));

        KitEntry WithInput(string input) => new KitEntry(IsAbility, Class, input, Skills, Theme, Prefab);
        public override string ToString()
            => IsAbility ? $"{Class} {Input} [{string.Join(",", Skills)}] {Theme} {Prefab}"
                         : $"{Class} {Theme}";
    }

    // A god's whole offer of abilities and traits.
    public sealed class Kit
    {
        public readonly string God;
        public readonly bool Hidden;
        public readonly KitEntry[] Abilities, Traits;

        public Kit(string god, bool hidden, KitEntry[] abilities, KitEntry[] traits)
        {
            God = god; Hidden = hidden;
            Abilities = abilities ?? Array.Empty<KitEntry>();
            Traits = traits ?? Array.Empty<KitEntry>();
        }

        public bool Has(KitEntry entry)
        {
            // Searches only the list matching the entry's kind; entry is dereferenced, so it must
            // not be null.
            foreach (var e in entry.IsAbility ? Abilities : Traits)
                if (e.SameAs(entry)) return true;
            return false;
        }

        // The warnings' variant of Has, comparing with SameForText.
        public bool HasForText(KitEntry entry)
        {
            foreach (var e in entry.IsAbility ? Abilities : Traits)
                if (e.SameForText(entry)) return true;
            return false;
        }

        public bool SamePowers(Kit other)
        {
            // Counts must match, then each of other's entries must be found here; order within
            // each list is ignored.
            if (other == null || Abilities.Length != other.Abilities.Length || Traits.Length != other.Traits.Length)
                return false;
            foreach (var e in other.Abilities) if (!Has(e)) return false;
            foreach (var e in other.Traits) if (!Has(e)) return false;
            return true;
        }

        public bool HasClass(string cls)
        {
            // Compares ordinally, in both abilities and traits.
            foreach (var e in Abilities) if (e.Class == cls) return true;
            foreach (var e in Traits) if (e.Class == cls) return true;
            return false;
        }
    }
}
