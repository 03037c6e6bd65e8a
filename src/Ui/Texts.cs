/*
 * Builds the Unity rich-text strings (color, bold, size and indent tags) for the panel's ability,
 * trait and god cards and for the slot, energy and XP hover tooltips. Text comes from localisation
 * tokens, and a token counts as absent when the lookup reports it missing or returns the token
 * itself. Text written for a specific god is tried before generic text, and that before the
 * ability's or trait's own tooltip. Numbers come from the ability objects, the player, NdBridge
 * and NdSettings, and lore text goes through a NumberSheet's Render. Five builders share one
 * static StringBuilder, clearing it on entry, while the god card and recipe text use local
 * builders.
 */
using System.Collections.Generic;
using System.Text;
using DemigodPanel.Logic;
using DemigodPanel.Nd;
using NorseDemigods;
using NorseDemigods.Abilities;
using UnityEngine;

namespace DemigodPanel.Ui
{
    /// <summary>
    /// Rich-text strings for the panel's cards and tooltips.
    /// </summary>
    internal static class Texts
    {
        /// <summary>
        /// Shared by AbilityBody, AbilityTooltip, EnergyTooltip, XpTooltip and TraitBody; each
        /// clears it on entry and returns its ToString. AppendAbilityNote writes into it in the
        /// middle of AbilityBody, so none of these builders may be started while another is still
        /// filling it.
        /// </summary>
        private static readonly StringBuilder Sb = new StringBuilder(1024);
        /// <summary>
        /// Used only by AbilityTooltip, which points it at the hovering player and begins it again
        /// on every call.
        /// </summary>
        private static readonly NumberSheet HudSheet = new NumberSheet();
        /// <summary>
        /// Palette colors are turned into hex once, at type initialisation, and spliced into color
        /// tags below.
        /// </summary>
        private static readonly string OrangeHex = UiKit.Hex(UiKit.Orange);
        private static readonly string IceHex = UiKit.Hex(UiKit.Ice);
        private static readonly string GoldHex = UiKit.Hex(UiKit.Gold);
        private static readonly string MutedHex = UiKit.Hex(UiKit.Muted);
        private static readonly string WarnHex = UiKit.Hex(UiKit.Warn);
        /// <summary>
        /// Separate from the sheets callers pass in; ElementLine begins it again on every call.
        /// </summary>
        private static readonly NumberSheet ElementSheet = new NumberSheet();
        /// <summary>
        /// Fixed tints for the strengths marker, the weaknesses marker and riddle text, set here
        /// rather than taken from the UiKit palette.
        /// </summary>
        private static readonly string StrengthHex = UiKit.Hex(new Color(0.56f, 0.82f, 0.42f));
        private static readonly string WeaknessHex = UiKit.Hex(new Color(1f, 0.48f, 0.36f));
        private static readonly string RiddleHex = UiKit.Hex(new Color(0.9f, 0.83f, 0.66f));

        /// <summary>
        /// Runtime type name that TemplateCostLine gives a drain figure of 1 when neither a drain
        /// setting nor a live drain period is found.
        /// </summary>
        private const string HealOverTime = "AbilityHealOverTime";

        public static string Header(string title) => "<color=#" + OrangeHex + "><b>" + title + "</b></color>";

        /// <summary>
        /// Token is "$dgp_god_", the lowercased key, "_" and the field, so key "Kvasir" with field
        /// "role" reads "$dgp_god_kvasir_role"; returns null when the text is absent.
        /// </summary>
        public static string Lore(string godKey, string field)
        {
            var token = "$dgp_god_" + godKey.ToLowerInvariant() + "_" + field;
            var val = Loc.T(token);
            // Both checks are needed, because a lookup that fails may return the token itself
            // rather than a missing marker.
            return Loc.Missing(val) || val == token ? null : val;
        }

        // The level lore without the lines of powers a changed kit no longer has.
        public static string LevelLore(string godKey) => KitText.LevelText(godKey, Lore(godKey, "level"), KitCheck.HasClassOf(godKey));

