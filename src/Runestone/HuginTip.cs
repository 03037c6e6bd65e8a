using System;
using HarmonyLib;
using DemigodPanel.Ui;
using DemigodPanel.Nd;
using static DemigodPanel.Diagnostics.Perf;

namespace DemigodPanel.Runestone
{
    // The tutorial hint NorseDemigods shows under the name "NorseDemigods". While the panel
    // is enabled and available, its text is replaced with one naming the panel key; otherwise
    // the original text is put back.
    [HarmonyPatch]
    internal static class HuginTip
    {
        private const string TutorialName = "NorseDemigods";

        private static string _original;
        private static string _ours;
        private static readonly Guard Hook = new("Hugin tip", true, false);

        // Rewrites the hint text before Tutorial.ShowText shows it.
        [HarmonyPrefix, HarmonyPatch(typeof(Tutorial), "ShowText")]
        private static void Rewrite(Tutorial __instance, string name)
        {
            // Only this one hint is touched, and only while the hook's guard is Ready.
            if (name != TutorialName || __instance == null || __instance.m_texts == null) return;
            if (!Hook.Ready) return;
            long t = Begin();
            long m = BeginMem();
            try
            {
                if (Plugin.Enabled.Value && UiHost.Available)
                {
                    // Built on every showing so a changed panel key appears the next time.
                    _ours = OurText();
                    SetAll(__instance, _ours);
                }
                else if (_original != null)
                {
                    // The original is known only after SetAll has seen the hint once.
                    SetAll(__instance, _original);
                }
            }
            catch (Exception ex)
            {
                Hook.Fail(ex);
            }

            End(Scope.NdHook, t, m);
        }

        // Tutorial is a shared asset; puts the original hint text back.
        public static void Restore()
        {
            if (_original != null && Tutorial.instance != null && Tutorial.instance.m_texts != null)
                SetAll(Tutorial.instance, _original);
        }

        private static void SetAll(Tutorial tutorial, string text)
        {
            foreach (var t in tutorial.m_texts)
            {
                if (t == null || t.m_name != TutorialName) continue;
                // The first text that is not ours is kept as the original; skipping our text stops
                // a rewritten hint being saved as the original.
                if (_original == null && t.m_text != _ours) _original = t.m_text;
                t.m_text = text;
            }
        }

        private static string OurText()
        {
            return Loc.F("$dgp_hugin_text",
                Loc.KeyHint(AbilityView.Label(Plugin.PanelKey.Value)));
        }
    }
}
