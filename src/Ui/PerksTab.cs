/*
 * Builds and refreshes a six-topic tab about the current god: a topic list on the left, a detail
 * card in the middle and a figure column on the right. Build creates the rows and wires their
 * hover, leave and click handlers; Rebuild stores the god and drops the cached stamp. Refresh
 * reads the local player's level, energy, regen and infusion state and turns every input into a
 * stamp tuple. When the stamp equals the last one it returns early; otherwise it rewrites the row
 * summaries, recolors the rows and renders the page for the hovered topic, or for the selected
 * topic when nothing is hovered. Rebuild and Refresh use the rows, card and figure that Build
 * creates, so Build has to run first.
 */
using System;
using System.Text;
using DemigodPanel.Logic;
using DemigodPanel.Nd;
using NorseDemigods;
using NorseDemigods.Attributes;
using NorseDemigods.StatusEffects;
using UnityEngine;
using UnityEngine.UI;

namespace DemigodPanel.Ui
{
    /// <summary>
    /// One god's full character. The left column holds the topics — passive numbers, wearing
    /// heavy armor, weaknesses, traits, Infusions, growth — and the right column explains whichever
    /// one the player selected, in the same plain words the ability pages use.
    ///
    /// Every number here is read from the mod's own code and from the player's current state, so
    /// the panel shows what the game actually applies rather than copying the configuration
    /// files.
    /// </summary>
    internal sealed class PerksTab : PanelTab
    {
        /// <summary>
        /// Each value doubles as an index: SetSummary reads _summaries[(int)topic], and Topics
        /// lists the values in this same 0..5 order, so renumbering or reordering them would
        /// mislabel rows.
        /// </summary>
        private enum Topic
        {
            Vitals = 0,
            Armor = 1,
            Resist = 2,
            Traits = 3,
            Infusions = 4,
            Growth = 5,
        }

        /// <summary>
        /// Display order of the rows. Row i gets Topics[i] and tokens[i] in Build, and _hovered is
        /// an index into this array, not a Topic value.
        /// </summary>
        private static readonly Topic[] Topics =
        {
            Topic.Vitals, Topic.Armor, Topic.Resist, Topic.Traits, Topic.Infusions, Topic.Growth
        };

        /// <summary>
        /// One static builder shared by every page method and by the helpers Bullets, Piece and
        /// CapLadder. Each page clears it first and returns its string before another page can run,
        /// so two builds must never interleave.
        /// </summary>
        private static readonly StringBuilder Sb = new StringBuilder(1024);

        /// <summary>
        /// Bound to the player at the start of each repainting Refresh. It is reset with Begin both
        /// before the level lore is counted and again inside the page delegate.
        /// </summary>
        private readonly NumberSheet _sheet = new NumberSheet();
        private readonly Text[] _summaries = new Text[Topics.Length];
        private readonly Image[] _rows = new Image[Topics.Length];
        private readonly HoverHold _hold = new HoverHold();
        /// <summary>
        /// Index into Topics of the row under the pointer, or -1 when no row is hovered.
        /// </summary>
        private int _hovered = -1;
        /// <summary>
        /// Whole level seen at the last repaint, or -1 before the first one. It is compared in
        /// Refresh to detect a level-up.
        /// </summary>
        private int _pulseLevel = -1;
        private Topic _pulseTopic;
        private Topic _topic;
        private DetailsCard _details;
        private FigureView _figure;
        private Demigod _god;
        /// <summary>
        /// Inputs of the last repaint. The nested gear and feet tuples keep the element count per
        /// tuple manageable, and tuple Equals still compares every nested element.
        /// </summary>
        private (int tab, int hovered, int level, int raw, int acc, int energy, int max, int regen,
                 (bool infused, int loadout, int eaten, int catalog, int config, int mask) gear,
                 (int unarmed, int trophies, int status) feet) _stamp;
        /// <summary>
        /// False means _stamp holds nothing valid, so the next Refresh repaints no matter what the
        /// stamp contains.
        /// </summary>
        private bool _stamped;

        public override void Tick()
        {
            // Once the hover hold runs out, clear the highlight the pointer left behind.
            if (_hold.Expired() && _hovered >= 0)
            {
                _hovered = -1;
                // _hovered is part of the stamp, so this Refresh cannot take the early return and
                // really repaints.
                Refresh();
            }
        }

        public override void Hidden()
        {
            // Drops the hover without repainting. Because _hovered is in the stamp, the next
            // Refresh after the tab shows again sees a different stamp and repaints without a
            // highlight.
            _hold.Enter();
            _hovered = -1;
        }

