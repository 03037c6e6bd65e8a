using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace DemigodPanel
{
    /// <summary>
    /// Waits for any config write another thread is still making before the network manager
    /// starts or is destroyed, so a save in flight is finished at those points.
    /// </summary>
    [HarmonyPatch]
    internal static class ConfigSaveFence
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(ZNet), "Start");
            yield return AccessTools.Method(typeof(ZNet), "OnDestroy");
        }

        /// <summary>
        /// Runs ahead of other prefixes, so their work on these methods does not overlap a save
        /// still running.
        /// </summary>
        [HarmonyPriority(HarmonyLib.Priority.First)]
        private static void Prefix() => ConfigSaver.WaitForWrite();
    }
}
