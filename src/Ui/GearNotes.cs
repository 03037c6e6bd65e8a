/*
 * Builds the rich-text gear advice for a god into a caller's StringBuilder. GearNotes reads the
 * player's worn heavy armour, set status effects or current weapon, passes them with the god's
 * GodGear to GearRules, and draws each outcome as a coloured line with a tick, cross, bullet or
 * arrow mark. GearText renders localised tokens through the NumberSheet for the class page,
 * splitting each line at '|' to dim its tail, and Ranked lists the guide's tiers. The static lists
 * Names and Kinds are shared buffers, cleared at the start of each use and refilled within a
 * single call.
 */
using System.Collections.Generic;
using System.Text;
using DemigodPanel.Logic;
using NorseDemigods;
using UnityEngine;

namespace DemigodPanel.Ui
{
  // Personal armour and weapon notes from GearRules in src/Logic/GodGear.cs, drawn in the panel's own colours.
  internal static class GearNotes
  {
    /// <summary>
    /// Hex strings without a leading '#'; every writer prepends "&lt;color=#" itself.
    /// </summary>
    private static readonly string Green = UiKit.Hex(new Color(0.62f, 0.86f, 0.50f));
    private static readonly string Amber = "ff9f5a";
    private static readonly string Grey = NumberStyle.Muted;
    private static readonly string Ice = UiKit.Hex(UiKit.Ice);

    /// <summary>
    /// Holds the localised names of the heavy pieces found by the latest HeavyPieces call; Armor
    /// reads it later in the same call.
    /// </summary>
    private static readonly List<string> Names = new List<string>(3);

    // Names the heavy armour worn but returns the count Norse Demigods itself tests, and warns once
    // if the two ever stop agreeing.
    private static bool _countWarned;

    private static int HeavyPieces(Player player, List<string> names)
    {
      names.Clear();
      Add(player.m_helmetItem, names);
      Add(player.m_chestItem, names);
      Add(player.m_legItem, names);

      // found comes from each slot's movement modifier through GearIds.IsHeavy. If helmet and
      // chest are heavy but the mod reports 3, the warning is logged once, 3 is returned, and
      // Names still lists two pieces.
      int found = names.Count;
      int counted = Helper.PlayerWearingHeavyArmorCount(player);

      if (found != counted && !_countWarned)
      {
        _countWarned = true;
        Plugin.Log.LogWarning(
          $"Heavy armor count differs from Norse Demigods' ({found} vs {counted}); the armor note may name the wrong pieces.");
      }

      return counted;
    }

    private static void Add(ItemDrop.ItemData item, List<string> names)
    {
      if (item == null || !GearIds.IsHeavy(item.m_shared.m_movementModifier)) return;
      names.Add(Loc.T(item.m_shared.m_name));
    }

    private static string Mark(char c, string fallback) => UiFonts.Glyph(c, fallback);

    /// <summary>
    /// Three layouts: with a glyph, a coloured glyph then the text, bold and coloured for a
    /// headline; with no glyph and not a headline, the whole text in colour; with no glyph as a
    /// headline, just the bold coloured text.
    /// </summary>
    private static void Line(StringBuilder sb, string colour, string glyph, string text, bool headline)
    {
      if (glyph.Length > 0)
        sb.Append("<color=#").Append(colour).Append('>').Append(glyph).Append("</color> ");
      else if (!headline)
      {
        sb.Append("<color=#").Append(colour).Append('>').Append(text).Append("</color>\n");
        return;
      }

      if (headline)
        sb.Append("<color=#").Append(colour).Append("><b>").Append(text).Append("</b></color>");
      else
        sb.Append(text);

      sb.Append('\n');
    }