        /// <summary>
        /// Special abilities add their context after a spaced middle dot; any kind other than
        /// Special or Teleport is labelled as a slot ability.
        /// </summary>
        public static string KindLabel(DemigodAbility ability)
        {
            switch (AbilityView.Kind(ability))
            {
                case AbilityKind.Special:
                    var context = AbilityView.SpecialContext(ability);
                    return context == null
                        ? Loc.T("$dgp_kind_special")
                        : Loc.T("$dgp_kind_special") + "  " + '\u00b7' + "  " + context;
                case AbilityKind.Teleport: return Loc.T("$dgp_kind_teleport");
                default: return Loc.T("$dgp_kind_slot");
            }
        }

        /// <summary>
        /// What an ability asks of you: energy, eitr, cooldown, duration and channelling,
        /// taken from the ability's own getters.
        /// </summary>
        public static string CostLine(DemigodAbility a, Player player = null, bool infused = false)
        {
            // No character yet, so fall back to the configured defaults instead of the live numbers.
            if (player == null) return TemplateCostLine(a);

            // Parts are collected in a fixed order (energy, eitr, cooldown, duration, channel) and
            // joined at the end.
            var parts = new List<string>();
            // A draining ability shows only its drain period, never a pip cost or an energy
            // requirement.
            if (a.DrainsEnergy)
                parts.Add(Loc.F("$dgp_cost_drain", NumberFormat.Digits(a.EnergyDrainPeriod)));
            else
            {
                // An infused AbilityCharm is shown as costing no pips. When the energy needed
                // exceeds the pips spent, both figures show: pips 2 and needs 3 give a cost part
                // and a needs part, while an infused charm needing 1 shows only the needs part.
                var pips = infused && a is AbilityCharm ? 0 : a.EnergyCost;
                var needs = AbilityView.EnergyNeeded(a, infused);
                if (pips > 0) parts.Add(Loc.F("$dgp_cost_energy", pips));
                if (needs > pips) parts.Add(Loc.F("$dgp_cost_energy_needs", needs));
            }

            // Eitr is added whether or not the ability drains energy.
            AddEitr(parts, AbilityView.Eitr(a, player, infused));

            // Cooldown and duration appear only when positive, and both take the infused state
            // into account.
            var cooldown = AbilityView.Cooldown(a, infused);
            if (cooldown > 0f) parts.Add(Loc.F("$dgp_cost_cooldown", NumberFormat.Digits(cooldown)));
            var duration = AbilityView.Duration(a, infused);
            if (duration > 0f) parts.Add(Loc.F("$dgp_cost_duration", NumberFormat.Digits(duration)));
            if (a.IsChanneled) parts.Add(Loc.T("$dgp_cost_channel"));

            // With no parts at all the line reads as free; otherwise parts are joined with a
            // spaced middle dot.
            return parts.Count == 0 ? Loc.T("$dgp_cost_free") : string.Join("  " + '\u00b7' + "  ", parts);
        }

        /// <summary>Adds the eitr cost, with the upper figure when it can take more.</summary>
        private static void AddEitr(List<string> parts, EitrUse eitr)
        {
            // Nothing is added when the ability uses no eitr.
            if (!eitr.Any) return;
            // When the ability can take more than its base amount, the part shows the needed and
            // the most figures together.
            parts.Add(eitr.TakesMore
                ? Loc.F("$dgp_cost_eitr_most", NumberFormat.Digits(eitr.Needed), NumberFormat.Digits(eitr.Most))
                : Loc.F("$dgp_cost_eitr", NumberFormat.Digits(eitr.Needed)));
        }

        /// <summary>The god's element line, or null.</summary>
        public static string ElementLine(string key)
        {
            // Null lore yields null, so callers can drop the line altogether.
            var raw = Lore(key, "element");
            if (raw == null) return null;
            // The sheet is begun before each render so a new element line starts from a clean
            // sheet.
            ElementSheet.Begin();
            return ElementSheet.Render(raw);
        }

