using System.Collections.Generic;

namespace DemigodPanel.Logic
{
    // The infusion item each god takes, and the infusions any god may use.
    /// <summary>
    /// The whole-realm infusions grant every god's attribute at once.
    /// </summary>
    public static class Infusions
    {
        /// <summary>
        /// kvasir has no entry in Items, so ItemOf returns null for it.
        /// </summary>
        public const string ByKill = "kvasir";

        /// <summary>
        /// Case-insensitive, since keys are lowercase; null or unknown gods give null.
        /// A god's infusion item as it is configured, keyed by that god's content-file tag. The item
        /// is the prefab name.
        /// </summary>
        public static string ItemOf(string god)
            => god != null && Items.TryGetValue(god.ToLowerInvariant(), out var it) ? it : null;

        /// <summary>The gods that have an infusion item.</summary>
        public static IEnumerable<string> GodsWithItems => Items.Keys;

        /// <summary>
        /// Exact, case-sensitive match on the attribute type name; null matches nothing.
        /// Whether the attribute named by type name (e.g. <c>"AttributeInfusedKvasir"</c>) grants all
        /// the gods at once — only Liquid Frost and Morgen's Heart.
        /// </summary>
        public static bool IsEveryGod(string attributeTypeName)
        {
            foreach (var e in EveryGod)
                if (e.Attribute == attributeTypeName) return true;
            return false;
        }

        /// <summary>
        /// Keys must be lower case to match the lowered lookup.
        /// </summary>
        static readonly Dictionary<string, string> Items = new Dictionary<string, string>
        {
            { "brokkr", "InfusedIron" },       { "eir", "InfusedHoney" },
            { "fenrir", "InfusedClaws" },      { "freyja", "InfusedAncientSeed" },
            { "hel", "InfusedBones" },         { "hraesvelgr", "InfusedDragonTear" },
            { "njord", "InfusedCrystal" },     { "surtr", "InfusedSurtling" },
            { "thor", "InfusedHammer" },       { "ullr", "InfusedFeathers" },
        };

        // The offerings anyone may use. The attribute is the type name IsEveryGod answers by.
        public readonly struct EveryGodItem
        {
            public readonly string Key, Prefab, Attribute;
            public EveryGodItem(string key, string prefab, string attribute)
            { Key = key; Prefab = prefab; Attribute = attribute; }
        }

        /// <summary>
        /// The whole-realm infusions — Liquid Frost and Morgen's Heart — which the mod reads as
        /// handing the player every god's attribute.
        /// </summary>
        public static readonly EveryGodItem[] EveryGod = new[]
        {
            new EveryGodItem("liquidfrost",  "InfusedLiquidFrost",  "AttributeInfusedLiquidFrost"),
            new EveryGodItem("morgenheart",  "InfusedMorgenHeart",  "AttributeInfusedMorgenHeart"),
        };
    }
}