    public static void Armor(StringBuilder sb, Player player, string godKey, string godName, NumberSheet sheet)
    {
      // An unknown god writes nothing, not even the indent tags.
      GodGear gear = Nd.KitCheck.GearOf(godKey);
      if (gear == null) return;

      sb.Append("<indent=3%>");

      // A god with no armour rules gets one green headline and no state probing.
      if (gear.Armor.Length == 0)
      {
        Line(sb, Green, Mark('✔', "+"), Loc.F("$dgp_gear_armor_free", godName), headline: true);
        sb.Append("</indent>\n");
        return;
      }

      SEMan man = player.GetSEMan();

      ArmorState state = new ArmorState
      {
        Heavy = HeavyPieces(player, Names),
        FenrisSet = man.HaveStatusEffect(Cache.s_statusEffectFenringArmor),
        BerserkerSet = man.HaveStatusEffect(Cache.s_statusEffectBerserkerArmor),
      };

      IReadOnlyList<ArmorOutcome> outcomes = GearRules.Armor(gear, state);

      // Only inactive outcomes raise these flags; any need other than NoHeavy or TwoHeavy counts
      // as a set vow.
      bool heavyBan = false, setVow = false, tooLight = false;

      foreach (ArmorOutcome o in outcomes)
      {
        if (o.Active) continue;

        switch (o.Rule.Need)
        {
          case ArmorNeed.NoHeavy: heavyBan = true; break;
          case ArmorNeed.TwoHeavy: tooLight = true; break;
          default: setVow = true; break;
        }
      }

      // The ban headline appears whenever the gear has any NoHeavy rule, green when met and amber
      // when broken.
      bool hasBan = false;
      foreach (ArmorOutcome o in outcomes) hasBan |= o.Rule.Need == ArmorNeed.NoHeavy;

      if (hasBan)
      {
        Line(sb,
          heavyBan ? Amber : Green,
          heavyBan ? Mark('✖', "x") : Mark('✔', "+"),
          Loc.T(heavyBan ? "$dgp_gear_armor_off" : "$dgp_gear_armor_on"),
          headline: true);
      }

      foreach (ArmorOutcome o in outcomes)
      {
        string text = sheet.Render(Loc.T(o.Rule.Line));
        if (text.Length == 0) continue;

        // An unmet Always rule is drawn as an amber cross; unmet conditional rules only get a grey
        // bullet.
        bool optional = o.Rule.Need != ArmorNeed.Always;

        if (o.Active) Line(sb, Green, Mark('✔', "+"), text, headline: false);
        else if (optional) Line(sb, Grey, Mark('•', "-"), text, headline: false);
        else Line(sb, Amber, Mark('✖', "x"), text, headline: false);
      }

      if (heavyBan && Names.Count > 0)
        Line(sb, Ice, Mark('→', ">"), Loc.F("$dgp_gear_swap_heavy", string.Join(", ", Names)), headline: false);
      else if (tooLight)
      {
        // TwoHeavy asks for two pieces: wearing none gives over = 2 and the plural token, wearing
        // one gives the singular token.
        int over = 2 - state.Heavy;
        Line(sb, Ice, Mark('→', ">"), over == 1 ? Loc.T("$dgp_gear_more_heavy_one") : Loc.F("$dgp_gear_more_heavy", over), headline: false);
      }

      // The set hint is skipped when either armour set's status effect is already present.
      if (setVow && !state.FenrisSet && !state.BerserkerSet)
        Line(sb, Ice, Mark('→', ">"), Loc.T("$dgp_gear_set"), headline: false);

      sb.Append("</indent>\n");
    }

    private static readonly List<string> Kinds = new List<string>(4);

    public static void Weapon(StringBuilder sb, Player player, string godKey, string godName, NumberSheet sheet)
    {
      GodGear gear = Nd.KitCheck.GearOf(godKey);
      if (gear == null) return;

      WeaponProbe probe = Probe(player);
      bool flying = player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings);
      WeaponVerdict v = GearRules.Weapon(gear, probe, flying);

      sb.Append("<indent=3%>");

