using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using HarmonyLib;
using NorseDemigods;
using NorseDemigods.Abilities;
using NorseDemigods.Attributes;
using NorseDemigods.Demigods;
using UnityEngine;

namespace DemigodPanel.Nd
{
    /// <summary>
    /// The panel's bridge to Norse Demigods: its player state, settings and god picker.
    /// </summary>
    internal static class NdBridge
    {
        /// <summary>
        /// The ND plugin identity and the lowest ND version this bridge is written against.
        /// </summary>
        public const string NdGuid = "NorseDemigods";
        public const string NdMinVersion = "1.8.0";

        /// <summary>
        /// Goes up each time Gods() rebuilds its list, so callers can tell the cached list was
        /// replaced.
        /// </summary>
        public static int GodsGeneration { get; private set; }

        // The god picker. Bound by reflection -- ND's methods are private.
        private static FieldInfo _menuPage, _menuPanel, _confirmPanel;
        /// <summary>
        /// Bound to ND's private static menu methods; both stay null when binding fails.
        /// </summary>
        private static Action _chooseFirst, _confirmSwitch;

        /// <summary>True when ND's picker was found -- only then are the buttons offered.</summary>
        public static bool CanSwitch =>
            _menuPage != null && _chooseFirst != null && _confirmSwitch != null
                              && _menuPanel != null && _confirmPanel != null;

