using System;
using HarmonyLib;
using Jotunn.Managers;
using DemigodPanel.Ui;
using DemigodPanel.Nd;
using static DemigodPanel.Diagnostics.Perf;

namespace DemigodPanel.Runestone
{
    // The runestone's recipe and its hand-out follow the config switch while the panel
    // stands in for NorseDemigods' own power menu; using the runestone then opens the panel
    // and closes the NorseDemigods menu if that opened with it.
    internal static class RunestoneRules
    {
        private const string Prefab = "DemigodRunestone";
        private const string ItemToken = "$item_demigodrunestone";
        private static readonly Guard Rules = new("Runestone rules", true, false);

        // The panel can take the runestone's place: enabled, host up, switching possible,
        // and the rules guard not switched off.
        internal static bool PanelStandsIn =>
            Plugin.Enabled.Value && UiHost.Available && NdBridge.CanSwitch && !Rules.Off;

        // The runestone is not required while the panel stands in.
        internal static bool Off =>
            Plugin.RunestoneRequired != null && !Plugin.RunestoneRequired.Value && PanelStandsIn;

        // Applied each time Jotunn has registered its items.
        public static void Init()
        {
            ItemManager.OnItemsRegistered += Apply;
        }

        public static void Shutdown()
        {
            ItemManager.OnItemsRegistered -= Apply;
        }

        public static void Apply()
        {
            var db = ObjectDB.instance;
            if (db == null || db.m_recipes == null) return;
            long t = Begin();
            long m = BeginMem();
            try
            {
                // Read once so every matching recipe gets the same state.
                bool off = Off;
                foreach (var recipe in db.m_recipes)
                {
                    if (recipe == null || recipe.m_item == null) continue;
                    if (recipe.m_item.m_itemData.m_shared.m_name != ItemToken) continue;
                    // Recipes are re-enabled when off is false, so turning the switch back
                    // restores them on the next Apply.
                    recipe.m_enabled = !off;
                }
            }
            catch (Exception ex)
            {
                Rules.Fail(ex);
            }

            End(Scope.Runestone, t, m);
        }

        // Keeps the runestone from being added to an inventory by prefab name while it is off.
        [HarmonyPatch(typeof(Inventory), "AddItem", typeof(string), typeof(int), typeof(int), typeof(int), typeof(long), typeof(string), typeof(bool), typeof(bool))]
        internal static class SpawnGiftHook
        {
            [HarmonyPrefix]
            private static bool Prefix(string name, ref ItemDrop.ItemData __result)
            {
                // Only the runestone prefab is intercepted; every other item is added normally.
                if (name != Prefab) return true;
                try
                {
                    if (Off)
                    {
                        // Skips AddItem and gives the caller null, as if nothing was added.
                        __result = null;
                        return false;
                    }
                }
                catch (Exception ex) { Rules.Fail(ex); }
                return true;
            }
        }

        // The local player using the runestone item opens the panel instead, ahead of
        // NorseDemigods; if the NorseDemigods menu came up during the call, it is closed again.
        [HarmonyPatch(typeof(Humanoid), "UseItem")]
        internal static class OldRunestoneHook
        {
            [HarmonyPrefix]
            [HarmonyPriority(Priority.High)]
            [HarmonyBefore("NorseDemigods")]
            private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, out bool __state)
            {
                __state = false;
                if (item == null || item.m_shared.m_name != ItemToken) return true;
                // Other humanoids using the runestone keep NorseDemigods' handling.
                if (__instance != Player.m_localPlayer) return true;

                try
                {
                    if (PanelStandsIn)
                    {
                        // Read before opening, so the postfix closes only a menu that opened
                        // during this call.
                        bool ndWasOpen = NdBridge.NdMenuOpen;
                        if (UiHost.OpenPantheon())
                        {
                            // Set only when the panel opened and the NorseDemigods menu was not
                            // already open.
                            __state = !ndWasOpen;
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure leaves the postfix inactive and lets the original UseItem run.
                    __state = false;
                    Rules.Fail(ex);
                }

                // If the panel did not open, NorseDemigods handles the item as usual.
                return true;
            }

            [HarmonyPostfix]
            [HarmonyPatch(typeof(Humanoid), "UseItem")]
            private static void Postfix(bool __state)
            {
                if (!__state) return;

                try
                {
                    if (NdBridge.NdMenuOpen)
                        NdBridge.CloseNdMenu();
                }
                catch (Exception ex) { Rules.Fail(ex); }
            }
        }
    }
}
