using System.Collections.Generic;
using DemigodPanel.Logic;
using DemigodPanel.Nd;
using UnityEngine;

namespace DemigodPanel.Ui;

// How the sheet marks its numbers.
//
// Fixed figures are set in amber; figures that scale are set in teal and carry a link
// whose tooltip explains them. Element words wear the elements' own colours.
internal static class NumberStyle
{
    public static readonly string Fixed = UiKit.Hex(new Color(0.95f, 0.82f, 0.55f));
    public static readonly string Scaling = UiKit.Hex(new Color(0.42f, 0.86f, 0.80f));
    // White: a scaling figure that changed between two builds of the sheet.
    public static readonly string Pulse = UiKit.Hex(Color.white);
    public static readonly string Infused = UiKit.Hex(UiKit.Ice);
    public static readonly string Muted = UiKit.Hex(UiKit.Muted);

    // The element's localised name, coloured when the element is a known one.
    public static string Element(string id, bool capital)
    {
        string name = Loc.T("$dgp_el_" + id);
        // An empty name is left as it is instead of being capitalised.
        if (capital && name.Length > 0)
            name = char.ToUpperInvariant(name[0]) + name.Substring(1);
        // An unknown element comes back as its plain name.
        if (ElementColours.Canonical(id) == null) return name;
        return "<color=#" + ElementColours.HexOf(id) + ">" + name + "</color>";
    }

    public static string Tint(string text) => ElementWords.Tint(text);

}

// A sheet's values, filled in as markup.
internal sealed class NumberSheet
{
    // What ended up marked, in template order. A link payload is the index into this list,
    // and the detail is built when someone asks.
    private readonly List<Placeholder> _found = new List<Placeholder>();
    // The numbers as they last stood, by the number's name. Kept across builds so a
    // changed value can be pulsed.
    private readonly Dictionary<string, string> _lastValues = new Dictionary<string, string>();
    private HashSet<string> _pulsing;

    public ValueContext Context;

    public bool Plain;

    // The cap level and the trophy of the next tier, when the player is capped.
    public int CapLevel;
    public string CapTrophy;

    // Was a scaling figure marked on this sheet.
    public bool AnyScaling { get; private set; }

    // The player being read.
    public Player Player { get; private set; }

    // The level this sheet is built for; for another god, the level after switching.
    public void SetPlayer(Player player, bool asOtherGod = false)
    {
        Player = player;
        float level = NdBridge.Level(player);
        // Only with a current god does another god's sheet use the level it would have after
        // switching.
        if (asOtherGod && NdBridge.GodOf(player) != null)
        {
            NdBridge.AfterSwitch(player, out int after, out _);
            level = after;
        }
        // The level is floored; infusion never counts for another god's sheet.
        Context = new ValueContext(Mathf.Floor(level),
            player != null ? NdBridge.SkillLevel(player, Skills.SkillType.Unarmed) : 0f,
            !asOtherGod && NdBridge.AbilitiesInfused(player))
        {
            Mods = NdBridge.Factors(player),
        };
        CapState cap = NdBridge.Cap(player, level);
        // 0 means the player is not capped.
        CapLevel = cap.Capped ? cap.Cap : 0;
        // A negative next tier means there is no trophy to name.
        CapTrophy = cap.Capped && cap.NextTier >= 0 ? NdBridge.TrophyName(cap.NextTier) : null;
    }

    public void Begin()
    {
        // _lastValues survives Begin, so values carry over between builds for pulse comparison.
        _found.Clear();
        AnyScaling = false;
    }

    public string Render(string template)
    {
        return CardTemplate.Render(template, NdSettings.Instance, Context, Markup, _found);
    }

    // Builds the sheet, then, if any scaling value changed since the last build, builds it
    // again with those values pulsed.
    public string BuildWithPulse(System.Func<string> build, out string pulsed)
    {
        // Taken before building, because the build writes _lastValues through Markup.
        Dictionary<string, string> before = new Dictionary<string, string>(_lastValues);
        string current = build();

        _pulsing = null;
        // Only names seen in an earlier build can pulse; on the first build, or for a new name,
        // nothing pulses.
        foreach (KeyValuePair<string, string> kv in _lastValues)
            if (before.TryGetValue(kv.Key, out string was) && was != kv.Value)
                (_pulsing ?? (_pulsing = new HashSet<string>())).Add(kv.Key);

        pulsed = null;
        if (_pulsing != null)
        {
            pulsed = build();
            // Cleared so later builds use the normal tint.
            _pulsing = null;
        }
        return current;
    }

    public void ForgetValues() => _lastValues.Clear();

