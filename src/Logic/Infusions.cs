using System.Collections.Generic;

namespace DemigodPanel.Logic
{
    // The infusion item each god takes, and the infusions any god may use.
    public static class Infusions
    {
        /// <summary>
        /// kvasir has no entry in Items, so ItemOf returns null for it.
        /// </summary>
        public const string ByKill = "kvasir";

        /// <summary>
        /// Case-insensitive, since keys are lowercase; null or unknown gods give null.
        /// </summary>
        public static string ItemOf(string god)
            => god != null && Items.TryGetValue(god.ToLowerInvariant(), out var it) ? it : null;

        public static IEnumerable<string> GodsWithItems => Items.Keys;

        /// <summary>
        /// Exact, case-sensitive match on the attribute type name; null matches nothing.
        /// </summary>
        public static bool IsEveryGod(string attributeTypeName)
        {
            foreach (var e in EveryGod)
                if (e.Attribute == attributeTypeName) return true;
            return false;
        }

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

        public static readonly EveryGodItem[] EveryGod = new[]
        {
            new EveryGodItem("liquidfrost",  "InfusedLiquidFrost",  "AttributeInfusedLiquidFrost"),
            new EveryGodItem("morgenheart",  "InfusedMorgenHeart",  "AttributeInfusedMorgenHeart"),
        };
    }
}
