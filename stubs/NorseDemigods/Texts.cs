// Stand-in for Norse Demigods' English texts, written from DemigodPanel's callers: what its Localization
// (a Jotunn CustomLocalization) holds.
using Jotunn.Entities;

namespace NorseDemigods.Util
{
    internal static class Texts
    {
        /// <summary>Each god's name and riddle, the tutorial, the items and the skill.</summary>
        internal static void AddEnglish(CustomLocalization loc)
        {
            string en = "English";
            void Add(string token, string text) => loc.AddTranslation(ref en, ref token, text);

            foreach (DemigodDefaults god in Demigod.DemigodDefaults)
            {
                string key = god.Name.ToLowerInvariant();
                Add("demigod_" + key + "_name", god.Name);
                if (god.Overview != null) Add("demigod_" + key + "_overview_ext", god.Overview);
                if (god.InfusionItem != null) Add("item_" + god.InfusionItem.ToLowerInvariant(), god.InfusionItemName ?? god.InfusionItem);
            }
            Add("tutorial_message", "You are a demigod now. Your abilities answer to your hotkeys.");
            Add("tutorial_hugin", "A god walks with you now. Each power answers to a hotkey set in Norse Demigods' settings.");
            Add("item_demigodrunestone", "Demigod Runestone");
            Add("item_infusedliquidfrost", "Infused Liquid Frost");
            Add("item_infusedmorgenheart", "Infused Morgen Heart");
            Add("skill_demigod", "Demigod");
            Add("demigod_disabled", "That demigod can't be chosen.");
        }
    }
}
