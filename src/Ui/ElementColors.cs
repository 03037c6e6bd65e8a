using System.Collections.Generic;
using DemigodPanel.Nd;
using UnityEngine;

namespace DemigodPanel.Ui
{
  // The elemental palette tying the HUD's panels to their wells, looked up by the god's name.
  internal static class ElementColors
  {
    private static readonly Dictionary<string, Color> ByGod = new Dictionary<string, Color>
    {
      { "Thor",       new Color(0.45f, 0.75f, 1.00f) },
      { "Fenrir",     new Color(0.60f, 0.88f, 1.00f) },
      { "Ullr",       new Color(0.60f, 0.88f, 1.00f) },
      { "Surtr",      new Color(1.00f, 0.50f, 0.15f) },
      { "Brokkr",     new Color(1.00f, 0.62f, 0.25f) },
      { "Eir",        new Color(1.00f, 0.85f, 0.40f) },
      { "Freyja",     new Color(0.50f, 0.90f, 0.35f) },
      { "Hel",        new Color(0.62f, 0.85f, 0.30f) },
      { "Kvasir",     new Color(0.90f, 0.20f, 0.25f) },
      { "Njord",      new Color(0.25f, 0.80f, 0.80f) },
      { "Hraesvelgr", new Color(0.85f, 0.92f, 1.00f) },
      { "Saiyan",     new Color(0.75f, 0.50f, 1.00f) },
    };

    public static Color Of(string god)
    {
      Color c;
      // An unknown god, or a null name, gets the default pale blue.
      return god != null && ByGod.TryGetValue(god, out c) ? c : new Color(0.6f, 0.85f, 1f);
    }

    // The XP bar keeps its gold.
    public static readonly Color Xp = new Color(0.95f, 0.72f, 0.25f);

    // Ember for a level held at its cap.
    public static readonly Color XpCapped = new Color(0.95f, 0.42f, 0.25f);
  }

  // The readout shared by the panel's class pages and the HUD: level, progress and whether the
  // level is held at its cap. The cap lookup is cached and redone only when the level, the trophy
  // count, the config or the player change.
  internal static class XpReadout
  {
    private static bool _capped;

    private static int _capLevel = -1;
    private static int _capEffective = -1;
    private static int _capTrophies = -1;
    private static int _capConfig = -1;
    private static Player _capPlayer;

    public static void Read(Player player, out int level, out float fraction, out bool capped, out bool atMax)
    {
      NdBridge.RawSkill(player, out float rawLevel, out float rawFactor);

      float now = NdBridge.Level(player);
      level = Mathf.FloorToInt(now);
      // Raw level 100 is full, so the bar reads as complete and the cap check is skipped.
      atMax = rawLevel >= Logic.XpMath.MaxLevel;
      fraction = atMax ? 1f : Logic.XpMath.Percent(rawLevel, rawFactor);

      // A null player counts as zero trophies, so the cache key stays valid.
      int trophies = player != null ? player.m_trophies.Count : 0;

      // NdBridge.Cap is asked again only when one of these keys changes; otherwise the cached
      // answer stands.
      if ((int)rawLevel != _capLevel || level != _capEffective || trophies != _capTrophies
        || NdEvents.ConfigVersion != _capConfig || !ReferenceEquals(player, _capPlayer))
      {
        _capPlayer = player;
        _capLevel = (int)rawLevel;
        _capEffective = level;
        _capTrophies = trophies;
        _capConfig = NdEvents.ConfigVersion;
        // A level already at its maximum is never reported as capped.
        _capped = !atMax && player != null && NdBridge.Cap(player, now).Capped;
      }

      capped = _capped;
    }
  }
}