        /// <summary>
        /// Binds ND's private picker fields and methods once. Any failure leaves CanSwitch false
        /// rather than throwing.
        /// </summary>
        public static void Init()
        {
            try
            {
                var t = typeof(CustomUI);
                _menuPage = AccessTools.Field(t, "RunestoneMenuPage");
                _menuPanel = AccessTools.Field(t, "RunestoneMenuPanel");
                _confirmPanel = AccessTools.Field(t, "RunestoneMenuConfirmationDialogPanel");

                var choose = AccessTools.Method(t, "RunestoneMenuChooseDemigod");
                var confirm = AccessTools.Method(t, "RunestoneMenuConfirmChoice");
                // CreateDelegate needs a static, parameterless, void method; a different signature
                // throws, and the catch turns that into a warning.
                if (choose != null) _chooseFirst = (Action)Delegate.CreateDelegate(typeof(Action), choose);
                if (confirm != null) _confirmSwitch = (Action)Delegate.CreateDelegate(typeof(Action), confirm);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Could not bind Norse Demigods' god picker: " + e.Message); }

            // Runs after the try as well, so a partial bind that threw halfway is still reported.
            if (!CanSwitch)
                Plugin.Log.LogWarning("Norse Demigods' god picker was not found (new ND version?). " +
                                      "Choosing and changing gods from the panel is disabled.");
        }

        // ---- The infusion recipes -----------------------------------------
        // Read from ObjectDB's recipes: the item, its ingredients and its crafting station.

        public static bool TryInfusionRecipe(string prefab, out string item, out List<(string name, int amount)> ingredients,
                                             out string station, out int level)
        {
            // The outs are set before the guard because every return path must assign them.
            item = null;     ingredients = null;     station = null;     level = 0;
            ObjectDB odb = ObjectDB.instance;
            if (prefab == null || odb == null || odb.m_recipes == null) return false;

            foreach (Recipe r in odb.m_recipes)
            {
                // The first recipe whose item prefab name matches is the only one used; later
                // matches are never looked at.
                if (r == null || r.m_item == null || r.m_item.name != prefab) continue;

                item = Loc.T(r.m_item.m_itemData.m_shared.m_name);
                ingredients = new List<(string, int)>();
                foreach (Piece.Requirement req in r.m_resources)
                    if (req != null && req.m_resItem != null && req.m_amount > 0)
                        ingredients.Add((Loc.T(req.m_resItem.m_itemData.m_shared.m_name), req.m_amount));
                // A recipe with no crafting station leaves station null and level 0.
                if (r.m_craftingStation != null)
                {
                    station = Loc.T(r.m_craftingStation.m_name);
                    // A station level of 0 is shown as 1, so the lowest shown level is 1.
                    level = Math.Max(1, r.m_minStationLevel);
                }
                // A matching recipe with no usable ingredients counts as not found.
                return ingredients.Count > 0;
            }
            return false;
        }

        /// <summary>The configured Kvasir token, as its localized display name; null if unset.</summary>
        public static string KvasirInfusionEnemy()
        {
            // The field lookup runs only once; if it fails, the null result is kept and the lookup
            // is not retried.
            if (!_kvasirEnemyBound) { _kvasirEnemyBound = true; _kvasirEnemy = AccessTools.Field(typeof(DemigodKvasir), "EnemyTokenToInfuseAbilities"); }
            string token = (_kvasirEnemy?.GetValue(null) as ConfigEntry<string>)?.Value;
            if (string.IsNullOrEmpty(token)) return null;
            string name = Loc.T(token);
            // A token that has no translation gives null instead of the raw token.
            return Loc.Missing(name) ? null : name;
        }

        private static FieldInfo _kvasirEnemy;
        private static bool _kvasirEnemyBound;

        public static string NdText(string token)   // ND's own table (its $demigod_* keys)
        {
            string s = NorseDemigods.NorseDemigods.Localization.TryTranslate(token);
            return Loc.Missing(s) ? null : s;
        }

        /// <summary>
        /// For example, key "Thor" looks up "$demigod_thor_name". When ND has no text for it, the
        /// key itself is returned.
        /// </summary>
        public static string GodDisplayName(string key) => NdText("$demigod_" + key.ToLowerInvariant() + "_name") ?? key;

        public static Demigod GodOf(Player player) =>
            player != null && Helper.TryGetDemigod<Demigod>(player, out Demigod god) ? god : null;

        /// <summary>The demigod status effect of a living player.</summary>
        public static SE_Demigod StatusOf(Player player) =>
            player != null && !player.IsDead() && Helper.TryGetDemigodStatusEffect<SE_Demigod>(player, out SE_Demigod se)
                ? se : null;

        /// <summary>
        /// Gives the default skill type until ND's instance exists. TryDemigodSkill treats that
        /// default as "no skill".
        /// </summary>
        public static Skills.SkillType Skill => NorseDemigods.NorseDemigods.Instance != null
            ? NorseDemigods.NorseDemigods.Instance.SkillDemigod : default;

        public static bool TryDemigodSkill(Player player, out global::Skills.Skill skill)
        {
            skill = null;
            var type = Skill;
            return player != null && type != default && player.m_skills != null
                   && player.m_skills.m_skillData.TryGetValue(type, out skill) && skill != null;
        }

        public static float Level(Player player)
        {
            if (!TryDemigodSkill(player, out global::Skills.Skill skill)) return 0f;
            float level = skill.m_level;
            // Runs the level through the same status-effect modifiers the game applies, before
            // flooring. So a raw 41.7 with +5 gives 46.
            player.GetSEMan().ModifySkillLevel(Skill, ref level);   // the status effect modifiers
            return Mathf.Floor(level);
        }

        /// <summary>
        /// Any skill of the player's, through the same SE modifiers the demigod level
        /// passes through -- the modified, floored level.
        /// </summary>
        public static float SkillLevel(Player player, global::Skills.SkillType type)
        {
            // A skill the player has never trained starts at 0 and still goes through the
            // modifiers.
            if (player == null || player.m_skills == null) return 0f;
            float level = player.m_skills.m_skillData.TryGetValue(type, out global::Skills.Skill s) && s != null
                ? s.m_level : 0f;
            player.GetSEMan().ModifySkillLevel(type, ref level);
            return Mathf.Floor(level);
        }

        /// <summary>
        /// Raw level and accumulator straight off the skill -- before the status
        /// effect modifiers that Level applies.
        /// </summary>
        public static void RawSkill(Player player, out float level, out float accumulator)
        {
            level = 0f; accumulator = 0f;
            if (TryDemigodSkill(player, out global::Skills.Skill skill)) { level = skill.m_level; accumulator = skill.m_accumulator; }
        }

        public static int MaxEnergy(Player player)
        {
            // ND is asked for the maximum only once the player has the demigod skill; otherwise 0.
            if (!TryDemigodSkill(player, out _)) return 0;
            return SE_Demigod.GetMaxEnergy(player);
        }

        public static int EnergyFromLevel(float level)
        {
            int baseAmount = Configs.EnergyAtBaseLevel.Value;
            int perLevel = Configs.EnergyAtMaxLevel.Value - baseAmount;
            // Energy goes up by one step every 100/perLevel levels. With base 10 and max 30 that
            // is one unit per 5 levels, so level 47 gives 19. A max at or below the base gives a
            // flat base.
            return perLevel <= 0 ? baseAmount : Mathf.FloorToInt(level / (100f / perLevel)) + baseAmount;
        }

        /// <summary>
        /// Seconds per unit of energy, asked of ND rather than mirrored.
        /// 0 when regeneration is off.
        /// </summary>
        public static float EnergyRegenPeriod(Player player)
        {
            // ND is asked for the period only when its regeneration setting is positive.
            if (player != null && Configs.EnergyRegenerationPeriod.Value > 0)
                return SE_Demigod.GetEnergyPassiveRegenerationTimePeriod(player);
            return 0f;
        }

        public static bool AbilitiesInfused(Player player) => player != null && Helper.AreAbilitiesInfused(player);

        /// <summary>Which of the Fulla-boost foods this player has eaten (ND's attributes).</summary>
        public static void EatenBoosts(Player player, out bool liquidFrost, out bool morgenHeart)
        {
            liquidFrost = player != null && Helper.TryGetDemigodAttribute<AttributeInfusedLiquidFrost>(player, out _);
            morgenHeart = player != null && Helper.TryGetDemigodAttribute<AttributeInfusedMorgenHeart>(player, out _);
        }

        /// <summary>How many dynamic attributes ND keeps on the demigod.</summary>
        public static int DynamicAttributeCount(Demigod god) =>
            god == null || god.DynamicAttributes == null ? 0 : god.DynamicAttributes.Count;

        public static Logic.ModFactors Factors(Player player)
        {
            EatenBoosts(player, out bool liquidFrost, out bool morgenHeart);
            return Logic.ModFactors.From(NdSettings.Instance, liquidFrost, morgenHeart);
        }

        // ---- Switching -----------------------------------------------

        /// <summary>How many levels a switch costs, per ND's setting.</summary>
        public static int LevelsLostOnSwitch =>
            Math.Max(0, Configs.LevelsLostWhenSwitchingDemigod.Value);

        /// <summary>The level and the percent the player will have once the switch has happened.</summary>
        public static void AfterSwitch(Player player, out int level, out int percent)
        {
            // Stays 1 when the skill or its info is missing.
            float increaseStep = 1f;
            if (TryDemigodSkill(player, out global::Skills.Skill skill) && skill.m_info != null)
                increaseStep = skill.m_info.m_increseStep;

            // Works from the modified, floored level, so the preview matches what the panel shows.
            Logic.XpMath.AfterSwitch(Level(player), LevelsLostOnSwitch, increaseStep, Game.m_skillGainRate,
                                     out float newLevel, out float newPercent);
            level = Mathf.FloorToInt(newLevel);
            // The fraction becomes a whole percent, for example 0.374 gives 37.
            percent = Mathf.RoundToInt(newPercent * 100f);
        }

        public static bool HasAbility<T>(Demigod god) where T : DemigodAbility
        {
            if (god?.Abilities == null) return false;
            foreach (DemigodAbility a in god.Abilities.Values) if (a is T) return true;
            return false;
        }

        public static bool SwitchUsesRunestone(Player player)
        {
            if (player == null || !Configs.RunestoneConsumable.Value) return false;
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
                if (item.m_shared.m_name == "$item_demigodrunestone") return true;
            return false;
        }

        // ---- The skill cap: LIVE, off the player's own trophies ------

        private static string[] _capTrophies;

        public static Logic.CapState Cap(Player player, float level)
        {
            // The trophy names are cached; they are rebuilt when the number of tiers changes.
            var settings = Configs.SkillDemigodCapSettings;
            // Only the number of tiers is compared. If a trophy name changes but the count stays
            // the same, the cache is not rebuilt.
            if (_capTrophies == null || _capTrophies.Length != settings.Length)
            {
                _capTrophies = new string[settings.Length];
                for (int i = 0; i < settings.Length; i++) _capTrophies[i] = settings[i].TrophyName;
            }
            var caps = Configs.SkillDemigodCap;
            var capValues = new int[_capTrophies.Length];
            // When there are fewer cap entries than tiers, the extra tiers keep a cap of 0.
            for (int i = 0; i < capValues.Length && i < caps.Count; i++) capValues[i] = caps[i].Value;
            HashSet<string> known = player != null ? player.m_trophies : null;
            // With no player, no trophy counts as known.
            return Logic.CapTiers.Evaluate(_capTrophies, capValues, t => known != null && known.Contains(t),
                                           level, Configs.EnableSkillDemigodCap.Value);
        }

        public static int CapOfTier(int tier)
        {
            if (tier < 0 || tier >= CapTierCount) return 0;
            return Configs.SkillDemigodCap[tier].Value;
        }

        /// <summary>
        /// Only tiers that have both a setting and a cap entry count.
        /// </summary>
        public static int CapTierCount => Math.Min(Configs.SkillDemigodCapSettings.Length, Configs.SkillDemigodCap.Count);

        public static string TrophyName(int tier)
        {
            var tiers = Configs.SkillDemigodCapSettings;
            if (tier < 0 || tier >= tiers.Length) return string.Empty;
            GameObject prefab = ObjectDB.instance != null && tiers[tier].TrophyName != null
                ? ObjectDB.instance.GetItemPrefab(tiers[tier].TrophyName) : null;
            ItemDrop item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            // Uses the boss name when the trophy prefab or its ItemDrop can't be found.
            return item != null ? Loc.T(item.m_itemData.m_shared.m_name) : tiers[tier].BossName;
        }

        // ---- The gods (the picker) -------------------------------------
        // ND's own list of what can be chosen: its demigod defaults, minus the hidden
        // ones, marked with its disabled list.

        private static readonly List<GodInfo> _gods = new List<GodInfo>();

        // Rebuilt only when ND's god list or its disabled list changes -- not on
        // every redraw of the god popup. The disabled list is checked
        // anyway, since admins can edit it at runtime.
        private static int _godsBuiltFor = -1;

        public static List<GodInfo> Gods()
        {
            // With no defaults at all, the list is emptied but the signature is left alone.
            List<DemigodDefaults> defaults = Demigod.DemigodDefaults;
            if (defaults == null) { _gods.Clear(); return _gods; }

            List<string> disabled = Configs.DisabledDemigodsListNames;
            // The signature changes when either count changes. With 12 gods and 2 disabled it is
            // 12002. Swapping one disabled name for another keeps it the same, which is why the
            // disabled flags are refreshed on every call.
            int signature = defaults.Count * 1000 + (disabled?.Count ?? 0);
            // An empty list is always rebuilt, even when the signature matches.
            if (signature == _godsBuiltFor && _gods.Count > 0)
            {
                RefreshDisabled(disabled);
                return _gods;
            }

            _gods.Clear();
            for (int i = 0; i < defaults.Count; i++)
            {
                DemigodDefaults d = defaults[i];
                // Hidden gods are skipped, but Index keeps the god's position in ND's full list,
                // since the menu page is set from it.
                if (d == null || d.Hidden) continue;
                _gods.Add(new GodInfo { Defaults = d, Index = i, Key = d.Name, DisplayName = GodDisplayName(d.Name) });
            }
            RefreshDisabled(disabled);

            _godsBuiltFor = signature;
            GodsGeneration++;
            return _gods;
        }

        private static void RefreshDisabled(List<string> disabled)
        {
            foreach (GodInfo god in _gods)
            {
                god.Disabled = false;
                if (disabled == null) continue;
                foreach (string name in disabled)
                    if (name != null && name.ToLowerInvariant() == god.Key.ToLowerInvariant()) { god.Disabled = true; break; }
            }
        }

        /// <summary>
        /// Become the chosen god by running ND's own menu flow: the first choice when
        /// the player has no god yet, otherwise the confirmation of a switch. ND
        /// performs the switch itself.
        /// </summary>
        public static bool Become(GodInfo god, out string error, out bool ndCalled)
        {
            error = null;
            ndCalled = false;
            Player me = Player.m_localPlayer;
            // The roster is rebuilt when a god is sealed or freed, so the god asked for is looked up
            // again: its Disabled flag is only kept current on the live list.
            if (god != null) god = Gods().Find(g => g.Key == god.Key) ?? god;
            if (!CanSwitch || god == null || god.Disabled || me == null)
            { error = "$dgp_switch_unavailable"; return false; }
            if (me.IsDead() || me.InAttack() || me.IsTeleporting() || me.InCutscene())
            { error = "$dgp_switch_busy"; return false; }

            Demigod current = GodOf(me);
            // Choosing the god the player already has is refused before ND's menu is touched.
            if (current != null && current.GetType() == god.Defaults.Type)
            { error = "$dgp_switch_same"; return false; }

            List<DemigodDefaults> defaults = Demigod.DemigodDefaults;
            // Checks that the cached entry is still the one at the same position in ND's list, and
            // that ND's panels still exist. If not, the cache is forced to rebuild.
            if (defaults == null || god.Index < 0 || god.Index >= defaults.Count
                || !ReferenceEquals(defaults[god.Index], god.Defaults)
                || !Alive(_menuPanel) || !Alive(_confirmPanel))
            { _godsBuiltFor = -1; error = "$dgp_switch_unavailable"; return false; }

            // ND runs its own menu on its own Owner; everything it touches is keyed off
            // the player it is set up for, so it must be set up for the player it acts on.
            if (CustomUI.Owner != me) CustomUI.Setup(me);

            GameObject panel = _menuPanel.GetValue(null) as GameObject;
            // The menu is opened only if it was closed, and input is blocked while ND's flow runs.
            bool wasOpen = panel.activeSelf;   // never close ND's menu if it was already open
            if (!wasOpen) { panel.SetActive(true); Jotunn.Managers.GUIManager.BlockInput(true); }

            // Perf: timed as an ND call.
            long ndBegin = Diagnostics.Perf.NdCallBegin();
            long b = Diagnostics.Perf.Begin();
            long bm = Diagnostics.Perf.BeginMem();
            // ND's current page is saved so it can be put back in finally, even when the call
            // throws.
            object savedPage = _menuPage.GetValue(null);
            try
            {
                // ND's choose and confirm methods act on whatever god the menu page points at.
                _menuPage.SetValue(null, god.Index);
                // Set before the call, so a caller can tell that ND had already been reached even
                // when it then threw.
                ndCalled = true;
                if (current == null) _chooseFirst();       // no god yet: the first choice
                else _confirmSwitch();                      // a god: the cooldown question
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Switching to {god.Key} failed: {e}");
                error = "$dgp_switch_failed";
                return false;
            }
            finally
            {
                _menuPage.SetValue(null, savedPage);
                Diagnostics.Perf.End(Diagnostics.Perf.Scope.NdGodSetup, b, bm);
                Diagnostics.Perf.NdCallEnd(ndBegin);
                // Only a menu opened here is closed, along with any confirmation dialog ND raised,
                // and input is unblocked. If ND already closed it, this is skipped.
                if (!wasOpen && panel != null && panel.activeSelf)
                {
                    panel.SetActive(false);
                    if (_confirmPanel.GetValue(null) is GameObject c && c != null) c.SetActive(false);
                    Jotunn.Managers.GUIManager.BlockInput(false);
                }
            }
            return true;
        }

        /// <summary>True while ND's own god picker is on screen (opened from a rune stone).</summary>
        public static bool NdMenuOpen => _menuPanel != null
            && _menuPanel.GetValue(null) is GameObject p && p != null && p.activeSelf;

        /// <summary>Close ND's picker -- a god panel never lands under the menu.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CloseNdMenu() => CustomUI.RunestoneMenuClose();

        /// <summary>
        /// Unity's overloaded != treats destroyed objects as null, so a destroyed panel counts as
        /// not alive.
        /// </summary>
        private static bool Alive(FieldInfo field) => field != null && field.GetValue(null) is UnityEngine.Object o && o != null;

        // ---- Our panel's hotkeys: ND's own keys, so there is exactly one ----------

        public static KeyboardShortcut HotkeyA => Configs.HotkeyAbilityA.Value;
        public static KeyboardShortcut HotkeyB => Configs.HotkeyAbilityB.Value;
        public static KeyboardShortcut HotkeyC => Configs.HotkeyAbilityC.Value;
        public static KeyboardShortcut HotkeyD => Configs.HotkeyAbilityD.Value;
        public static KeyboardShortcut HotkeyTeleport => Configs.HotkeyAbilityTeleport.Value;

        /// <summary>
        /// Handlers attach to ND's own config file. When ND isn't loaded yet, nothing is attached
        /// and nothing is reported.
        /// </summary>
        public static void WatchNdConfig(EventHandler<SettingChangedEventArgs> handler)
        {
            ConfigFile config = NorseDemigods.NorseDemigods.Instance != null
                ? NorseDemigods.NorseDemigods.Instance.Config : null;
            if (config != null) config.SettingChanged += handler;
        }

        public static void UnwatchNdConfig(EventHandler<SettingChangedEventArgs> handler)
        {
            ConfigFile config = NorseDemigods.NorseDemigods.Instance != null
                ? NorseDemigods.NorseDemigods.Instance.Config : null;
            if (config != null) config.SettingChanged -= handler;
        }
    }
}