        /// <summary>
        /// A spell's or a trait's own description, god-specific first and generic second;
        /// null when there is none, so the caller falls back to upstream's own text.
        /// </summary>
        public static string Ours(object ndObject, string godKey, string suffix, NumberSheet sheet)
        {
            // A changed kit reads the text of the god whose shipped kit has this power, or ND's own.
            if (godKey != null && (godKey = KitCheck.TextGod(ndObject, godKey)) == null) return null;
            // Anything that is not a DemigodAbility is looked up under the trait prefix.
            var kind = ndObject is DemigodAbility ? "$dgp_ab_" : "$dgp_tr_";
            // The runtime type name, not a display name, forms the token, so two subclasses never
            // share text.
            var type = ndObject.GetType().Name;
            // God-specific text is tried first, then generic: for AbilityWolf under god key
            // "Kvasir" with suffix "_infused", the tokens are "$dgp_ab_AbilityWolf_kvasir_infused"
            // and then "$dgp_ab_AbilityWolf_infused".
            var text = (godKey == null ? null : Find(kind + type + "_" + godKey.ToLowerInvariant() + suffix))
                        ?? Find(kind + type + suffix);
            // Ours does not begin the sheet; callers that own one (GodBodyInner, AbilityTooltip)
            // begin it themselves beforehand.
            return text == null ? null : sheet.Render(text);
        }

        /// <summary>
        /// Same absent rule as Lore, but for a token that is already complete.
        /// </summary>
        private static string Find(string token)
        {
            var val = Loc.T(token);
            return Loc.Missing(val) || val == token ? null : val;
        }

        /// <summary>
        /// A spell's cost, taken from its configured defaults rather than its live values,
        /// for when there is no character yet.
        /// </summary>
        private static string TemplateCostLine(DemigodAbility a)
        {
            // Setting keys are the runtime type name followed by a field, such as
            // "AbilityWolf.AbilityCooldown".
            var type = a.GetType().Name;
            var parts = new List<string>();
            var settings = NdSettings.Instance;

            // Only the first matching branch adds an energy part: configured drain above zero,
            // then live drain period, then the heal-over-time type, then configured energy cost
            // above zero, which is truncated so 2.7 shows as 2.
            if (settings.TryGet(type + ".EnergyDrainTimePeriod", out var drain) && drain > 0)
                parts.Add(Loc.F("$dgp_cost_drain", NumberFormat.Digits(drain)));
            else if (a.DrainsEnergy && a.EnergyDrainPeriod > 0)
                parts.Add(Loc.F("$dgp_cost_drain", NumberFormat.Digits(a.EnergyDrainPeriod)));
            else if (type == HealOverTime)
                parts.Add(Loc.F("$dgp_cost_drain", NumberFormat.Digits(1d)));
            else if (settings.TryGet(type + ".AbilityEnergyCost", out var cost) && cost > 0)
                parts.Add(Loc.F("$dgp_cost_energy", (int)cost));

            // Eitr is first read from the ability with no player; the configured eitr cost is used
            // only when that reports none.
            var eitr = AbilityView.Eitr(a, null, false);
            if (!eitr.Any && settings.TryGet(type + ".AbilityEitrCost", out var eitrCost))
                eitr = AbilityView.EitrFromSetting(type, eitrCost, null);
            AddEitr(parts, eitr);

            // Cooldown and duration settings show only when found and above zero.
            if (settings.TryGet(type + ".AbilityCooldown", out var cooldown) && cooldown > 0)
                parts.Add(Loc.F("$dgp_cost_cooldown", NumberFormat.Digits(cooldown)));
            if (settings.TryGet(type + ".AbilityDuration", out var duration) && duration > 0)
                parts.Add(Loc.F("$dgp_cost_duration", NumberFormat.Digits(duration)));

            // Same joining and free rule as CostLine, so both paths read alike.
            return parts.Count == 0 ? Loc.T("$dgp_cost_free") : string.Join("  " + '\u00b7' + "  ", parts);
        }