        // ---------------------------------------------------------------- build

        public override void Build(DemigodPanelView view, RectTransform root)
        {
            // Background behind the topic list. Rows are 74 apart and 68 tall starting at 202, so
            // row 5 spans 572 to 640 and the basics button sits below it at 656.
            UiKit.Inset(root, "LeftBg", 30f, 190f, 430f, 520f);
            // Parallel to Topics, and the same keys TitleOf uses for the detail card title.
            string[] tokens =
            {
                "$dgp_perk_vitals", "$dgp_perk_armor", "$dgp_perk_resist",
                "$dgp_perk_traits", "$dgp_perk_infusions", "$dgp_perk_growth"
            };

            for (int i = 0; i < Topics.Length; i++)
            {
                // A copy for the delegates. A for-loop variable is shared across iterations, so
                // capturing i directly would leave every handler seeing 6 and indexing past the
                // end of Topics.
                int index = i;
                RectTransform row = UiKit.Box(root, "Topic" + i, 40f, 202f + i * 74f, 410f, 68f);
                // Row background. Its color is reassigned on every repainting Refresh to show
                // whether the row is selected, hovered or plain.
                _rows[i] = row.gameObject.AddComponent<Image>();
                _rows[i].sprite = UiKit.White;
                _rows[i].color = UiKit.Row;

                UiKit.Text(row, Loc.T(tokens[i]), 19, UiKit.Orange, TextAnchor.UpperLeft,
                    14f, 10f, 382f, 26f, true, false, false);
                // Starts empty and is filled by SetSummary on the first Refresh that repaints.
                _summaries[i] = UiKit.Text(row, string.Empty, 14, UiKit.Muted, TextAnchor.UpperLeft,
                    14f, 40f, 382f, 30f, false, false, false);

                // Entering marks the hover and repaints at once. Leaving only ends the hold if
                // this row is still the hovered one, so the highlight stays until Tick sees the
                // hold expire. A click changes the selected topic itself.
                UiKit.Hover(row.gameObject,
                    delegate { _hold.Enter(); _hovered = index; Refresh(); },
                    delegate { if (_hovered == index) _hold.Exit(); },
                    delegate { _topic = Topics[index]; Refresh(); });
            }

            UiKit.Button(root, Loc.T("$dgp_basics_link"), 40f, 656f, 410f, 42f,
                view.ShowBasics);

            // Middle column. Every repaint passes the page text, title and number sheet to it.
            _details = new DetailsCard(root, 475f, 190f, 520f, 520f);
            // Deliberately alone on its own column, apart from the list of topics.
            _figure = new FigureView(root, 1010f, 190f, 360f, 520f);
        }

        public override void Rebuild(Demigod god)
        {
            // May be null; Refresh then returns before touching the god.
            _god = god;
            // The number cache belongs to one god's wording; forget it rather than letting the
            // next refresh carry this one's percentages across.
            _stamped = false;
            // With a null god the figure gets a null name and an empty display name.
            _figure.Show(god?.DemigodName, god != null ? NdBridge.GodDisplayName(god.DemigodName) : string.Empty);
        }

