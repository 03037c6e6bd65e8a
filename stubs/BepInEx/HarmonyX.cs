// Stand-in for the two HarmonyX calls (the Harmony that ships with BepInEx 5) that Plugin makes and Lib.Harmony
// lacks, handed on to Lib.Harmony: PatchAll(Type) patches one [HarmonyPatch] class, UnpatchSelf removes this id's patches.
using System;

namespace HarmonyLib
{
    public static class HarmonyX
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();

        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