        /// <summary>The ability card: how to use it, its cost, description, current state and infusion.</summary>
        public static string AbilityBody(DemigodAbility a, Player player, int level, bool infused, NumberSheet sheet)
        {
            // Without a Demigod the key is null, and Ours then looks up only the generic text.
            var godKey = a.Demigod != null ? a.Demigod.DemigodName : null;

            // Sections are appended in order: how to use, cost, description, current state,
            // infusion.
            Sb.Clear();
            Sb.Append(Header(Loc.T("$dgp_how_to_use"))).Append('\n');
            // The key label, then the special context when there is one, on the same line.
            Sb.Append(AbilityView.KeyLabelOf(a));
            var context = AbilityView.SpecialContext(a);
            if (context != null) Sb.Append("  " + '\u00b7' + "  ").Append(context);
            Sb.Append("\n\n");

            Sb.Append(Header(Loc.T("$dgp_cost"))).Append('\n');
            Sb.Append(CostLine(a, player, infused)).Append('\n');
            if (a.IsActive) Sb.Append(Loc.T("$dgp_active_now")).Append('\n');
            // The cooldown status effect is looked up only when there is a player, and its
            // remaining time is rounded up, so 2.1 seconds shows as 3.
            var cooldownSE = player != null
                ? player.GetSEMan().GetStatusEffect(AbilityView.CooldownHash(a))
                : null;
            if (cooldownSE != null)
                Sb.Append(Loc.F("$dgp_cooling", Mathf.CeilToInt(cooldownSE.GetRemaningTime()))).Append('\n');

            // Whether our own text exists also decides whether upstream's status and infused
            // tooltips are used further down.
            var ours = Ours(a, godKey, string.Empty, sheet);
            Sb.Append('\n').Append(Header(Loc.T("$dgp_description"))).Append('\n');
            // Falls back from our text to the ability's tooltip and then to an empty line; Safe
            // wraps the upstream call.
            Sb.Append(ours ?? AbilityView.Safe(() => a.GetTooltip()) ?? string.Empty).Append('\n');
            // The wolf note goes right after the description, written straight into Sb.
            AppendAbilityNote(a);

            // Upstream's status is shown only when the description came from upstream too, so the
            // two texts never mix.
            var status = ours == null ? AbilityView.Safe(() => a.GetStatusTooltip()) : null;
            if (status != null)
                Sb.Append('\n').Append(Header(Loc.F("$dgp_now", level))).Append('\n').Append(status).Append('\n');

            // Our infused text comes first; upstream's infused tooltip is used only when the plain
            // description was also upstream's.
            var infusion = Ours(a, godKey, "_infused", sheet)
                           ?? (ours == null ? AbilityView.Safe(() => a.GetInfusedTooltip()) : null);
            if (infusion != null)
            {
                Sb.Append('\n').Append(Header(Loc.T("$dgp_infusion"))).Append('\n');
                Sb.Append(Loc.T(infused ? "$dgp_infusion_on" : "$dgp_infusion_off")).Append('\n');
                Sb.Append(infusion).Append('\n');
                // The hint on how to unlock infusion is left out once the ability is already
                // infused.
                var hint = infused ? null : InfusionHint(godKey);
                if (hint != null)
                    Sb.Append('\n').Append("<color=#").Append(IceHex).Append("><b>")
                        .Append(Loc.T("$dgp_infusion_clue")).Append("</b></color>\n")
                        .Append(hint).Append('\n');
            }
            return Sb.ToString();
        }

        /// <summary>
        /// The slot hover: key and cost, then our own description where there is one, upstream's otherwise.
        /// </summary>
        public static string AbilityTooltip(DemigodAbility a, Player player)
        {
            // The tooltip is compact: colored key label, cost and state lines, with no section
            // headers.
            Sb.Clear();
            Sb.Append("<color=#").Append(OrangeHex).Append('>').Append(AbilityView.KeyLabelOf(a)).Append("</color>");
            // The infused state is read from the player rather than passed in by the caller.
            Sb.Append("  " + '\u00b7' + "  ").Append(CostLine(a, player, NdBridge.AbilitiesInfused(player))).Append('\n');
            if (a.IsActive) Sb.Append(Loc.T("$dgp_active_now")).Append('\n');
            var cooldownSE = player != null
                ? player.GetSEMan().GetStatusEffect(AbilityView.CooldownHash(a))
                : null;
            if (cooldownSE != null)
                Sb.Append(Loc.F("$dgp_cooling", Mathf.CeilToInt(cooldownSE.GetRemaningTime()))).Append('\n');

            // Who is asking decides whose rank the numbers show.
            HudSheet.SetPlayer(player, false);
            // Begun after SetPlayer so this render uses the hovering player's numbers.
            HudSheet.Begin();
            var over = Ours(a, a.Demigod != null ? a.Demigod.DemigodName : null, string.Empty, HudSheet);
            var desc = over ?? AbilityView.Safe(() => a.GetTooltip());
            if (desc != null) Sb.Append('\n').Append(desc).Append('\n');

            var status = over == null ? AbilityView.Safe(() => a.GetStatusTooltip()) : null;
            if (status != null)
            {
                // The level is floored, so 7.8 shows as 7; AbilityBody instead takes its level
                // from the caller.
                var currentLevel = Mathf.FloorToInt(NdBridge.Level(player));
                Sb.Append('\n').Append("<color=#").Append(OrangeHex).Append('>')
                    .Append(Loc.F("$dgp_now", currentLevel)).Append("</color>\n").Append(status);
            }
            // Trailing newlines are trimmed so the tooltip box ends at its last line of text.
            return Sb.ToString().TrimEnd('\n');
        }