        public override void Refresh()
        {
            Player player = Player.m_localPlayer;
            // An inactive Root means the tab is not on screen, so nothing is read or painted.
            if (_god == null || player == null || Root == null || !Root.activeInHierarchy) return;

            SE_Demigod status = NdBridge.StatusOf(player);
            // acc is shown in Vitals against XpMath.Requirement(rawLevel), while level is the
            // separate value returned by NdBridge.Level.
            NdBridge.RawSkill(player, out float rawLevel, out float acc);
            float level = NdBridge.Level(player);
            // Shows zero energy when the player has no demigod status effect.
            int energy = status != null ? status.Energy : 0;
            int max = NdBridge.MaxEnergy(player);
            float regen = NdBridge.EnergyRegenPeriod(player);
            bool infused = NdBridge.AbilitiesInfused(player);

            // This runs on hover, clicks, and the hover-clear in Tick. Skip the rebuild when
            // nothing on screen can differ.
            var stamp = Stamp(player, level, rawLevel, acc, energy, max, regen, infused);
            if (_stamped && stamp.Equals(_stamp)) return;
            _stamp = stamp;
            _stamped = true;

            // Runs before the sheet is set up because the resist summary does not use it.
            ResistSummary(player, out string strong, out string weak);
            int infusions = CountInfusions();

            // SetPlayer comes before any Render, so rendered numbers are this player's. The Begin
            // that follows prepares a render used only for counting growth lines.
            _sheet.SetPlayer(player, false);
            _sheet.Begin();
            // Missing lore renders as an empty string and counts as zero lines.
            int levelLines = CountXpLines(_sheet.Render(Texts.LevelLore(_god.DemigodName) ?? string.Empty));
            int traits = _god.DefaultAttributes?.Count ?? 0;

            // One plain line under each heading, matching the per-ability row summaries.
            SetSummary(PerksTab.Topic.Vitals, Loc.F("$dgp_sum_vitals", energy, max,
                regen > 0f ? Loc.F("$dgp_every_s", NumberFormat.Digits(regen)) : Loc.T("$dgp_regen_off")));
            SetSummary(PerksTab.Topic.Armor, Loc.F("$dgp_sum_armor", Helper.PlayerWearingHeavyArmorCount(player)));
            SetSummary(PerksTab.Topic.Resist, Loc.F("$dgp_sum_resist", strong, weak));
            // Exactly one trait gets the singular wording; zero and every other count use the
            // counted form.
            SetSummary(PerksTab.Topic.Traits, traits == 1 ? Loc.T("$dgp_sum_traits_one") : Loc.F("$dgp_sum_traits", traits));
            SetSummary(PerksTab.Topic.Infusions, Loc.F("$dgp_sum_infusions", infusions,
                Loc.T(infused ? "$dgp_godinfusion_active" : "$dgp_godinfusion_notyet")));
            SetSummary(PerksTab.Topic.Growth, levelLines == 1 ? Loc.T("$dgp_sum_growth_one") : Loc.F("$dgp_sum_growth", levelLines));

            // Highlight the one being viewed; the hovered row only overlays for as long as the
            // pointer rests there.
            for (int i = 0; i < Topics.Length; i++)
            {
                // Selection wins over hover, so hovering the selected row keeps the selected
                // color.
                _rows[i].color = Topics[i] == _topic ? UiKit.RowSelected
                    : i == _hovered ? UiKit.RowHover : UiKit.Row;
            }

            // Hovering previews a topic without changing _topic, and the page falls back to the
            // selection as soon as _hovered returns to -1.
            Topic topic = _hovered >= 0 ? Topics[_hovered] : _topic;
            string title = TitleOf(topic);
            int levelFloor = Mathf.FloorToInt(level);

            // Only a level gained while the same topic stays on screen counts as a change.
            bool changed = topic == _pulseTopic && _pulseLevel >= 0 && levelFloor > _pulseLevel;
            // For example, with Growth on screen at level 12 and a later Refresh at level 13,
            // changed is true and the rising text is passed on. If the pointer moved to Armor in
            // the same Refresh, changed is false and the sheet's remembered values are dropped.
            if (!changed) _sheet.ForgetValues();
            _pulseTopic = topic;
            _pulseLevel = levelFloor;
            // The page is built inside this delegate. Its Begin resets the sheet, because the
            // earlier Begin was spent on the level-lore count.
            string text = _sheet.BuildWithPulse(delegate
            {
                _sheet.Begin();
                switch (topic)
                {
                    case PerksTab.Topic.Vitals: return Vitals(player, level, rawLevel, acc, energy, max, regen);
                    case PerksTab.Topic.Armor: return Armor(player);
                    case PerksTab.Topic.Resist: return Resist(player);
                    case PerksTab.Topic.Traits: return Traits(level);
                    case PerksTab.Topic.Infusions: return Infusions(player);
                    // Growth and any unexpected value both land here.
                    default: return Growth(player, rawLevel);
                }
            }, out string rising);
            // Rising text is only handed on for a genuine level-up; otherwise null is passed.
            _details.Show(topic, null, title, NdBridge.GodDisplayName(_god.DemigodName), text, _sheet,
                changed ? rising : null, false);
        }

        // ---------------------------------------------------------------- the dubbing cache

        /// <summary>
        /// Everything that could change what this tab writes. A stamp that compares equal
        /// proves the dubbed page, the rows' summaries and the highlight would all come out
        /// the same, because every one of them is a function of the same inputs.
        /// </summary>
        private (int tab, int hovered, int level, int raw, int acc, int energy, int max, int regen,
                 (bool infused, int loadout, int eaten, int catalog, int config, int mask) gear,
                 (int unarmed, int trophies, int status) feet)
            Stamp(Player player, float level, float rawLevel, float acc, int energy, int max, float regen,
                  bool infused)
        {
            // Floats are quantized so tiny drifts do not force repaints. Level 12.501 and 12.509
            // both stamp as 1250, and regen 2.04 gives 20 while 2.06 gives 21. Dynamic attribute
            // count, trophy count and Unarmed skill feed the infusion, cap and weapon text.
            return ((int)_topic, _hovered,
                Mathf.FloorToInt(level * 100f), Mathf.FloorToInt(rawLevel), Mathf.FloorToInt(acc),
                energy, max,
                Mathf.RoundToInt(regen * 10f),   // a tenth of a second can change the words
                (infused, AbilitiesTab.GearStamp(player),
                 _god.DynamicAttributes?.Count ?? 0,
                 NdEvents.Version, NdEvents.ConfigVersion, AbilitiesTab.ActiveMask(_god)),
                (Mathf.FloorToInt(NdBridge.SkillLevel(player, Skills.SkillType.Unarmed)),
                 player.m_trophies.Count,
                 StatusStamp(player)));
        }

