/*
 * Adds a section to each item tooltip that describes how the local player's demigod treats that
 * item. A Harmony postfix on GetTooltip filters out unwanted calls, then asks SectionFor for the
 * section text. SectionFor reads player context that is refreshed at most every quarter second,
 * and looks the section up in a four-slot round-robin cache before falling back to Build. Build
 * classifies the item, collects rule lines into a shared StringBuilder and wraps them in a
 * coloured god header. Finish then caches the joined tooltip against the raw text, and all of this
 * state is static and shared by every call.
 */
using System;
using System.Text;
using DemigodPanel.Logic;
using DemigodPanel.Nd;
using HarmonyLib;
using Jotunn.Managers;
using NorseDemigods;

namespace DemigodPanel.Ui
{
    // Appends what the wearer's demigod gets from an item to its inventory tooltip.
    internal static class ItemGodTip
    {
        /// <summary>
        /// Ready gates the postfix, and Fail receives any exception thrown while building.
        /// </summary>
        private static readonly Guard Hook = new Guard("Item tooltips", true, false);
        /// <summary>
        /// Reused by every build; SetPlayer and Begin reset it before each section is written.
        /// </summary>
        private static readonly NumberSheet Sheet = new NumberSheet { Plain = true };
        /// <summary>
        /// Reused by every build, which clears it once for the rule lines and again for the final
        /// section.
        /// </summary>
        private static readonly StringBuilder Sb = new StringBuilder(512);

        private static readonly string Muted = UiKit.Hex(UiKit.Muted);

        /// <summary>
        /// The parallel arrays below form one cache: index i across all of them is a single entry,
        /// and _next names the slot to overwrite next, so the oldest entry is replaced. After five
        /// builds, the fifth sits in slot 0.
        /// </summary>
        private const int Slots = 4;
        private static readonly object[] KeyItem = new object[Slots];
        private static readonly object[] KeyGod = new object[Slots];
        private static readonly int[] KeyConfig = new int[Slots];
        private static readonly int[] KeyGodVersion = new int[Slots];
        private static readonly int[] KeyLevel = new int[Slots];
        private static readonly int[] KeyFlags = new int[Slots];
        private static readonly string[] KeyLanguage = new string[Slots];
        private static readonly string[] Section = new string[Slots];
        private static int _next;

        // The player's context is read once and reused for a short while.
        private const float ContextSeconds = 0.25f;
        /// <summary>
        /// Starts below any unscaledTime, so the first call always reads fresh context.
        /// </summary>
        private static float _contextUntil = -1f;
        private static Player _ctxPlayer;
        private static int _ctxVersion = -1;
        private static int _ctxConfig = -1;
        private static Demigod _ctxGod;
        /// <summary>
        /// Bit 1 is set while the speed-blocking status effect is active, and bit 2 when abilities
        /// are infused; it forms part of the section cache key.
        /// </summary>
        private static int _ctxFlags;
        /// <summary>
        /// Packs the demigod level and the unarmed skill into one key, for example level 3 and
        /// skill 27 give 3027.
        /// </summary>
        private static int _ctxLevel;
        private static bool _ctxNoSpeed;
        private static string _ctxLanguage;

        // GetTooltip re-runs on every hover refresh even when the inventory's string did not change,
        // so a built section is remembered against the tip it produced.
        private const int FinishSlots = 4;
        /// <summary>
        /// A second four-slot round-robin cache, keyed on raw tooltip text plus section, that holds
        /// the joined result.
        /// </summary>
        private static readonly string[] FinishRaw = new string[FinishSlots];
        private static readonly string[] FinishSection = new string[FinishSlots];
        private static readonly string[] FinishOut = new string[FinishSlots];
        private static int _finishNext;

        [HarmonyPatch]
        internal static class TooltipHook
        {
            [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip),
                new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
            [HarmonyPostfix]
            private static void Postfix(ItemDrop.ItemData item, bool crafting, bool appending, ref string __result)
            {
                // Returns early for appending calls and for items without shared data, so the
                // section is attached once to a complete tooltip.
                if (appending || item == null || item.m_shared == null) { return; }
                if (!Hook.Ready || !Plugin.Enabled.Value) { return; }
                // The crafting flag picks which of the two config switches applies.
                if (!(crafting ? Plugin.ShowInCraftingWindow.Value : Plugin.ShowInItemTooltips.Value)) { return; }
                if (GUIManager.IsHeadless()) { return; }
                // Perf.End sits after the try/catch, so a failed build is still timed.
                long t0 = DemigodPanel.Diagnostics.Perf.Begin();
                long tm = DemigodPanel.Diagnostics.Perf.BeginMem();
                try
                {
                    string section = SectionFor(item);
                    if (!String.IsNullOrEmpty(section)) { __result = Finish(__result, section); }
                }
                catch (Exception ex) { Hook.Fail(ex); }
                DemigodPanel.Diagnostics.Perf.End(DemigodPanel.Diagnostics.Perf.Scope.ItemTip, t0, tm);
            }
        }