        public static string EnergyTooltip(Player player)
        {
            // With no status the current energy shows as 0.
            var status = NdBridge.StatusOf(player);
            Sb.Clear();
            Sb.Append(Loc.F("$dgp_vitals_energy_now", status != null ? status.Energy : 0, NdBridge.MaxEnergy(player)))
                .Append("\n\n");
            // A period of zero or less shows that regeneration is off instead of a figure.
            var period = NdBridge.EnergyRegenPeriod(player);
            Sb.Append(period > 0f
                    ? Loc.F("$dgp_vitals_regen", NumberFormat.Digits(period))
                    : Loc.T("$dgp_vitals_regen_off"))
                .Append("\n\n");
            Sb.Append(Loc.F("$dgp_vitals_energy_from_level_plain", NdBridge.EnergyFromLevel(NdBridge.Level(player))));
            return Sb.ToString();
        }

        public static string XpTooltip(Player player)
        {
            // Skill and accumulator come from the raw skill, while the level is read on its own.
            NdBridge.RawSkill(player, out var skill, out var accumulator);
            var level = NdBridge.Level(player);
            Sb.Clear();
            Sb.Append("<color=#").Append(OrangeHex).Append('>')
                .Append(Loc.F("$dgp_level", Mathf.FloorToInt(level))).Append("</color>\n");
            // At or above the maximum level the line says so; otherwise the accumulator is floored
            // and the requirement rounded up, so 41.6 of 99.2 shows the figures 41 and 100.
            Sb.Append(skill >= XpMath.MaxLevel
                    ? Loc.T("$dgp_xp_max")
                    : Loc.F("$dgp_xp", Mathf.FloorToInt(accumulator), Mathf.CeilToInt(XpMath.Requirement(skill))))
                .Append("\n\n");
            // The locked flag is not needed here and is discarded.
            Sb.Append(DemigodPanelView.CapLine(player, level, skill, out _));
            return Sb.ToString();
        }

        /// <summary>Notes on abilities whose numbers only show up once the ability is live.</summary>
        private static void AppendAbilityNote(DemigodAbility a)
        {
            // Only AbilityWolf gets a note.
            if (a is AbilityWolf wolf)
            {
                // The damage factor beyond 1 is turned into a percentage: a factor of 1.25 gives
                // 25, and 1.004 rounds to 0, so no note is shown.
                var fed = Mathf.RoundToInt((wolf.GetDamageFactor(false) - 1f) * 100f);
                if (fed > 0)
                    Sb.Append("<color=#").Append(IceHex).Append('>')
                        .Append(Loc.F("$dgp_wolf_fed", fed)).Append("</color>\n");
            }
        }

        /// <summary>A trait's description, with its live status when shown for the current god.</summary>
        public static string TraitBody(DemigodAttribute t, int level, bool live, string godKey, NumberSheet sheet)
        {
            // Upstream's status is added only for a live trait with no text of our own.
            Sb.Clear();
            var over = Ours(t, godKey, string.Empty, sheet);
            Sb.Append(Header(Loc.T("$dgp_description"))).Append('\n');
            Sb.Append(over ?? AbilityView.Safe(() => t.GetTooltip()) ?? string.Empty).Append('\n');
            if (live && over == null)
            {
                var status = AbilityView.Safe(() => t.GetStatusTooltip());
                if (status != null)
                    Sb.Append('\n').Append(Header(Loc.F("$dgp_now", level))).Append('\n')
                        .Append(status).Append('\n');
            }
            return Sb.ToString();
        }

