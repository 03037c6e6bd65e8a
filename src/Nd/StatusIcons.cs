/*
 * Harmony postfixes on three Norse Demigods methods pass each status effect those methods produce
 * to Swap, which replaces its icon with the one AbilityView gives the ability. Each hook first
 * checks its own Guard, skips headless runs and wraps its work in Perf timing. Any exception is
 * caught and handed to that Guard's Fail. The cooldown hook also hides the effect from the game's
 * status bar when UiHost reports that the panel's bar shows that ability.
 */
using System.Runtime.CompilerServices;
using HarmonyLib;
using Jotunn.Managers;
using NorseDemigods;
using NorseDemigods.Abilities;
using NorseDemigods.StatusEffects;
using UnityEngine;
using Perf = DemigodPanel.Diagnostics.Perf;
using DemigodPanel.Diagnostics;
using DemigodPanel.Ui;

namespace DemigodPanel.Nd;

// Gives the status effects Norse Demigods creates for an ability (its cooldown, the
// wolf form and the per-element shields) the icon the panel uses for that ability, so
// a bar row and its card show the same picture.
internal static class StatusIcons
{
    [HarmonyPatch]
    internal static class WolfHook
    {
        private static readonly Guard Hook = new Guard("Wolf status icon", true, false);

        [HarmonyPostfix]
        [HarmonyPatch(typeof(AbilityWolf), nameof(AbilityWolf.Execute))]
        private static void Postfix(AbilityWolf __instance)
        {
            // Runs after the game's Execute. Perf.End sits after the try, so the timing is
            // recorded even when the swap throws.
            if (__instance == null || !Hook.Ready || GUIManager.IsHeadless()) return;
            var t = Perf.Begin();
            var m = Perf.BeginMem();
            try { SwapWolf(__instance); } catch (System.Exception e) { Hook.Fail(e); }
            Perf.End(Perf.Scope.NdHook, t, m);
        }
    }

    /// <summary>
    /// Kept out of line so that a reference to a Norse Demigods member that no longer resolves
    /// fails when this method is compiled, which happens inside the caller's try, rather than while
    /// the postfix itself is compiled.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void SwapWolf(AbilityWolf wolf) => Swap(wolf.WolfAbilityStatusEffect, wolf);

    [HarmonyPatch]
    internal static class CooldownHook
    {
        private static readonly Guard Hook = new Guard("Cooldown icons", true, false);

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SE_Ability_Cooldown), nameof(SE_Ability_Cooldown.CreateAbilityCooldownStatusEffect))]
        private static void Postfix(DemigodAbility __0, SE_Ability_Cooldown __result)
        {
            if (__result == null || __0 == null || !Hook.Ready) return;
            if (GUIManager.IsHeadless()) return;
            var t = Perf.Begin();
            var m = Perf.BeginMem();
            try
            {
                // The icon is swapped before hiding is decided; both changes act on the same
                // returned effect.
                Swap(__result, __0);
                // Hidden from the game's status bar while the panel's own bar shows
                // this ability.
                __result.m_hidden = UiHost.BarShows(__0);
            }
            catch (System.Exception e) { Hook.Fail(e); }
            Perf.End(Perf.Scope.NdHook, t, m);
        }
    }

    [HarmonyPatch]
    internal static class ShieldHook
    {
        private static readonly Guard Hook = new Guard("Elemental shield status icon", true, false);

        [HarmonyPostfix]
        [HarmonyPatch(typeof(AbilityElementalShield), nameof(AbilityElementalShield.Execute))]
        private static void Postfix(AbilityElementalShield __instance)
        {
            if (__instance == null || !Hook.Ready) return;
            if (GUIManager.IsHeadless()) return;
            var t = Perf.Begin();
            var m = Perf.BeginMem();
            try { SwapShield(__instance); } catch (System.Exception e) { Hook.Fail(e); }
            Perf.End(Perf.Scope.NdHook, t, m);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void SwapShield(AbilityElementalShield shield)
    {
        // Nothing happens when the ability has no shield effect to hand out.
        if (shield.TryGetElementalShieldStatusEffect(out var effect)) Swap(effect, shield);
    }

    private static void Swap(StatusEffect effect, DemigodAbility ability)
    {
        // Skipped while the plugin is switched off, so effects created then keep the icon Norse
        // Demigods gave them.
        if (effect == null || !Plugin.Enabled.Value) return;
        var icon = AbilityView.Icon(ability);
        // A null icon leaves the existing one in place, and the write is skipped when the effect
        // already has the same icon.
        if (icon != null && effect.m_icon != icon) effect.m_icon = icon;
    }
}
