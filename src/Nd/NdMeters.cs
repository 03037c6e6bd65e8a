using BepInEx.Configuration;
using HarmonyLib;
using NorseDemigods;
using NorseDemigods.Abilities;
using NorseDemigods.Gui;
using UnityEngine;
using AccessTools = HarmonyLib.AccessTools;

namespace DemigodPanel.Nd
{
    /// <summary>
    /// Norse Demigods' meter boxes and their position settings -- what the HUD
    /// meter works with.
    /// </summary>
    internal static class NdMeters
    {
        private static bool _bound;
        private static ConfigEntry<Vector2> _energyPosition;
        private static ConfigEntry<Vector2> _petPosition;

        /// <summary>
        /// Null while ND's energy box is missing or not active in the hierarchy.
        /// </summary>
        public static RectTransform Energy => Shown(CustomUI.EnergyMeterRect);

        /// <summary>Whichever of their pet boxes is showing; the first in this order wins.</summary>
        public static RectTransform Pet =>
            Shown(CustomUI.MinionMeterRect) ?? Shown(CustomUI.NeckMeterRect) ?? Shown(CustomUI.WolfMeterRect);
        public static ConfigEntry<Vector2> EnergyPosition { get { Bind(); return _energyPosition; } }
        public static ConfigEntry<Vector2> PetPosition { get { Bind(); return _petPosition; } }

        /// <summary>
        /// All three pet boxes are moved, not just the visible one, so any of them shows up in the
        /// same spot.
        /// </summary>
        public static void PlacePets(Vector2 anchored)
        {
            Place(CustomUI.MinionMeterRect, anchored);
            Place(CustomUI.NeckMeterRect, anchored);
            Place(CustomUI.WolfMeterRect, anchored);
        }
        public static void PlaceEnergy(Vector2 anchored) => Place(CustomUI.EnergyMeterRect, anchored);

        public static void Save(ConfigEntry<Vector2> entry, Vector2 value)
        {
            // Nothing is written when the value is unchanged, which avoids a file save and
            // SettingChanged events.
            if (entry == null || entry.Value == value) return;
            // The settings live in ND's config file. Saves are paused for the set
            // and the write is handed to the saver.
            ConfigFile cfg = entry.ConfigFile;
            // Auto-save is turned off during the set and always restored. The actual write goes
            // through ConfigSaver.
            bool was = cfg.SaveOnConfigSet;
            cfg.SaveOnConfigSet = false;
            try { entry.Value = value; }
            finally { cfg.SaveOnConfigSet = was; }
            ConfigSaver.Request(cfg);
        }

        // ---- Ownership transfer --------------------------------------
        // Where the meters are OURS, ND's own boxes are parked out of sight.

        /// <summary>Where the meters are ours and the HUD is running -- ND's keep their data, not their pixels.</summary>
        public static bool OursReplaceNd =>
            Plugin.Enabled.Value && Plugin.Meters.Value == MeterStyle.DemigodPanel
            && Ui.UiHost.MetersAvailable;

        private static GameObject _parking;
        private static Transform _home;

        /// <summary>
        /// Parks ND's own boxes while ours replace them and brings them back otherwise;
        /// run again after each build so a rebuild cannot put them back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ApplyVisibility()
        {
            bool park = OursReplaceNd;
            Park(CustomUI.EnergyMeterRect, park);
            Park(CustomUI.MinionMeterRect, park);
            Park(CustomUI.NeckMeterRect, park);
            Park(CustomUI.WolfMeterRect, park);
        }

        private static void Park(RectTransform rt, bool park)
        {
            if (rt == null) return;
            // A box counts as parked only while its parent is the parking object.
            bool isParked = _parking != null && rt.parent == _parking.transform;
            if (park && !isParked)
            {
                if (_parking == null)
                {
                    _parking = new GameObject("DemigodPanel_ParkedNdMeters", typeof(RectTransform));
                    _parking.SetActive(false);   // inactive holds its children inactive
                    // The parking object shares the box's first parent, so brought-back boxes have
                    // a place to return to.
                    _parking.transform.SetParent(rt.parent, false);
                }
                // Only the last parked box's parent is remembered, so all boxes are assumed to
                // share one parent.
                _home = rt.parent;
                rt.SetParent(_parking.transform, false);
            }
            else if (!park && isParked)
            {
                // Back to where it came from, or else the parking object's own parent.
                Transform home = _home != null ? _home : _parking.transform.parent;
                // worldPositionStays false keeps the anchored position, so the box returns to
                // where it was.
                rt.SetParent(home, false);
            }
        }

        /// <summary>The player's summoned wolf, or null if theirs is not up.</summary>
        public static AbilityWolf ActiveWolf(Player player)
            => player != null && Helper.TryGetDemigodAbility<AbilityWolf>(player, out AbilityWolf a) && a.IsActive && a.WolfCharacter != null ? a : null;

        public static AbilityMinions Minions(Player player)
            => player != null && Helper.TryGetDemigodAbility<AbilityMinions>(player, out AbilityMinions a) ? a : null;

        public static AbilityNeck Necks(Player player)
            => player != null && Helper.TryGetDemigodAbility<AbilityNeck>(player, out AbilityNeck a) && a.AnyAliveNecks() ? a : null;

        private static RectTransform Shown(RectTransform rt)
            => rt != null && rt.gameObject.activeInHierarchy ? rt : null;

        private static void Place(RectTransform rt, Vector2 anchored)
        {
            // Only written on a change, to avoid dirtying the layout every frame.
            if (rt != null && rt.anchoredPosition != anchored) rt.anchoredPosition = anchored;
        }

        private static void Bind()
        {
            // Set before the lookup, so a failed bind is not retried and does not log again.
            if (_bound) return;
            _bound = true;
            try
            {
                _energyPosition = AccessTools.Field(typeof(CustomUI), "EnergyMeterPosition")?.GetValue(null) as ConfigEntry<Vector2>;
                _petPosition = AccessTools.Field(typeof(CustomUI), "PetHealthMeterPosition")?.GetValue(null) as ConfigEntry<Vector2>;
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Could not bind Norse Demigods' meter positions: " + e.Message); }

            if (_energyPosition == null || _petPosition == null)
                Plugin.Log.LogWarning("Norse Demigods' meter position settings were not found (new ND version?). "
                                      + "Its meters can't be moved from the HUD.");
        }
    }

    /// <summary>Keeps ND's own meters out of the way while ours are the ones on screen.</summary>
    [HarmonyPatch]
    internal static class NdMeterVisibility
    {
        [HarmonyPostfix, HarmonyPatch(typeof(CustomUI), nameof(CustomUI.BuildMeters))]
        private static void AfterBuild()
        {
            // A headless server has no HUD to hide.
            if (Jotunn.Managers.GUIManager.IsHeadless()) return;
            // ND's BuildMeters can re-create or re-parent the boxes, so parking is applied again
            // after every build.
            try { NdMeters.ApplyVisibility(); }
            catch (System.Exception e) { Plugin.Log.LogWarning("Could not hide Norse Demigods' meters: " + e.Message); }
        }
    }
}
