using HarmonyLib;
using NorseDemigods;
using UnityEngine;

namespace DemigodPanel.Nd
{
    /// <summary>
    /// Harmony postfixes answering "has the demigod presentation changed?" The
    /// panel reads this to know when to rebuild the cached ability list.
    /// </summary>
    [HarmonyPatch]
    internal static class NdEvents
    {
        /// <summary>
        /// Every hook checks that this guard is ready first, and a hook that throws reports its
        /// failure to it.
        /// </summary>
        private static readonly Guard Hooks = new Guard("God change hooks", true, false);

        public static int Version { get; private set; }

        // The frame of the last change; Pending stays true into the next frame.
        private static int _changedFrame = -1;

        /// <summary>
        /// True in the frame a change is marked and the frame after it.
        /// </summary>
        public static bool Pending => _changedFrame >= 0 && Time.frameCount - _changedFrame < 2;
        public static int ConfigVersion { get; private set; }

        public static void MarkConfigChanged() => ConfigVersion++;

        public static void MarkChanged()
        {
            _changedFrame = Time.frameCount;
            Version++;
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Demigod), nameof(Demigod.GiveDemigodDefaultAbilities))]
        private static void AbilitiesGiven(Demigod __0)
        {
            // A postfix, so it runs after ND has given the abilities. Exceptions are caught so
            // they never reach ND's call.
            if (__0 == null || !Hooks.Ready) return;
            long b = Diagnostics.Perf.Begin();
            long bm = Diagnostics.Perf.BeginMem();
            try { OnAbilitiesGiven(__0); }
            catch (System.Exception e) { Hooks.Fail(e); }
            Diagnostics.Perf.End(Diagnostics.Perf.Scope.NdHook, b, bm);
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Demigod), nameof(Demigod.RevokeDemigod))]
        private static void Revoked(Player __0)
        {
            // Only the local player's revocation counts.
            if (__0 != null && __0 == Player.m_localPlayer) MarkChanged();
        }

        // Kept out of line, so ND's members are only resolved when the hook runs.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnAbilitiesGiven(Demigod demigod)
        {
            if (demigod.Owner != null && demigod.Owner == Player.m_localPlayer) MarkChanged();
        }

        // What the popup's own text depends on: which god, and how many infusions.
        private static object _seenGod;
        private static int _seenInfusions;
        private static int _seenVersion = -1;

        public static void Observe(object god, int infusions)
        {
            // While a hook-driven change is pending, observations are dropped. This keeps one
            // change from counting twice.
            if (Pending) return;   // an authoritative MarkChanged is already on its way

            // A different god counts as a change only if no hook has already raised Version since
            // the last look. If the god stays the same, only a change in the infusion count does.
            if (!ReferenceEquals(god, _seenGod) && _seenVersion == Version) MarkChanged();
            else if (ReferenceEquals(god, _seenGod) && infusions != _seenInfusions) MarkChanged();

            _seenGod = god;
            _seenVersion = Version;
            _seenInfusions = infusions;
        }
    }
}