        /// <summary>
        /// A hash of the active status effects, cooldowns left out.
        ///
        /// Name hashes rather than object identities, so an effect that re-applies with a new
        /// instance hashes the same and does not force a repaint.
        /// </summary>
        private static int StatusStamp(Player player)
        {
            // The seed-17, multiply-by-31 scheme depends on order, so the same effects in a
            // different order hash differently. With no counted effects the result is 17, and
            // overflow wraps silently in the default unchecked context.
            int h = 17;
            foreach (StatusEffect effect in player.GetSEMan().GetStatusEffects())
            {
                // Null entries are skipped as well as cooldowns.
                if (effect == null || effect is SE_Ability_Cooldown) continue;
                h = h * 31 + effect.NameHash();
            }
            return h;
        }

        private void SetSummary(Topic topic, string text)
        {
            Text label = _summaries[(int)topic];
            // Tinted before comparing, because the label stores tinted text and an untinted
            // comparison would never match.
            text = NumberStyle.Tint(text);
            // Only assigns when the text actually differs.
            if (label.text != text) label.text = text;
        }

        private static string TitleOf(Topic topic)
        {
            switch (topic)
            {
                case Topic.Vitals: return Loc.T("$dgp_perk_vitals");
                case Topic.Armor: return Loc.T("$dgp_perk_armor");
                case Topic.Resist: return Loc.T("$dgp_perk_resist");
                case Topic.Traits: return Loc.T("$dgp_perk_traits");
                case Topic.Infusions: return Loc.T("$dgp_perk_infusions");
                default: return Loc.T("$dgp_perk_growth");
            }
        }

        // ---------------------------------------------------------------- pages

        private string Vitals(Player player, float level, float rawLevel, float acc, int energy, int max, float regen)
        {
            Sb.Clear();
            Sb.Append(Texts.Header(Loc.T("$dgp_vitals_level"))).Append('\n');
            Sb.Append(Mathf.FloorToInt(level)).Append('\n');
            // At or above XpMath.MaxLevel there is no next requirement, so the XP line is left
            // out. The percentage is floored, so 0.437 shows as 43%.
            if (rawLevel < XpMath.MaxLevel)
            {
                Sb.Append(Loc.T("$dgp_vitals_xp")).Append(": ")
                  .Append(Loc.F("$dgp_xp", Mathf.FloorToInt(acc), Mathf.CeilToInt(XpMath.Requirement(rawLevel))))
                  .Append(" (").Append(Mathf.FloorToInt(XpMath.Percent(rawLevel, acc) * 100f)).Append("%)\n");
            }

            int fromLevel = NdBridge.EnergyFromLevel(level);
            bool belted = player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectInfusedBeltStrength);
            int belt = belted ? Configs.InfusedMegingjordIncreasedEnergy.Value : 0;
            // Energy not explained by level or belt, clamped at zero. For example, max 150 with
            // 120 from level and a 20 belt gives 10; max 110 with 120 from level gives 0 and hides
            // the bonus line.
            int other = Mathf.Max(0, max - fromLevel - belt);

            Sb.Append('\n').Append(Texts.Header(Loc.T("$dgp_vitals_energy"))).Append('\n');
            Sb.Append(Loc.F("$dgp_vitals_energy_now", energy, max)).Append('\n');
            // The from-level line is always written, rendered through the sheet so its numbers
            // come from the player.
            Sb.Append(UiFonts.Glyph('•', "-")).Append(' ').Append(_sheet.Render(Loc.T("$dgp_vitals_energy_from_level"))).Append('\n');
            if (belt > 0)
            {
                Sb.Append(UiFonts.Glyph('•', "-")).Append(' ').Append(Loc.F("$dgp_megingjord", belt)).Append('\n');
            }
            if (other > 0)
            {
                Sb.Append(UiFonts.Glyph('•', "-")).Append(' ').Append(Loc.F("$dgp_vitals_energy_bonus", other)).Append('\n');
            }