      // Headline precedence: favoured weapon, then partial gains, then bare hands, then no gain at
      // all.
      if (v.Favoured) Headline(sb, Green, Loc.F("$dgp_gear_weapon_best", godName));
      else if (v.Gets.Count > 0) Headline(sb, Amber, Loc.F("$dgp_gear_weapon_part", godName));
      else if (probe.Bare) Headline(sb, Grey, Loc.T("$dgp_gear_bare_none"));
      else Headline(sb, Amber, Loc.F("$dgp_gear_weapon_none", godName));

      // Gains fall back to the rule's Line when it has no Tip; a null Tip on the other two lists
      // writes nothing, since TipLines returns on a null token.
      foreach (WeaponRule r in v.Gets) GearText.TipLines(sb, sheet, r.Tip ?? r.Line, cost: false, null);
      foreach (WeaponRule r in v.Conditional) GearText.TipLines(sb, sheet, r.Tip, cost: false, null);
      foreach (WeaponRule r in v.Trades) GearText.TipLines(sb, sheet, r.Tip, cost: true, null);

      if (!v.Favoured && v.Missing.Count > 0)
      {
        // Weapon kinds are deduplicated by their localised word, keeping first-seen order.
        Kinds.Clear();
        foreach (WeaponRule r in v.Missing)
        {
          string word = Loc.T(r.Kind);
          if (!Kinds.Contains(word)) Kinds.Add(word);
        }

        sb.Append("<color=#").Append(Ice).Append('>').Append(Loc.F("$dgp_gear_try", godName, Join(Kinds))).Append("</color>\n");
      }

      sb.Append("</indent>\n");
    }

    private static void Headline(StringBuilder sb, string colour, string text)
      => sb.Append("<color=#").Append(colour).Append("><b>").Append(text).Append("</b></color>\n");

    /// <summary>
    /// With no current weapon the probe is bare-handed Unarmed; otherwise Bare holds only when the
    /// item is the very unarmed item data object.
    /// </summary>
    private static WeaponProbe Probe(Player player)
    {
      ItemDrop.ItemData item = player.GetCurrentWeapon();
      ItemDrop.ItemData bare = player.m_unarmedWeapon != null ? player.m_unarmedWeapon.m_itemData : null;

      if (item == null) return new WeaponProbe { Skill = (int)Skills.SkillType.Unarmed, Bare = true, HandsFull = player.m_leftItem != null };

      ItemDrop.ItemData.SharedData shared = item.m_shared;

      WeaponProbe p = new WeaponProbe
      {
        Skill = (int)shared.m_skillType,
        ItemType = (int)shared.m_itemType,
        Himminafl = shared.m_name == "$item_atgeir_himminafl",
        Bare = item == bare,
        HandsFull = player.m_leftItem != null,
      };

      if (p.Skill == (int)Skills.SkillType.ElementalMagic)
      {
        HitData.DamageTypes d = shared.m_damages;
        float blockable = d.GetTotalBlockableDamage();
        // A frost staff is an elemental weapon with at least three quarters of its blockable
        // damage as frost: 40 blockable with 30 frost gives 30 >= 30, so true.
        p.FrostStaff = blockable > 0f && d.m_frost >= blockable * 0.75f;
      }

      return p;
    }

