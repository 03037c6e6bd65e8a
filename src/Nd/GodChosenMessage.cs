using System.Collections.Generic;
using DemigodPanel.Diagnostics;
using DemigodPanel.Ui;
using HarmonyLib;
using Jotunn.Managers;
using NorseDemigods;

namespace DemigodPanel.Nd
{
  // ND's GiveDemigodDefaultAbilities shows a tutorial message, so its text is set in a prefix, before
  // ND shows it. While the panel is enabled its text points at the panel instead, for English and the
  // selected language, remembering what each held before so it can be put back.
  [HarmonyPatch]
  internal static class GodChosenMessage
  {
    private const string Token = "tutorial_message";
    private static readonly Guard Hook = new Guard("God chosen message", true, false);

    [HarmonyPrefix, HarmonyPatch(typeof(Demigod), nameof(Demigod.GiveDemigodDefaultAbilities))]
    private static void BeforeAbilities(Demigod __0)
    {
      if (__0 == null || GUIManager.IsHeadless() || !Hook.Ready)
        return;
      long begin = Perf.Begin();
      long mem = Perf.BeginMem();
      try
      {
        if (Plugin.Enabled.Value && !UiHost.Available)
          Restore();
        else if (Plugin.Enabled.Value)
          SetMessage(__0);
        else
          Restore();
      }
      catch (System.Exception e)
      {
        Hook.Fail(e);
        Restore();
      }
      Perf.End(Perf.Scope.NdHook, begin, mem);
    }

    private static readonly Dictionary<string, string> Originals = new Dictionary<string, string>();

    // Puts back the text each language held before; a language that held none loses the entry.
    public static void Restore()
    {
      if (Originals.Count == 0)
        return;
      try
      {
        RestoreOriginals();
      }
      catch (System.Exception e)
      {
        Plugin.Log.LogDebug("God chosen message not restored: " + e.Message);
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void SetMessage(Demigod demigod)
    {
      if (demigod.Owner != Player.m_localPlayer)
        return;
      string text = Loc.F("$dgp_god_chosen", NdBridge.GodDisplayName(demigod.DemigodName),
        Loc.KeyHint(AbilityView.Label(Plugin.PanelKey.Value)));
      Set("English", text);
      // The selected language gets the same text, so a translation of its own does not keep the old hint.
      string current = Localization.instance != null ? Localization.instance.GetSelectedLanguage() : null;
      if (!string.IsNullOrEmpty(current) && current != "English")
        Set(current, text);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void Set(string language, string text)
    {
      var loc = NorseDemigods.NorseDemigods.Localization;
      if (!Originals.ContainsKey(language))
      {
        Dictionary<string, string> translations = loc.GetTranslations(ref language);
        string previous;
        translations.TryGetValue(Token, out previous);
        Originals[language] = previous;
      }
      string token = Token;
      loc.AddTranslation(ref language, ref token, text);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void RestoreOriginals()
    {
      var loc = NorseDemigods.NorseDemigods.Localization;
      foreach (KeyValuePair<string, string> pair in Originals)
      {
        string language = pair.Key;
        if (pair.Value != null)
        {
          string token = Token;
          loc.AddTranslation(ref language, ref token, pair.Value);
        }
        else if (loc.GetTranslations(ref language) is IDictionary<string, string> translations)
        {
          translations.Remove(Token);
        }
      }
      Originals.Clear();
    }
  }
}
