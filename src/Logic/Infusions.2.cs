using System.Collections.Generic;

namespace DemigodPanel.Logic
{
    /// <summary>
    /// The infusion items: the one each god takes, and the whole-realm infusions that grant every
    /// god's attribute at once.
    /// </summary>
    public static class Infusions
    {
        /// <summary>
        /// Kvasir has no entry in Items, so ItemOf returns null for him.
        /// </summary>
        public const string ByKill = "kvasir";

        /// <summary>
        /// A god's infusion item as it is configured, keyed by that god's content-file tag, or null
        /// for a god without one. The item is the prefab name.
        /// </summary>
        public static string ItemOf(string god)
        {
            // The lookup ignores case, as in the gear dossiers, and a null name returns null.
            return god != null && Items.TryGetValue(god.ToLowerInvariant(), out string item) ? item : null;
        }

        /// <summary>The gods that have an infusion item.</summary>
        public static IEnumerable<string> GodsWithItems => Items.Keys;

        public readonly struct EveryGodItem
        {
            public readonly string Key;
            public readonly string Prefab;
            public readonly string Attribute;

            public EveryGodItem(string key, string prefab, string attribute)
            {
                Key = key;
                Prefab = prefab;
                Attribute = attribute;
            }
        }

        /// <summary>
        /// The whole-realm infusions — Liquid Frost and Morgen's Heart — which the mod reads as
        /// handing the player every god's attribute.
        /// </summary>
        public static readonly EveryGodItem[] EveryGod =
        {
            new EveryGodItem("liquidfrost", "InfusedLiquidFrost", "AttributeInfusedLiquidFrost"),
            new EveryGodItem("morgenheart", "InfusedMorgenHeart", "AttributeInfusedMorgenHeart"),
        };

        /// <summary>
        /// Keys must be lower case to match the lowered lookup.
        /// </summary>
        private static readonly Dictionary<string, string> Items = new Dictionary<string, string>
        {
            ["brokkr"] = "InfusedIron",
            ["eir"] = "InfusedHoney",
            ["fenrir"] = "InfusedClaws",
            ["freyja"] = "InfusedAncientSeed",
            ["hel"] = "InfusedBones",
            ["hraesvelgr"] = "InfusedDragonTear",
            ["njord"] = "InfusedCrystal",
            ["surtr"] = "InfusedSurtling",
            ["thor"] = "InfusedHammer",
            ["ullr"] = "InfusedFeathers",
        };

        /// <summary>
        /// Whether the attribute named by type name (e.g. <c>"AttributeInfusedKvasir"</c>) grants all
        /// the gods at once — only Liquid Frost and Morgen's Heart.
        /// </summary>
        public static bool IsEveryGod(string attributeTypeName)
        {
            foreach (EveryGodItem found in EveryGod)
            {
                // The comparison is exact and case-sensitive on the attribute's type name. A null
                // name simply matches nothing.
                if (found.Attribute == attributeTypeName)
                    return true;
            }

            return false;
        }
    }
}