        // Reuses the composed tip when the same raw text and section come round again.
        private static string Finish(string raw, string section)
        {
            // A null tooltip passes through without touching the cache.
            if (raw == null) { return null; }
            // The section is matched by reference, which works because SectionFor hands back the
            // same cached string for an unchanged key; a rebuilt section with equal text misses
            // and is composed again.
            for (int i = 0; i < FinishSlots; i++)
                if ((object)FinishSection[i] == (object)section && String.Equals(FinishRaw[i], raw, StringComparison.Ordinal))
                    return FinishOut[i];
            string fresh = Compose(raw, section);
            int idx = _finishNext;
            _finishNext = (_finishNext + 1) % FinishSlots;
            FinishRaw[idx] = raw;
            FinishSection[idx] = section;
            FinishOut[idx] = fresh;
            return fresh;
        }

        // TooltipJoin places the section after the existing rows.
        private static string Compose(string raw, string section)
            => TooltipJoin.After(raw, section);

        private static string SectionFor(ItemDrop.ItemData item)
        {
            Player player = Player.m_localPlayer;
            if (player == null) { return null; }
            float now = UnityEngine.Time.unscaledTime;
            // Context is re-read when the time window expires, the player object changes, or
            // either NdEvents counter moves.
            if (now >= _contextUntil || player != _ctxPlayer
                || _ctxVersion != NdEvents.Version || _ctxConfig != NdEvents.ConfigVersion)
            {
                _ctxGod = NdBridge.GodOf(player);
                _ctxNoSpeed = player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings);
                _ctxFlags = (_ctxNoSpeed ? 1 : 0) | (NdBridge.AbilitiesInfused(player) ? 2 : 0);
                _ctxLevel = UnityEngine.Mathf.FloorToInt(NdBridge.Level(player)) * 1000
                    + UnityEngine.Mathf.FloorToInt(NdBridge.SkillLevel(player, Skills.SkillType.Unarmed));
                _ctxLanguage = Localization.instance != null ? Localization.instance.GetSelectedLanguage() : null;
                // While events are pending the window closes at once, so the next hover reads the
                // context again.
                _contextUntil = NdEvents.Pending ? now : now + ContextSeconds;
                _ctxPlayer = player;
                _ctxVersion = NdEvents.Version;
                _ctxConfig = NdEvents.ConfigVersion;
            }
            Demigod god = _ctxGod;
            // No demigod means a null section, and the postfix leaves the tooltip unchanged.
            if (god == null) { return null; }
            bool noSpeed = _ctxNoSpeed;
            int flags = _ctxFlags;
            int level = _ctxLevel;
            string lang = _ctxLanguage;
            for (int i = 0; i < Slots; i++)
                if (KeyItem[i] == item.m_shared && KeyGod[i] == god && KeyConfig[i] == NdEvents.ConfigVersion
                    && KeyGodVersion[i] == NdEvents.Version && KeyLevel[i] == level && KeyFlags[i] == flags
                    && KeyLanguage[i] == lang)
                    return Section[i];
            // Empty results are cached as well, so an item with nothing to say is not rebuilt on
            // every hover.
            string built = Build(item, player, god.DemigodName, noSpeed);
            int idx = _next;
            _next = (_next + 1) % Slots;
            KeyItem[idx] = item.m_shared;
            KeyGod[idx] = god;
            KeyConfig[idx] = NdEvents.ConfigVersion;
            KeyGodVersion[idx] = NdEvents.Version;
            KeyLevel[idx] = level;
            KeyFlags[idx] = flags;
            KeyLanguage[idx] = lang;
            Section[idx] = built;
            return built;
        }