            // A regen period of zero or below reads as regeneration being off.
            Sb.Append('\n').Append(regen > 0f
                ? Loc.F("$dgp_vitals_regen", NumberFormat.Digits(regen))
                : Loc.T("$dgp_vitals_regen_off"));
            return Sb.ToString();
        }

        private string Armor(Player player)
        {
            Sb.Clear();
            string god = _god.DemigodName;
            string godName = NdBridge.GodDisplayName(god);

            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            ItemDrop.ItemData unarmed = player.m_unarmedWeapon != null ? player.m_unarmedWeapon.m_itemData : null;
            // The built-in unarmed item counts as an empty hand, like having no weapon at all.
            string held = weapon == null || weapon == unarmed ? Loc.T("$dgp_unarmed") : Loc.T(weapon.m_shared.m_name);
            Sb.Append(Texts.Header(Loc.T("$dgp_weapon_hand"))).Append('\n');
            Sb.Append(UiFonts.Glyph('•', "-")).Append(' ').Append(held).Append('\n');
            // GearNotes appends straight into the shared builder, after the held-weapon bullet.
            GearNotes.Weapon(Sb, player, god, godName, _sheet);

            Sb.Append('\n');
            Sb.Append(Texts.Header(Loc.T("$dgp_armor_now"))).Append('\n');
            Piece("$dgp_slot_helmet", player.m_helmetItem);
            Piece("$dgp_slot_chest", player.m_chestItem);
            Piece("$dgp_slot_legs", player.m_legItem);
            GearNotes.Armor(Sb, player, god, godName, _sheet);

            // The general armor rule is printed in a smaller size under the worn pieces.
            Sb.Append("<size=13>").Append(Loc.T("$dgp_armor_rule")).Append("</size>\n\n");

            // The loadout section appears only when the god has loadout lore.
            string dress = Texts.Lore(god, "loadout");
            if (dress != null)
            {
                Sb.Append(Texts.Header(Loc.T("$dgp_loadout"))).Append('\n');
                Bullets(_sheet.Render(dress));
                Sb.Append('\n');
            }

            // Whether the electric wings effect is active is passed into the weapon ranking.
            bool storm = player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings);
            string weapons = GearText.Ranked(god, _sheet, storm);
            string weaponNotes = Texts.Lore(god, "weapons_notes");
            // The guide is skipped when there are neither ranked weapons nor notes.
            bool hasGuide = weapons.Length > 0 || weaponNotes != null;
            if (hasGuide)
            {
                Sb.Append(Texts.Header(Loc.F("$dgp_weapon_guide", godName))).Append('\n');
                Sb.Append("<color=#").Append(UiKit.Hex(UiKit.Muted)).Append('>')
                    .Append(Loc.T("$dgp_weapon_guide_intro")).Append("</color>\n");
                Bullets(weapons);
                if (weaponNotes != null) Bullets(_sheet.Render(weaponNotes));
                Sb.Append('\n');
            }