        /// <summary>
        /// The god's card: a line under the name, the playstyle, then element, loadout, weapons,
        /// armor, strengths, weaknesses and the level line, followed by powers, traits and the
        /// infusion hint.
        /// </summary>
        public static string GodBody(GodInfo god, NumberSheet sheet, bool otherGod)
        {
            // Times the card's build and its memory use under the CardRender scope, returning the
            // text unchanged.
            var started = DemigodPanel.Diagnostics.Perf.Begin();
            var startedMem = DemigodPanel.Diagnostics.Perf.BeginMem();
            var text = GodBodyInner(god, sheet, otherGod);
            DemigodPanel.Diagnostics.Perf.End(DemigodPanel.Diagnostics.Perf.Scope.CardRender, started, startedMem);
            return text;
        }

        private static string GodBodyInner(GodInfo god, NumberSheet sheet, bool otherGod)
        {
            var key = god.Key;
            // The sheet is begun once, so every render in this card runs in one pass before
            // AnyScaling and Context are read for the head.
            sheet.Begin();
            // Local builders keep this card apart from the shared Sb.
            var body = new StringBuilder(4096);

            // The role line is set in italics above everything else.
            var role = Lore(key, "role");
            if (role != null) body.Append("<i>").Append(role).Append("</i>\n\n");

            AppendPlaystyle(body, key, sheet);

            // Lore with an armor kind gets the full layout with markers; without one, only four
            // plain sections are written.
            var armorKind = Lore(key, "armor_kind");
            // A bullet glyph with "-" as its fallback.
            var dash = UiFonts.Glyph('•', "-");
            if (armorKind != null)
            {
                // The element section has no marker, so its lines are written as they are.
                Section(body, "$dgp_element", sheet.Render(Lore(key, "element") ?? string.Empty), null, null);
                Section(body, "$dgp_loadout", sheet.Render(Lore(key, "loadout") ?? string.Empty), dash, MutedHex);
                var notes = Lore(key, "weapons_notes");
                // Ranked gear text is followed by any weapon notes, and both go into one section.
                Section(body, "$dgp_weapons", GearText.Ranked(key, sheet, false)
                    + (notes != null ? sheet.Render(notes) : string.Empty), dash, MutedHex);
                // The armor kind is passed as the section's first line, so the armor section shows
                // even when its lore is empty.
                var kindLine = "<color=#" + GoldHex + "><b>" + Loc.T("$dgp_armor_kind_" + armorKind) + "</b></color>";
                Section(body, "$dgp_armor", sheet.Render(Lore(key, "armor") ?? string.Empty), dash, MutedHex, kindLine);
                Section(body, "$dgp_strengths", sheet.Render(Lore(key, "strengths") ?? string.Empty), "+", StrengthHex);
                Section(body, "$dgp_weaknesses", sheet.Render(Lore(key, "weaknesses") ?? string.Empty),
                    UiFonts.Glyph('–', "-"), WeaknessHex);
                // The level line takes the cap too, below the lore's own text.
                Section(body, "$dgp_level_section", AppendCap(sheet.Render(LevelLore(key) ?? string.Empty), sheet),
                    dash, IceHex);
            }
            else
            {
                // Headers come from "$dgp_" and the field, such as "$dgp_armor"; a field with no
                // lore is skipped.
                foreach (var field in new[] { "element", "armor", "strengths", "weaknesses" })
                {
                    var val = Lore(key, field);
                    if (val != null)
                        body.Append(Header(Loc.T("$dgp_" + field))).Append('\n')
                            .Append(sheet.Render(val)).Append("\n\n");
                }
            }

            AppendPowers(body, god, sheet);

            // The head is built separately and put in front of the body at the end.
            var head = new StringBuilder(256);
            // Another god's card states the level it is shown at, truncated to a whole number.
            if (otherGod)
                head.Append("<size=90%><color=#").Append(MutedHex).Append('>')
                    .Append(Loc.F("$dgp_shown_at_level", (int)sheet.Context.Level, god.DisplayName))
                    .Append("</color></size>\n");
            // The toggle's own glyph stands in for the legend, drawn and tinted on the line itself.
            if (sheet.AnyScaling)
                head.Append("<size=90%>").Append(Loc.F("$dgp_legend_scaling",
                        "<color=#" + NumberStyle.Scaling + ">" + UiFonts.Up + "</color><color=#" + MutedHex + ">"))
                    .Append("</color></size>\n");
            // A blank line separates the head from the body only when the head has content.
            if (head.Length > 0) head.Append('\n');

            return head.Append(body).ToString();
        }