        private static string Build(ItemDrop.ItemData item, Player player, string godKey, bool noSpeed)
        {
            GodGear rules = KitCheck.GearOf(godKey);
            if (rules == null) { return String.Empty; }
            ItemDrop.ItemData.SharedData s = item.m_shared;
            int type = (int)s.m_itemType;
            // Shields and torches go through the weapon rules too.
            bool weapon = type == (int)ItemDrop.ItemData.ItemType.OneHandedWeapon
                || type == (int)ItemDrop.ItemData.ItemType.Bow
                || type == (int)ItemDrop.ItemData.ItemType.TwoHandedWeapon
                || type == (int)ItemDrop.ItemData.ItemType.Torch
                || type == (int)ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft
                || type == (int)ItemDrop.ItemData.ItemType.Shield;
            bool armor = type == (int)ItemDrop.ItemData.ItemType.Helmet
                || type == (int)ItemDrop.ItemData.ItemType.Chest
                || type == (int)ItemDrop.ItemData.ItemType.Legs;
            // An item that is neither weapon nor armor continues only when the god has a movement
            // rule and the item changes movement speed.
            if (!weapon && !armor && (rules.Movement == Movement.Normal || s.m_movementModifier == 0f)) { return String.Empty; }

            Sheet.SetPlayer(player);
            Sheet.Begin();
            Sb.Clear();
            string header = null;

            if (weapon)
            {
                WeaponProbe probe = new WeaponProbe
                {
                    Skill = (int)s.m_skillType,
                    ItemType = type,
                    Himminafl = s.m_name == "$item_atgeir_himminafl",
                };
                if (probe.Skill == (int)Skills.SkillType.ElementalMagic)
                {
                    float total = s.m_damages.GetTotalBlockableDamage();
                    // The staff counts as frost when frost is at least three quarters of the
                    // blockable damage: with a total of 40, a frost value of 30 qualifies and 29
                    // does not.
                    probe.FrostStaff = total > 0f && s.m_damages.m_frost >= total * 0.75f;
                }
                WeaponVerdict verdict = GearRules.Weapon(rules, probe, noSpeed);
                // Lines come out in a fixed order: gains first, then conditional gains, then
                // trades shown as losses.
                foreach (WeaponRule r in verdict.Gets) { GearText.TipLines(Sb, Sheet, r.Tip); }
                foreach (WeaponRule r in verdict.Conditional) { GearText.TipLines(Sb, Sheet, r.Tip); }
                foreach (WeaponRule r in verdict.Trades) { GearText.TipLines(Sb, Sheet, r.Tip, minus: true); }
                // Torches never get the favoured header, even when the verdict favours them.
                if (verdict.Favoured && type != (int)ItemDrop.ItemData.ItemType.Torch) { header = "$dgp_tt_header_best"; }
            }

            bool heavy = armor && GearIds.IsHeavy(s.m_movementModifier);
            string setEffect = s.m_setStatusEffect != null ? s.m_setStatusEffect.name : null;
            ArmorRule[] rows = rules.Armor;
            for (int i = 0; i < rows.Length; i++)
            {
                ArmorRule r = rows[i];
                bool applies;
                // NoHeavy and TwoHeavy both match on heavy armor; NoHeavy is printed as a loss,
                // TwoHeavy as a gain.
                switch (r.Need)
                {
                    case ArmorNeed.NoHeavy: applies = heavy; break;
                    case ArmorNeed.TwoHeavy: applies = heavy; break;
                    case ArmorNeed.SetFenris: applies = setEffect == "SetEffect_FenringArmor"; break;
                    case ArmorNeed.SetBerserker: applies = setEffect == "SetEffect_BerserkerArmor"; break;
                    default: applies = false; break;
                }
                if (applies && r.Need == ArmorNeed.NoHeavy) { GearText.TipLines(Sb, Sheet, r.Tip, minus: true); continue; }
                if (!applies) { continue; }
                GearText.TipLines(Sb, Sheet, r.Tip);
            }
            // Heavy requires armor and weapon excludes armor, so this never overwrites the weapon
            // header.
            if (heavy) { header = "$dgp_tt_header_heavy"; }

            float movement = s.m_movementModifier;
            // For capped gods, a slowing item shows the god's own movement tip and a speeding item
            // shows a lost bonus; for armor-free gods only slowing armor gets a line.
            if (rules.Movement == Movement.Capped && movement < 0f) { GearText.TipLines(Sb, Sheet, rules.MovementTip); }
            else if (rules.Movement == Movement.Capped && movement > 0f) { GearText.TipLines(Sb, Sheet, "$dgp_tt_move_lost", minus: true); }
            else if (rules.Movement == Movement.ArmorFree && armor && movement < 0f) { GearText.TipLines(Sb, Sheet, "$dgp_tt_move_hel"); }

            // With no rule lines written, the section is empty and nothing is appended.
            if (Sb.Length == 0) { return String.Empty; }

            // Turns {@element:x} tags into coloured words.
            string tinted = ElementWords.Tint(Sb.ToString());
            // Sb is cleared only after the body has been copied out, because the final section is
            // built in the same buffer.
            Sb.Clear();
            Sb.Append("\n\n<color=#").Append(GodColour(godKey)).Append('>')
              .Append(NdBridge.GodDisplayName(godKey)).Append("</color>");
            if (header != null) { Sb.Append("<color=#").Append(Muted).Append("> · ").Append(Loc.T(header)).Append("</color>"); }
            Sb.Append('\n').Append(tinted);
            // Trailing newlines left by the last tip line are removed.
            return Sb.ToString().TrimEnd('\n');
        }

        // The god's colour comes from the element tag in its lore line.
        private static string GodColour(string godKey)
        {
            // The first "{@" tag in the lore line is parsed, and the text between its colon and
            // closing brace is trimmed and lowercased; "{@element: Fire }" yields "fire". A
            // missing or malformed tag falls back to orange.
            string line = Texts.Lore(godKey, "element");
            int open = line != null ? line.IndexOf("{@", StringComparison.Ordinal) : -1;
            if (open >= 0)
            {
                int colon = line.IndexOf(':', open);
                int close = line.IndexOf('}', open);
                if (colon > open && close > colon) { return ElementColours.HexOf(line.Substring(colon + 1, close - colon - 1).Trim().ToLowerInvariant()); }
            }
            return UiKit.Hex(UiKit.Orange);
        }
    }
}