    /// <summary>
    /// Needs at least one part, which the caller ensures by checking Missing first; ["axe", "mace",
    /// "spear"] becomes "axe, mace" + or-token + "spear".
    /// </summary>
    private static string Join(List<string> parts)
    {
      if (parts.Count == 1) return parts[0];

      // “A, B or C”
      string or = Loc.T("$dgp_gear_or");
      return string.Join(", ", parts.GetRange(0, parts.Count - 1)) + or + parts[parts.Count - 1];
    }
  }

  // The same rules laid out for the class page, each as a plain sentence: what you get, and what a
  // choice costs. The personalised verdict lives in GearNotes above.
  internal static class GearText
  {
    /// <summary>
    /// Public so GearNotes' cost lines and the ranked cost tier share one colour.
    /// </summary>
    public const string CostHex = "FF8A6A";

    private static readonly string MutedHex = UiKit.Hex(UiKit.Muted);
    private static readonly string GoldHex = UiKit.Hex(UiKit.Gold);
    private static readonly string GoodHex = UiKit.Hex(new Color(0.62f, 0.86f, 0.50f));

    // One line per line of the rendered token; text after a '|' is dimmed, and a cost is drawn in
    // its own colour.
    public static void TipLines(StringBuilder sb, NumberSheet sheet, string token, bool minus = false) => TipLines(sb, sheet, token, cost: minus, null);

    /// <summary>
    /// A null prefix appends nothing, so each line starts bare. "Faster swings|while flying"
    /// becomes "Faster swings" followed by "while flying" in the muted colour; only the first '|'
    /// splits.
    /// </summary>
    public static void TipLines(StringBuilder sb, NumberSheet sheet, string token, bool cost, string prefix = null)
    {
      if (token == null) return;

      string body = sheet.Render(Loc.T(token));
      if (body.Length == 0) return;

      foreach (string line in body.Split('\n'))
      {
        if (line.Length == 0) continue;

        int split = line.IndexOf('|');
        string text = split < 0 ? line : line.Substring(0, split);

        sb.Append(prefix);
        if (cost) sb.Append("<color=#").Append(CostHex).Append('>').Append(text).Append("</color>");
        else sb.Append(text);

        if (split >= 0)
          sb.Append(" <color=#").Append(MutedHex).Append('>').Append(line.Substring(split + 1)).Append("</color>");

        sb.Append('\n');
      }
    }

    private static readonly List<string> Names = new List<string>(12);

    /// <summary>
    /// Tiers are written best, good, conditional, then costs, each rule on a single line; noSpeed
    /// goes straight to GearGuide.
    /// </summary>
    public static string Ranked(string godKey, NumberSheet sheet, bool noSpeed = false)
    {
      GodGear gear = Nd.KitCheck.GearOf(godKey);
      if (gear == null) return string.Empty;

      GearGuideResult r = GearGuide.For(gear, noSpeed);
      StringBuilder sb = new StringBuilder(1024);

      Rank(sb, sheet, r.Best, "$dgp_rank_best", GoldHex);
      Rank(sb, sheet, r.Good, "$dgp_rank_good", GoodHex);
      Rank(sb, sheet, r.When, "$dgp_rank_when", MutedHex);
      Rank(sb, sheet, r.Costs, "$dgp_rank_cost", CostHex);

      if (r.NoBonus.Count > 0)
      {
        Names.Clear();
        foreach (string token in r.NoBonus) Names.Add(Loc.T(token));
        sb.Append("<color=#").Append(MutedHex).Append('>').Append(Loc.F("$dgp_rank_none", Join(Names))).Append("</color>\n");
      }

      return sb.ToString();
    }

    private static void Rank(StringBuilder sb, NumberSheet sheet, List<WeaponRule> rules, string label, string hex)
    {
      foreach (WeaponRule rule in rules)
      {
        // Rules whose rendered text is empty are dropped, and embedded newlines are flattened to
        // spaces so each rule keeps one row.
        string body = sheet.Render(Loc.T(rule.Line));
        if (body.Length == 0) continue;

        sb.Append("<color=#").Append(hex).Append("><b>").Append(Loc.T(label)).Append("</b></color>  ")
          .Append(body.Replace('\n', ' ')).Append('\n');
      }
    }

    /// <summary>
    /// Same as GearNotes' join but with the "and" token; it is only reached with a non-empty
    /// NoBonus list.
    /// </summary>
    public static string Join(List<string> parts)
    {
      if (parts.Count == 1) return parts[0];
      return string.Join(", ", parts.GetRange(0, parts.Count - 1)) + Loc.T("$dgp_gear_and") + parts[parts.Count - 1];
    }
  }
}
