/*
 * Decides which text a god's owned powers allow. PowerOf pulls the power prefix out of a dotted
 * id. Fits checks each id a card template names, directly or through the settings a value reads,
 * against the caller's hasClass callback. LevelText drops the lines of a god's level text that the
 * two tables at the end gate on missing powers.
 */
using System;
using System.Collections.Generic;

namespace DemigodPanel.Logic
{
    public static class KitText
    {
        /// <summary>
        /// Returns the text before the first dot, but only for ids starting with "Ability" or
        /// "Attribute", and the match is case-sensitive. "AbilityWolf.Cooldown" gives
        /// "AbilityWolf", while "Configs.SpecialDamageModifier", a dotless "AbilityWolf" and null
        /// all give null.
        /// </summary>
        public static string PowerOf(string id)
        {
            if (id == null)
            {
                return null;
            }
            int separator = id.IndexOf('.');
            // A separator of -1 (no dot) or 0 (leading dot) fails here, so a returned prefix is
            // never empty.
            if (separator <= 0
                || (!id.StartsWith("Ability", StringComparison.Ordinal)
                    && !id.StartsWith("Attribute", StringComparison.Ordinal)))
            {
                return null;
            }
            return id.Substring(0, separator);
        }

        /// <summary>
        /// Returns false only when an id belongs to a power hasClass rejects. A null template or
        /// null callback counts as fitting, and ids starting with '=' or '@' are skipped.
        /// </summary>
        public static bool Fits(string template, Func<string, bool> hasClass, ISettingSource source, ValueContext context)
        {
            if (template == null || hasClass == null)
            {
                return true;
            }
            foreach (string id in CardTemplate.Ids(template))
            {
                if (id.Length == 0 || id[0] == '=' || id[0] == '@')
                {
                    continue;
                }
                ValueDef definition;
                // A known value is judged by what it reads, not by its own name. It fails only if
                // some read names a power and none of those powers is owned, so owning any one of
                // them is enough.
                if (Values.TryGet(id, out definition))
                {
                    bool tagged = false;
                    bool owned = false;
                    foreach (string read in Values.ReadsOf(id, source, context))
                    {
                        string power = PowerOf(read);
                        if (power == null)
                        {
                            continue;
                        }
                        tagged = true;
                        owned |= hasClass(power);
                    }
                    if (tagged && !owned)
                    {
                        return false;
                    }
                    continue;
                }
                // Any other id is checked by its own prefix, and an id with no power prefix
                // passes.
                string kit = PowerOf(id);
                if (kit != null && !hasClass(kit))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Null text, a null callback or a god absent from LevelLines returns the text unchanged.
        /// Past those checks god must not be null, since the dictionary lookup throws on a null
        /// key.
        /// </summary>
        public static string LevelText(string god, string text, Func<string, bool> hasClass)
        {
            ValueTuple<int, string[]>[] plan;
            if (text == null || hasClass == null || !LevelLines.TryGetValue(god, out plan))
            {
                return text;
            }
            int expected;
            int layout = EnglishLevelLines.TryGetValue(god, out expected) ? expected : -1;
            string[] lines = text.Split('\n');
            HashSet<int> removed = new HashSet<int>();
            foreach (ValueTuple<int, string[]> gate in plan)
            {
                int line = gate.Item1;
                foreach (string id in gate.Item2)
                {
                    if (!hasClass(id))
                    {
                        removed.Add(line);
                        break;
                    }
                }
            }
            if (removed.Count == 0)
            {
                return text;
            }
            if (lines.Length != layout)
            {
                return removed.Contains(0) ? null : lines[0];
            }
            List<string> kept = new List<string>();
            for (int i = 0; i < lines.Length; i++)
            {
                if (!removed.Contains(i))
                {
                    kept.Add(lines[i]);
                }
            }
            return kept.Count == 0 ? null : string.Join("\n", kept);
        }

        public static readonly IReadOnlyDictionary<string, ValueTuple<int, string[]>[]> LevelLines
            = new Dictionary<string, ValueTuple<int, string[]>[]>(StringComparer.OrdinalIgnoreCase)
            {
                ["Brokkr"] = new[] { (0, new[] { "AbilityBomb", "AbilityLightningTorpedo", "AbilityNanoCube" }), (1, new[] { "AbilityElementalGolem" }) },
                ["Eir"] = new[] { (2, new[] { "AbilityHolyConjuration" }) },
                ["Fenrir"] = new[] { (2, new[] { "AbilityWolf" }), (4, new[] { "AttributeTitanArms" }) },
                ["Freyja"] = new[] { (2, new[] { "AbilityPoisonCloud", "AbilityNatureWisp" }) },
                ["Hel"] = new[] { (0, new[] { "AbilityMeteor" }), (1, new[] { "AbilityMinions" }), (2, new[] { "AbilityDecayAura", "AbilityAcidBolt" }) },
                ["Hraesvelgr"] = new[] { (0, new[] { "AbilityEnergyWisp" }), (1, new[] { "AbilitySoar" }) },
                ["Kvasir"] = new[] { (0, new[] { "AttributeBloodyArcher", "AbilityBloodSlash" }), (1, new[] { "AbilityCharm" }), (2, new[] { "AttributeBloodyArcher" }) },
                ["Njord"] = new[] { (0, new[] { "AbilityWaterSphere", "AbilityTornado", "AbilityLightningBolt", "AbilityCrush", "AbilityRestoration" }), (3, new[] { "AbilityNeck" }) },
                ["Surtr"] = new[] { (2, new[] { "AbilitySurtling" }) },
                ["Thor"] = new[] { (1, new[] { "AbilityDash", "AbilityLightningStorm", "AbilityLightningStrike", "AbilityRestoration" }) },
                ["Ullr"] = new[] { (3, new[] { "AbilityWolf" }) },
            };

        /// <summary>
        /// Holds the line count each god's text must split into. Every gated index in LevelLines is
        /// below the count given here.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, int> EnglishLevelLines
            = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
            {
                ["Brokkr"] = 2,
                ["Eir"] = 3,
                ["Fenrir"] = 5,
                ["Freyja"] = 3,
                ["Hel"] = 3,
                ["Hraesvelgr"] = 3,
                ["Kvasir"] = 3,
                ["Njord"] = 4,
                ["Surtr"] = 4,
                ["Thor"] = 4,
                ["Ullr"] = 4,
            };
    }
}