        /// <summary>
        /// Appends the cap line to the level lines, tinted as a warning when the god is locked.
        /// </summary>
        private static string AppendCap(string levelLines, NumberSheet sheet)
        {
            // Without a player or an item database, the level lines are returned as they are.
            if (sheet.Player == null || ObjectDB.instance == null) return levelLines;
            var level = (float)sheet.Context.Level;
            // The sheet's level is passed as both the level and the skill value.
            var cap = DemigodPanelView.CapLine(sheet.Player, level, level, out var locked);
            if (string.IsNullOrEmpty(cap)) return levelLines;
            if (locked) cap = "<color=#" + WarnHex + ">" + cap + "</color>";
            // With no level lines, the cap stands alone instead of following an empty line.
            return levelLines.Length > 0 ? levelLines + "\n" + cap : cap;
        }

        private static void Section(StringBuilder sb, string headerToken, string lines, string marker,
            string markerHex, string first = null)
        {
            // Callers always pass non-null lines, so an empty section is skipped unless a first
            // line is given.
            if (string.IsNullOrEmpty(lines) && first == null) return;
            sb.Append(Header(Loc.T(headerToken))).Append('\n');
            if (first != null) sb.Append(first).Append('\n');
            // Empty lines are dropped. With a marker, each line gets a bold tinted marker and its
            // text inside a 1.1em indent, so wrapped text lines up under the first word.
            foreach (var line in lines.Split('\n'))
            {
                if (line.Length == 0) continue;
                if (marker == null) sb.Append(line).Append('\n');
                else sb.Append("<color=#").Append(markerHex).Append("><b>").Append(marker)
                    .Append("</b></color><indent=1.1em>").Append(line).Append("</indent>\n");
            }
            // Each section ends with a blank line.
            sb.Append('\n');
        }

        private static void AppendPowers(StringBuilder body, GodInfo god, NumberSheet sheet)
        {
            // Powers are listed in AbilityView's sorted order, each with its name, key label and
            // description.
            var abilities = AbilityView.Sorted(god.Defaults.DefaultAbilities);
            if (abilities.Count > 0)
            {
                body.Append(Header(Loc.T("$dgp_powers"))).Append('\n');
                foreach (var a in abilities)
                {
                    body.Append("<color=#").Append(IceHex).Append(">").Append(a.DisplayName).Append("</color>")
                        .Append("  <size=85%>(").Append(AbilityView.KeyLabelOf(a)).Append(")</size>\n");
                    // The same text chain as the ability card: ours, then upstream's tooltip, then
                    // empty.
                    body.Append(Ours(a, god.Key, string.Empty, sheet)
                                ?? AbilityView.Safe(() => a.GetTooltip()) ?? string.Empty)
                        .Append("\n\n");
                }
            }

            var traits = god.Defaults.DefaultAttributes;
            // Traits are skipped when the list is null or empty.
            if (traits != null && traits.Count > 0)
            {
                body.Append(Header(Loc.T("$dgp_traits"))).Append('\n');
                foreach (var t in traits)
                {
                    body.Append("<color=#").Append(IceHex).Append(">").Append(t.DisplayName).Append("</color>\n");
                    body.Append(Ours(t, god.Key, string.Empty, sheet)
                                ?? AbilityView.Safe(() => t.GetTooltip()) ?? string.Empty)
                        .Append("\n\n");
                }
            }

            // The god card always tries the hint, unlike AbilityBody, which drops it when infused.
            var hint = InfusionHint(god.Key);
            if (hint != null)
                body.Append(Header(Loc.T("$dgp_infusion_clue"))).Append('\n').Append(hint).Append('\n');
        }

        /// <summary>
        /// What unlocks a god's infusion: the recipe when spoilers are enabled in settings,
        /// the riddle otherwise. Null when there is nothing to add.
        /// </summary>
        public static string InfusionHint(string key)
        {
            // A null or empty key has no hint.
            if (string.IsNullOrEmpty(key)) return null;
            // Lowercased so the "kvasir" check in InfusionRecipe matches whatever casing the
            // caller used.
            key = key.ToLowerInvariant();
            // The recipe is shown only when the spoiler setting exists and is on; if the recipe
            // can't be found, the riddle is used instead.
            if (Plugin.InfusionSpoilers != null && Plugin.InfusionSpoilers.Value)
            {
                var recipe = InfusionRecipe(key);
                if (recipe != null) return recipe;
            }
            // Our riddle lore comes first; otherwise the ND overview text is used, with "§ "
            // removed and trimmed.
            var riddle = Lore(key, "infusion_riddle")
                         ?? NdBridge.NdText("$demigod_" + key + "_overview_ext")?.Replace("§ ", string.Empty).Trim();
            // The riddle is set in italics in the riddle tint.
            return riddle == null ? null : "<color=#" + RiddleHex + "><i>" + riddle + "</i></color>";
        }