    // What a link says when hovered: the boost line, and for scaling figures the breakdown.
    public string Detail(string linkId)
    {
        // A payload looks like "v3"; anything else, or an index outside the current list, yields
        // null.
        if (linkId == null || linkId.Length < 2 || linkId[0] != 'v'
            || !int.TryParse(linkId.Substring(1), out int index) || index < 0 || index >= _found.Count)
            return null;
        Placeholder p = _found[index];

        string boosted = BoostLine(p);
        if (!p.Scales) return boosted;

        var text = new CardTemplate.DetailText
        {
            Now = Loc.T("$dgp_value_now"), Next = Loc.T("$dgp_value_next"),
            AtMax = Loc.T("$dgp_value_max"), Capped = Loc.T("$dgp_value_capped"), Boosted = boosted,
        };
        return CardTemplate.Detail(p.Id, p.Unit, NdSettings.Instance, Context, text,
                                   CapLevel, CapTrophy);
    }

    // What each boost adds to the value, as one line; null when nothing is adding.
    string BoostLine(Placeholder p)
    {
        // Boosts is a set of flags; zero means no boost line.
        if (p.Boosts == 0) return null;
        var labels = new List<string>();
        foreach (Boost boost in BoostOrder)
            if ((p.Boosts & boost) != 0)
            {
                double pct = Context.Mods.PercentOf(boost, p.Kinds);
                switch (boost)
                {
                    case Boost.LiquidFrost:
                        labels.Add(Loc.T("$item_infusedliquidfrost") + " " + NumberFormat.Format(pct, Unit.PlusPercent));
                        break;
                    case Boost.MorgenHeart:
                        labels.Add(Loc.T("$item_infusedmorgenheart") + " " + NumberFormat.Format(pct, Unit.PlusPercent));
                        break;
                    default:
                        // Names beginning with Server lose that prefix, so ServerJump looks up
                        // "$dgp_boost_jump".
                        labels.Add(Loc.F("$dgp_boost_" + boost.ToString().Substring("Server".Length).ToLowerInvariant(),
                            NumberFormat.Format(pct, Unit.Percent)));
                        break;
                }
            }
        return labels.Count == 0 ? null : Loc.F("$dgp_value_boosted", string.Join(", ", labels));
    }

    // Display order for boost lines.
    static readonly Boost[] BoostOrder =
    {
        Boost.LiquidFrost, Boost.MorgenHeart,
        Boost.ServerDamage, Boost.ServerHealing, Boost.ServerAttackSpeed,
        Boost.ServerJump, Boost.ServerMovement,
    };

    string Markup(Placeholder p)
    {
        if (p.IsTag) return Tag(p.Id);
        // Plain mode marks everything as fixed and adds no links.
        if (Plain || (!p.Scales && p.Boosts == 0))
            return "<color=#" + NumberStyle.Fixed + "><b>" + p.Text + "</b></color>";
        // A fixed figure with a boost still gets a link, so its boost line can be hovered; the
        // index is _found.Count - 1, so the placeholder must already be in _found when Markup
        // runs.
        if (!p.Scales)
            return "<link=\"v" + (_found.Count - 1) + "\"><color=#" + NumberStyle.Fixed + "><b>" + p.Text + "</b></color></link>";
        AnyScaling = true;
        // Only scaling figures are recorded, so only they can pulse.
        _lastValues[p.Id] = p.Text;
        string tint = _pulsing != null && _pulsing.Contains(p.Id) ? NumberStyle.Pulse : NumberStyle.Scaling;
        return "<link=\"v" + (_found.Count - 1) + "\"><color=#" + tint + "><b>" + p.Text + "</b>"
             + "<size=70%>" + UiFonts.Up + "</size></color></link>";
    }

    // The set effect's display name, or its id without the prefix when it has none.
    static string SetName(string effect)
    {
        StatusEffect s = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(effect.GetStableHashCode()) : null;
        // Falls back to the id without its prefix when there is no database, no such effect, or no
        // name.
        return s != null && !string.IsNullOrEmpty(s.m_name) ? Loc.T(s.m_name) : effect.Replace("SetEffect_", string.Empty);
    }

    static string Tag(string id)
    {
        if (id == "@infused")
            return "<size=80%><color=#" + NumberStyle.Infused + ">" + Loc.T("$dgp_tag_infused") + "</color></size>";
        if (id.StartsWith("@el:")) return NumberStyle.Element(id.Substring(4), false);
        if (id.StartsWith("@El:")) return NumberStyle.Element(id.Substring(4), true);
        if (id.StartsWith("@item:"))
        {
            // Only a "$"-prefixed key needs localising; anything else is already display text.
            string key = id.Substring(6);
            return key.StartsWith("$") ? Loc.T(key) : key;
        }
        if (id.StartsWith("@set:")) return SetName(id.Substring(5));
        // An unknown tag renders as nothing.
        return string.Empty;
    }

}