            string armorKind = Texts.Lore(god, "armor_kind");
            string armor = Texts.Lore(god, "armor");
            // Both lore entries are needed: armorKind becomes the suffix of the heading token and
            // armor supplies the bullets.
            if (armorKind != null && armor != null)
            {
                Sb.Append(Texts.Header(Loc.T("$dgp_armor_guide"))).Append('\n');
                Sb.Append("<b>").Append(Loc.T("$dgp_armor_kind_" + armorKind)).Append("</b>\n");
                Bullets(_sheet.Render(armor));
            }
            return Sb.ToString();
        }

        /// <summary>
        /// A rendered block as panel bullets.
        /// </summary>
        private static void Bullets(string rendered)
        {
            // Blank lines are dropped. The method writes into the shared builder, so it is only
            // called in the middle of a page build.
            foreach (string part in rendered.Split('\n'))
            {
                if (part.Length > 0) Sb.Append(UiFonts.Glyph('•', "-")).Append(' ').Append(part).Append('\n');
            }
        }

        /// <summary>
        /// One worn piece: name and weight class.
        /// </summary>
        private static void Piece(string slotToken, ItemDrop.ItemData item)
        {
            Sb.Append(UiFonts.Glyph('•', "-")).Append(' ').Append(Loc.T(slotToken)).Append(": ");
            if (item == null)
            {
                Sb.Append(Loc.T("$dgp_armor_empty")).Append('\n');
                return;
            }

            // Weight class comes from the item's movement modifier, shown orange for heavy and
            // blue for light.
            bool heavy = GearIds.IsHeavy(item.m_shared.m_movementModifier);
            Sb.Append(Loc.T(item.m_shared.m_name)).Append("  <color=#")
              .Append(heavy ? "ff9f5a" : "9fd8ff").Append('>')
              .Append(Loc.T(heavy ? "$dgp_armor_heavy" : "$dgp_armor_light"))
              .Append("</color>\n");
        }

        /// <summary>
        /// The wearer's real multipliers.
        /// </summary>
        private static HitData.DamageModifiers FinalModifiers(Player player)
        {
            try
            {
                // If the lookup throws, a fresh modifiers value is returned instead, so a failure
                // does not break the summary or the page.
                return player.GetDamageModifiers(null);
            }
            catch (Exception)
            {
                return new HitData.DamageModifiers();
            }
        }

        /// <summary>
        /// The damage types, each with its accessor. Shared by the totals line and the detail
        /// page so the two can never drift apart.
        /// </summary>
        private static readonly (string name, Func<HitData.DamageModifiers, HitData.DamageModifier> pick)[] DamageTypes =
        {
            ("blunt", m => m.m_blunt), ("slash", m => m.m_slash), ("pierce", m => m.m_pierce),
            ("fire", m => m.m_fire), ("frost", m => m.m_frost), ("lightning", m => m.m_lightning),
            ("poison", m => m.m_poison), ("spirit", m => m.m_spirit)
        };

        private static void ResistSummary(Player player, out string strong, out string weak)
        {
            HitData.DamageModifiers mods = FinalModifiers(player);
            // Two local builders, because the strong and weak lists grow at the same time.
            StringBuilder goodNames = new StringBuilder();
            StringBuilder badNames = new StringBuilder();
            foreach (var t in DamageTypes)
            {
                string token = ModifierToken(t.pick(mods), out bool good);
                if (token == null) continue;
                StringBuilder sink = good ? goodNames : badNames;
                if (sink.Length > 0) sink.Append(", ");
                sink.Append(NumberStyle.Element(t.name, true));
            }
            // An empty list becomes the localized "none" word rather than an empty string.
            strong = goodNames.Length > 0 ? goodNames.ToString() : Loc.T("$dgp_none");
            weak = badNames.Length > 0 ? badNames.ToString() : Loc.T("$dgp_none");
        }

        private static string Resist(Player player)
        {
            Sb.Clear();
            Sb.Append(Loc.T("$dgp_resist_intro")).Append("\n\n");
            HitData.DamageModifiers mods = FinalModifiers(player);
            int shown = 0;
            foreach (var t in DamageTypes)
            {
                string token = ModifierToken(t.pick(mods), out bool good);
                if (token == null) continue;
                shown++;
                Sb.Append(UiFonts.Glyph('•', "-")).Append(' ').Append(NumberStyle.Element(t.name, true)).Append(": <color=#")
                  .Append(good ? "8fe08f" : "ff8a6a").Append('>').Append(Loc.T(token)).Append("</color>\n");
            }
            // Shown when every type returned null, so the page never ends up with only its intro.
            if (shown == 0) Sb.Append(Loc.T("$dgp_resist_none"));
            return Sb.ToString();
        }

        /// <summary>
        /// Sets good to true first, then to false for the weak checks. Normal, Ignore and any other
        /// value return null with good false, and callers skip null.
        /// </summary>
        private static string ModifierToken(HitData.DamageModifier modifier, out bool good)
        {
            good = true;
            switch (modifier)
            {
                case HitData.DamageModifier.Immune: return "$inventory_immune";
                case HitData.DamageModifier.VeryResistant: return "$inventory_veryresistant";
                case HitData.DamageModifier.Resistant: return "$inventory_resistant";
                case HitData.DamageModifier.SlightlyResistant: return "$inventory_slightlyresistant";
            }

            good = false;
            switch (modifier)
            {
                case HitData.DamageModifier.Weak: return "$inventory_weak";
                case HitData.DamageModifier.VeryWeak: return "$inventory_veryweak";
                case HitData.DamageModifier.SlightlyWeak: return "$inventory_slightlyweak";
            }
            return null;
        }

        private string Traits(float level)
        {
            Sb.Clear();
            Sb.Append(Loc.T("$dgp_traits_intro")).Append("\n\n");
            int shown = 0;
            if (_god.DefaultAttributes != null)
            {
                foreach (var attribute in _god.DefaultAttributes.Values)
                {
                    // Falls back to the attribute's own status tooltip; an attribute with neither
                    // text is skipped and not counted.
                    string text = Texts.Ours(attribute, _god.DemigodName, string.Empty, _sheet);
                    if (text == null) text = AbilityView.Safe(attribute.GetStatusTooltip);
                    if (text == null) continue;
                    shown++;
                    Sb.Append("<color=#9fd8ff>").Append(attribute.DisplayName).Append("</color>\n")
                      .Append(text).Append("\n\n");
                }
            }

            if (shown == 0) Sb.Append(Loc.T("$dgp_traits_none"));
            return Sb.ToString();
        }

        /// <summary>
        /// Skips AttributeInfusedAbilities but counts every-god attributes, unlike the Infusions
        /// page, which skips those too.
        /// </summary>
        private int CountInfusions()
        {
            int count = 0;
            if (_god.DynamicAttributes != null)
            {
                foreach (var attribute in _god.DynamicAttributes.Values)
                {
                    if (attribute is AttributeInfusedAbilities) continue;
                    count++;
                }
            }
            return count;
        }

        private string Infusions(Player player)
        {
            Sb.Clear();
            Sb.Append(Texts.Header(Loc.T("$dgp_godinfusion"))).Append('\n');
            // Read again here rather than taken from Refresh, since page methods only receive the
            // player.
            bool infused = NdBridge.AbilitiesInfused(player);
            Sb.Append(Loc.T(infused ? "$dgp_infusion_on" : "$dgp_infusion_off")).Append('\n');
            if (!infused)
            {
                string hint = Texts.InfusionHint(_god.DemigodName);
                if (hint != null) Sb.Append(hint).Append('\n');
            }

            Sb.Append('\n').Append(Texts.Header(Loc.T("$dgp_perk_infusions"))).Append('\n');
            Sb.Append(Loc.T("$dgp_infusions_intro")).Append("\n\n");
            int shown = 0;
            if (_god.DynamicAttributes != null)
            {
                foreach (var attribute in _god.DynamicAttributes.Values)
                {
                    if (attribute is AttributeInfusedAbilities) continue;
                    // Every-god attributes are matched by type name and listed in their own
                    // section below.
                    if (DemigodPanel.Logic.Infusions.IsEveryGod(attribute.GetType().Name)) continue;
                    shown++;
                    Sb.Append("<color=#9fd8ff>" + UiFonts.Glyph('◆', "*") + " ").Append(attribute.DisplayName).Append("</color>");
                    if (attribute is ILevelableAttribute levelable)
                    {
                        Sb.Append("  ").Append(Loc.F("$dgp_infusion_level",
                            levelable.AttributeLevel, levelable.AttributeMaxLevel));
                    }
                    // Tries the status tooltip, then the plain tooltip, then falls back to an
                    // empty line.
                    Sb.Append('\n')
                      .Append(AbilityView.Safe(attribute.GetStatusTooltip) ?? AbilityView.Safe(attribute.GetTooltip) ?? string.Empty)
                      .Append("\n\n");
                }
            }

            // The "none" line appears only when there are no god-specific infusions and no
            // every-god item has been eaten either.
            if (shown == 0 && !AnyEveryGodEaten()) Sb.Append(Loc.T("$dgp_infusions_none"));

            // The every-god section is appended after the list in every case.
            EveryGodInfusions();
            return Sb.ToString();
        }

        /// <summary>
        /// The infusions every god can learn, each marked with whether this god has eaten its
        /// item yet, and a clue while he has not.
        /// </summary>
        private void EveryGodInfusions()
        {
            Sb.Append("\n\n").Append(Texts.Header(Loc.T("$dgp_perk_everygod"))).Append('\n');
            foreach (DemigodPanel.Logic.Infusions.EveryGodItem item in DemigodPanel.Logic.Infusions.EveryGod)
            {
                bool eaten = HasDynamic(item.Attribute);
                Sb.Append("<color=#9fd8ff>" + UiFonts.Glyph('◆', "*") + " ")
                  .Append(Loc.T("$item_" + item.Prefab.ToLowerInvariant())).Append("</color>")
                  .Append("  ").Append(Loc.T(eaten ? "$dgp_every_eaten" : "$dgp_every_notyet")).Append('\n')
                  .Append(_sheet.Render(Loc.T("$dgp_every_" + item.Key))).Append('\n');
                // A clue is offered only for items not yet eaten, and only when one exists.
                if (!eaten)
                {
                    string hint = Texts.EveryGodHint(item);
                    if (hint != null) Sb.Append(Loc.T("$dgp_every_clue")).Append('\n').Append(hint).Append('\n');
                }
                Sb.Append('\n');
            }
        }

        private bool AnyEveryGodEaten()
        {
            foreach (DemigodPanel.Logic.Infusions.EveryGodItem item in DemigodPanel.Logic.Infusions.EveryGod)
            {
                // Returns at the first eaten item; an empty EveryGod list yields false.
                if (HasDynamic(item.Attribute)) return true;
            }
            return false;
        }

        private bool HasDynamic(string attributeTypeName)
        {
            if (_god.DynamicAttributes == null) return false;
            foreach (Type type in _god.DynamicAttributes.Keys)
            {
                // Compares the simple type name only, so the namespace plays no part.
                if (type.Name == attributeTypeName) return true;
            }
            return false;
        }

        private string Growth(Player player, float rawLevel)
        {
            Sb.Clear();
            Sb.Append(Loc.F("$dgp_growth_intro", NdBridge.GodDisplayName(_god.DemigodName))).Append('\n');
            // Same lore render that Refresh counts for the row summary, but here every non-empty
            // line is shown, including those after the fallback line.
            foreach (string part in _sheet.Render(Texts.LevelLore(_god.DemigodName) ?? string.Empty).Split('\n'))
            {
                if (part.Length > 0) Sb.Append(UiFonts.Glyph('•', "-")).Append(' ').Append(part).Append('\n');
            }
            // Only while he is still learning; past 100 there is no next level to quote.
            if (rawLevel < XpMath.MaxLevel)
            {
                Sb.Append('\n').Append(Loc.F("$dgp_growth_next",
                    Mathf.CeilToInt(XpMath.Requirement(rawLevel)))).Append('\n');
            }

            Sb.Append('\n');
            // The cap table is appended after the blank line that separates it from the growth
            // text.
            CapLadder(player);
            return Sb.ToString();
        }

        /// <summary>
        /// Every cap tier, its cap, and which tier the player has reached or reaches next.
        /// </summary>
        private static void CapLadder(Player player)
        {
            Sb.Append(Texts.Header(Loc.T("$dgp_growth_cap_h"))).Append('\n');
            int wholeLevel = Mathf.FloorToInt(NdBridge.Level(player));
            // The tier is looked up from the floored whole level.
            CapState state = NdBridge.Cap(player, wholeLevel);

            // With no cap and no next tier the table collapses to a single line and returns,
            // leaving no trailing newline to trim.
            if (state.Cap <= 0 && state.NextTier < 0)
            {
                Sb.Append(Loc.T("$dgp_growth_nocap"));
                return;
            }

            Sb.Append(Loc.T("$dgp_growth_cap_intro")).Append('\n');
            for (int tier = 0, count = NdBridge.CapTierCount; tier < count; tier++)
            {
                int cap = NdBridge.CapOfTier(tier);
                bool now = tier == state.Tier, next = tier == state.NextTier;
                string color = now ? NumberStyle.Fixed : next ? NumberStyle.Scaling : NumberStyle.Muted;
                // Tier 0 uses the "no tier" word with its first character upper-cased; other tiers
                // are named by their trophy.
                string name = tier == 0 ? Loc.T("$dgp_cap_tier_none") : NdBridge.TrophyName(tier);
                if (tier == 0 && name.Length > 0) name = char.ToUpperInvariant(name[0]) + name.Substring(1);
                string mark = now ? Loc.T("$dgp_basics_cap_now") : next ? Loc.T("$dgp_basics_cap_next") : string.Empty;
                // The pos tags align the cap at 62% and the marker at 76% of the line, and bold
                // marks only the current and next tiers.
                Sb.Append("<color=#").Append(color).Append('>').Append(now || next ? "<b>" : string.Empty)
                    .Append(name).Append("<pos=62%>").Append(cap > 0 ? cap.ToString() : Loc.T("$dgp_no_cap"))
                    .Append("<pos=76%>").Append(mark)
                    .Append(now || next ? "</b>" : string.Empty).Append("</color>\n");
            }
            // Trims the trailing newline of the last row, or of the intro line when there are no
            // tiers.
            Sb.Length--;
        }

        /// <summary>
        /// How many non-empty lines the rendered level text holds before the line that starts
        /// with the no-XP fallback.
        /// </summary>
        private static int CountXpLines(string rendered)
        {
            int count = 0;
            string fallback = Loc.T("$dgp_xp_none_prefix");
            foreach (string part in rendered.Split('\n'))
            {
                // Counting stops at the first line starting with the fallback prefix. For example,
                // lines "a", "", "b", then a fallback line give 2.
                if (part.StartsWith(fallback, StringComparison.Ordinal)) break;
                if (part.Length > 0) count++;
            }
            return count;
        }
    }
}