        /// <summary>
        /// The same for an Every God item: the recipe when spoilers are enabled and it can be
        /// looked up, the riddle otherwise, null when there is nothing to say.
        /// </summary>
        public static string EveryGodHint(Infusions.EveryGodItem item)
        {
            // Same spoiler rule as InfusionHint, but the recipe is looked up by the item's prefab.
            if (Plugin.InfusionSpoilers != null && Plugin.InfusionSpoilers.Value)
            {
                var recipe = RecipeText(item.Prefab);
                if (recipe != null) return recipe;
            }
            // The riddle token is built from the item key.
            var riddle = Find("$dgp_every_" + item.Key + "_riddle");
            return riddle == null ? null : "<color=#" + RiddleHex + "><i>" + riddle + "</i></color>";
        }

        /// <summary>The enemy to kill for Kvasir, the item's recipe for every other god.</summary>
        private static string InfusionRecipe(string god)
        {
            // Kvasir is infused by killing an enemy, so the hint names that enemy in gold rather
            // than giving a recipe.
            if (god == "kvasir")
            {
                var want = NdBridge.KvasirInfusionEnemy();
                return want == null ? null
                    : Loc.F("$dgp_infuse_kill", "<color=#" + GoldHex + "><b>" + want + "</b></color>");
            }
            // Every other god's infusion item is looked up and shown as a recipe.
            return RecipeText(Infusions.ItemOf(god));
        }

        /// <summary>
        /// The item, its ingredients, the station it is made at and how to use it; null when the
        /// recipe cannot be found.
        /// </summary>
        private static string RecipeText(string prefab)
        {
            // Null when NdBridge can't find the recipe, so callers fall back to the riddle.
            if (!NdBridge.TryInfusionRecipe(prefab, out var item, out var ingredients, out var station,
                    out var minLevel))
                return null;
            var sb = new StringBuilder(256);
            sb.Append("<color=#").Append(GoldHex).Append("><b>").Append(item).Append("</b></color>\n");
            // Each ingredient line reads count, a multiplication sign, then the name, after a
            // bullet.
            foreach (var pair in ingredients)
            {
                var name = pair.Item1;
                var need = pair.Item2;
                sb.Append(UiFonts.Glyph('•', "-")).Append(' ').Append(need).Append(" \u00d7 ").Append(name).Append('\n');
            }
            // The station line includes the minimum level only when that level is above 1.
            if (station != null)
                sb.Append("<color=#").Append(MutedHex).Append('>')
                    .Append(minLevel > 1
                        ? Loc.F("$dgp_infuse_station", station, minLevel)
                        : Loc.F("$dgp_infuse_station_any", station))
                    .Append("</color>\n");
            // The closing line on how to use the item is always added.
            sb.Append("<color=#").Append(MutedHex).Append('>').Append(Loc.T("$dgp_infuse_eat")).Append("</color>");
            return sb.ToString();
        }

        private static void AppendPlaystyle(StringBuilder body, string key, NumberSheet sheet)
        {
            // The whole section is skipped without playstyle lore, even when a role or a fit
            // exists.
            var raw = Lore(key, "playstyle");
            if (raw == null) return;
            body.Append(Header(Loc.T("$dgp_playstyle"))).Append('\n');
            var role = Lore(key, "playstyle_role");
            // An optional role line in bold gold and an optional fit line in muted color come
            // before the rendered playstyle text.
            if (role != null) body.Append("<color=#").Append(GoldHex).Append("><b>").Append(role).Append("</b></color>\n");
            var fit = Lore(key, "playstyle_fit");
            if (fit != null) body.Append("<color=#").Append(MutedHex).Append('>').Append(fit).Append("</color>\n");
            body.Append(sheet.Render(raw)).Append("\n\n");
        }
    }
}
