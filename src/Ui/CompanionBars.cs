/*
 * Builds and drives a HUD dock under the game HUD's root, with one lazily created row (icon plus
 * HudBar) per companion kind: wolf, skeleton minions, ghost, necks, golem and surtlings. Update is
 * the entry point. It hides the dock when its conditions fail, and it discards and rebuilds the
 * rows whenever the god version changes. It then runs a full refresh only once per 0.1 s tick and
 * animates the bars in between. Each Tick method reports whether its row should show and rewrites
 * its bar only when the cached numbers in the Row change. The reported flags form a bitmask, and
 * Stack re-lays out the rows only when that mask changes.
 */
using Jotunn.Managers;
using NorseDemigods;
using NorseDemigods.Abilities;
using UnityEngine;
using UnityEngine.UI;

namespace DemigodPanel.Ui
{
    /// <summary>
    /// Dock for the companions' own bars: one row per kind of companion,
    /// each with an icon and a bar, stacked in a HUD element of their own.
    /// </summary>
    internal sealed class CompanionBars
    {
        /// <summary>
        /// Interval between full refreshes; frames in between only animate the bars, so at 60 fps
        /// roughly every sixth frame queries the companions.
        /// </summary>
        private const float TickSeconds = 0.1f;
        private const float IconSize = 30f;
        private const float RowGap = 4f;
        /// <summary>
        /// Indexed by (int)Kind; the same index is the row's bit in the shown mask and its position
        /// in the bottom-up stack.
        /// </summary>
        private readonly Row[] _rows = new Row[(int)Kind.Count];
        private RectTransform _root;
        /// <summary>
        /// God version the current rows belong to; Destroy resets it to -1 so the next Update
        /// re-checks what the player owns.
        /// </summary>
        private int _builtFor = -1;
        /// <summary>
        /// Counts down by dt each Update; a full refresh runs once it is no longer above zero.
        /// </summary>
        private float _tick;
        /// <summary>
        /// Decided once per god version; while false, Update keeps the dock hidden and skips every
        /// tick.
        /// </summary>
        private bool _hasCompanions;
        // What the current layout was built for. -1 = rebuild.
        private int _shownMask = -1;

        /// <summary>The dock itself, so it can be dragged as one unit; null
        /// while nothing is worth docking.</summary>
        public RectTransform Root =>
            _root != null && _root.gameObject.activeInHierarchy && _shownMask > 0 ? _root : null;

        /// <summary>
        /// Tears the dock down so the next Update rebuilds it from scratch; the tick countdown is
        /// deliberately left running.
        /// </summary>
        public void Destroy()
        {
            if (_root != null)
            {
                // Row objects are parented under the root by RowFor, so they are destroyed with
                // it.
                Object.Destroy(_root.gameObject);
            }

            _root = null;
            // Cleared so RowFor builds fresh rows under the next root instead of returning
            // references to destroyed objects.
            for (var i = 0; i < _rows.Length; i++)
            {
                _rows[i] = null;
            }

            _builtFor = -1;
            _shownMask = -1;
        }

        /// <summary>Re-anchor the dock from the current scale and offset. The
        /// drag changes only the offset, so it calls this alone.</summary>
        public void ApplyLayout()
        {
            // Nothing to place until EnsureRoot has built the dock.
            if (_root == null)
            {
                return;
            }

            // Scale is uniform in x and y; z stays 1 so the flat UI is not distorted.
            var s = Plugin.CompanionsScale.Value;
            _root.localScale = new Vector3(s, s, 1f);
            _root.anchoredPosition = UiKit.OnScreen(_root, Plugin.CompanionsOffset.Value);
        }

        /// <summary>Dock <paramref name="offset"/>, its anchor, without the
        /// rest of the layout work.</summary>
        public void Place(Vector2 offset)
        {
            // Writes only on change; unlike ApplyLayout it neither rescales nor passes the offset
            // through UiKit.OnScreen.
            if (_root != null && _root.anchoredPosition != offset)
            {
                _root.anchoredPosition = offset;
            }
        }

        /// <summary>
        /// Called per frame with the frame time in dt; any bail-out hides the dock but keeps the
        /// rows, so showing it again costs no rebuild.
        /// </summary>
        public void Update(Player player, Demigod god, int godVersion, float dt, bool steppedAside = false)
        {
            // The dock only shows while our HUD replaces ND's own.
            if (player == null || god == null || player.IsDead()
                || !Plugin.ShowCompanionBars.Value
                || !DemigodPanel.Nd.NdMeters.OursReplaceNd
                || steppedAside)
            {
                SetVisible(false);
                return;
            }

            // A new god version invalidates every cached row, since rows capture the ability's
            // icon and the god's name.
            if (godVersion != _builtFor)
            {
                // The ability instance can change under us: abandon the dock
                // and start from what the new god owns.
                Destroy();
                _builtFor = godVersion;
                // Evaluated only here, once per god version, so the per-tick path never repeats
                // these ability lookups while nothing is owned.
                _hasCompanions = DemigodPanel.Nd.NdMeters.Minions(player) != null
                                 || HasAbility<AbilityWolf>(player)
                                 || HasAbility<AbilityNeck>(player)
                                 || HasAbility<AbilityElementalGolem>(player)
                                 || HasAbility<AbilitySurtling>(player);
                _shownMask = -1;
            }

            if (!_hasCompanions)
            {
                SetVisible(false);
                return;
            }

            // Between ticks only the bar animation advances, keeping per-frame cost low.
            _tick -= dt;
            if (_tick > 0f)
            {
                AnimateRows(dt);
                return;
            }

            // Reset rather than topped up, so any overshoot past zero is dropped.
            _tick = TickSeconds;
            // EnsureRoot returns without a root while the HUD is not ready; the next tick tries
            // again.
            EnsureRoot();
            if (_root == null)
            {
                return;
            }

            SetVisible(true);
            // Each kind that reports true sets its Kind bit; for example wolf (bit 0) plus necks
            // (bit 3) gives mask 9.
            var mask = 0;
            // Each companion check is bracketed by its own Perf scope so time and allocations are
            // measured per kind.
            var t = DemigodPanel.Diagnostics.Perf.Begin();
            var m0 = DemigodPanel.Diagnostics.Perf.BeginMem();
            if (TickWolf(player, god))
            {
                mask |= 1 << (int)Kind.Wolf;
            }

            DemigodPanel.Diagnostics.Perf.End(DemigodPanel.Diagnostics.Perf.Scope.CompanionWolf, t, m0);
            t = DemigodPanel.Diagnostics.Perf.Begin();
            m0 = DemigodPanel.Diagnostics.Perf.BeginMem();
            // The ghost belongs to the minion ability but has its own row, so it comes back
            // through the out flag.
            if (TickMinions(player, god, out var ghost))
            {
                mask |= 1 << (int)Kind.Minions;
            }

            if (ghost)
            {
                mask |= 1 << (int)Kind.Ghost;
            }

            DemigodPanel.Diagnostics.Perf.End(DemigodPanel.Diagnostics.Perf.Scope.CompanionMinions, t, m0);
            t = DemigodPanel.Diagnostics.Perf.Begin(); m0 = DemigodPanel.Diagnostics.Perf.BeginMem();
            if (TickNecks(player, god))
            {
                mask |= 1 << (int)Kind.Necks;
            }

            DemigodPanel.Diagnostics.Perf.End(DemigodPanel.Diagnostics.Perf.Scope.CompanionNecks, t, m0);
            t = DemigodPanel.Diagnostics.Perf.Begin(); m0 = DemigodPanel.Diagnostics.Perf.BeginMem();
            if (TickGolem(player, god))
            {
                mask |= 1 << (int)Kind.Golem;
            }

            DemigodPanel.Diagnostics.Perf.End(DemigodPanel.Diagnostics.Perf.Scope.CompanionGolem, t, m0);
            t = DemigodPanel.Diagnostics.Perf.Begin(); m0 = DemigodPanel.Diagnostics.Perf.BeginMem();
            if (TickSurtlings(player, god))
            {
                mask |= 1 << (int)Kind.Surtlings;
            }

            DemigodPanel.Diagnostics.Perf.End(DemigodPanel.Diagnostics.Perf.Scope.CompanionSurtlings, t, m0);

            // Only when which bars show changes, or the dock height would move
            // under the cursor every tick.
            if (mask != _shownMask)
            {
                // Saving the mask first means Stack runs again only on the next change.
                _shownMask = mask;
                Stack(mask);
            }
        }

        /// <summary>
        /// Only presence matters; the found ability is discarded.
        /// </summary>
        private static bool HasAbility<T>(Player player) where T : DemigodAbility
        {
            return Helper.TryGetDemigodAbility<T>(player, out _);
        }

        // ---------- Wolf ----------

        private bool TickWolf(Player player, Demigod god)
        {
            var wolf = DemigodPanel.Nd.NdMeters.ActiveWolf(player);
            if (wolf == null)
            {
                // Returning false leaves the wolf bit unset, so Stack hides the row.
                return false;
            }

            var row = RowFor(Kind.Wolf, wolf, god, "Wolf", WolfColor);
            if (row == null)
            {
                return false;
            }

            // Rounding up keeps any living wolf at 1 % or more; health 0.004 becomes 0.4 and then
            // 1.
            var pct = Mathf.CeilToInt(wolf.WolfCharacter.GetHealthPercentage() * 100f);
            var label = WolfName(wolf);
            // Row.A caches the percent and Row.Name the label, so Bar.Set and the string
            // formatting run only on change.
            if (pct != row.A || label != row.Name)
            {
                row.A = pct;
                row.Name = label;
                // A null name falls back to the localized generic wolf name.
                row.Bar.Set(pct / 100f, Loc.F("$dgp_pet_health", label ?? Loc.T("$dgp_pet_wolf"), pct));
            }

            return true;
        }

        // ---------- Minions ----------

        private bool TickMinions(Player player, Demigod god, out bool ghost)
        {
            ghost = false;
            var minions = DemigodPanel.Nd.NdMeters.Minions(player);
            if (minions == null)
            {
                return false;
            }

            var alive = minions.GetActiveSkeletons();
            var max = minions.GetMaxSkeletons();
            var g = minions.ghostCharacter;
            ghost = g != null;

            // The ghost is its own bar. Checked before the early return
            // below, so it shows even with no skeletons left.
            if (ghost)
            {
                var ghostRow = RowFor(Kind.Ghost, minions, god, "Ghost", GhostColor);
                // Computed before the null check; the value is only used when the row exists.
                var gp = Mathf.CeilToInt(g.GetHealthPercentage() * 100f);
                if (ghostRow == null)
                {
                    // Clearing the flag keeps the ghost bit out of the mask when no row could be
                    // made.
                    ghost = false;
                }
                else if (gp != ghostRow.A)
                {
                    ghostRow.A = gp;
                    ghostRow.Bar.Set(gp / 100f, Loc.F("$dgp_pet_health", Loc.T("$dgp_pet_ghost"), gp));
                }
            }

            // With no skeletons alive, only the skeleton row hides; the ghost result above still
            // stands.
            if (alive <= 0)
            {
                return false;
            }

            var row = RowFor(Kind.Minions, minions, god, "Skeleton", MinionColor);
            if (row == null)
            {
                return false;
            }

            if (alive != row.A || max != row.B)
            {
                row.A = alive;
                row.B = max;
                // The max > 0 check avoids dividing by zero; 3 of 5 skeletons fill 0.6 of the bar.
                row.Bar.Set(max > 0 ? alive / (float)max : 0f, Loc.F("$dgp_pet_minions", alive, max));
            }

            return true;
        }

        // ---------- Necks ----------

        private bool TickNecks(Player player, Demigod god)
        {
            var necks = DemigodPanel.Nd.NdMeters.Necks(player);
            if (necks == null)
            {
                return false;
            }

            var row = RowFor(Kind.Necks, necks, god, "Neck", NeckColor);
            if (row == null)
            {
                return false;
            }

            var alive = necks.GetActiveNecks();
            var max = necks.GetMaxNecks();

            // What the necks are doing right now; the label is rebuilt only
            // when the counts or the activity change.
            var activity = NeckActivity(necks);
            if (alive != row.A || max != row.B || _neckActivityStamp != row.C)
            {
                row.A = alive;
                row.B = max;
                row.C = _neckActivityStamp;
                var label = activity != null
                    ? Loc.F("$dgp_pet_necks_doing", alive, max, activity)
                    : Loc.F("$dgp_pet_necks", alive, max);
                row.Bar.Set(max > 0 ? alive / (float)max : 0f, label);
            }

            return true;
        }

        /// <summary>
        /// Bumped whenever the activity text changes, so TickNecks rebuilds
        /// the label once per change.
        /// </summary>
        private int _neckActivityStamp;
        /// <summary>
        /// Last raw activity string seen, compared by reference.
        /// </summary>
        private string _neckActivityRaw;
        /// <summary>
        /// Display label derived from that raw string; null when there is nothing to show.
        /// </summary>
        private string _neckActivity;

        /// <summary>
        /// Exceptions from the ability are treated as having no activity text.
        /// </summary>
        private string NeckActivity(AbilityNeck necks)
        {
            string raw;
            try
            {
                raw = necks.GetCurrentActivityText();
            }
            catch (System.Exception)
            {
                raw = null;
            }

            // Reference comparison is cheap; a new string with identical text just counts as a
            // change and costs one label rebuild.
            if (ReferenceEquals(raw, _neckActivityRaw))
            {
                return _neckActivity;
            }

            _neckActivityRaw = raw;
            _neckActivityStamp++;

            // Use our own translation of the activity where one exists.
            var label = string.IsNullOrEmpty(raw) || Loc.Missing(raw) ? null : raw;
            if (label != null)
            {
                // A raw text of "Fishing" looks up "$dgp_neck_fishing"; if that key has no
                // translation, or the result still starts with "$", the raw text is kept.
                var mapped = Loc.T("$dgp_neck_" + label.ToLowerInvariant());
                if (!Loc.Missing(mapped) && !mapped.StartsWith("$"))
                {
                    label = mapped;
                }
            }

            _neckActivity = label;
            return label;
        }

        /// <summary>
        /// Raw tamed name last read and its tag-stripped form, cached so stripping runs only when
        /// the name changes.
        /// </summary>
        private string _wolfNameRaw;
        private string _wolfName;

        private string WolfName(AbilityWolf wolf)
        {
            // The tamed name stored on the wolf wins over the ability's own name.
            var nv = wolf.WolfTameable != null ? wolf.WolfTameable.m_nview : null;
            var z = nv != null && nv.IsValid() ? nv.GetZDO() : null;
            // With no tameable, net view or ZDO this stays null and the ability's own name is
            // used.
            var tamed = z?.GetString(ZDOVars.s_tamedName, "");

            // Only strip the tags again when the raw name changes.
            if (!ReferenceEquals(tamed, _wolfNameRaw))
            {
                _wolfNameRaw = tamed;
                // Rich-text tags are stripped so markup in a player-given name does not reach the
                // bar label.
                _wolfName = string.IsNullOrEmpty(tamed) ? null : tamed.RemoveRichTextTags();
            }

            if (!string.IsNullOrEmpty(_wolfName))
            {
                return _wolfName;
            }

            // Returns null when neither name exists, and TickWolf then shows the generic wolf
            // label.
            return wolf.DataProperties == null || string.IsNullOrEmpty(wolf.DataProperties.Name)
                ? null
                : wolf.DataProperties.Name;
        }

        /// <summary>
        /// Shows the golem only while its character exists and is alive; otherwise the bit stays
        /// clear and the row hides.
        /// </summary>
        private bool TickGolem(Player player, Demigod god)
        {
            if (!Helper.TryGetDemigodAbility<AbilityElementalGolem>(player, out var golem))
            {
                return false;
            }

            var c = golem.StoneGolemCharacter;
            if (c == null || c.IsDead())
            {
                return false;
            }

            var row = RowFor(Kind.Golem, golem, god, "Golem", GolemColor);
            if (row == null)
            {
                return false;
            }

            // Rounded up like the wolf, and only a change in percent rewrites the bar.
            var pct = Mathf.CeilToInt(c.GetHealthPercentage() * 100f);
            if (pct != row.A)
            {
                row.A = pct;
                row.Bar.Set(pct / 100f, Loc.F("$dgp_pet_health", Loc.T("$dgp_pet_golem"), pct));
            }

            return true;
        }

        // ---------- Surtlings ----------

        private bool TickSurtlings(Player player, Demigod god)
        {
            if (!Helper.TryGetDemigodAbility<AbilitySurtling>(player, out var surtling))
            {
                return false;
            }

            // Health is pooled across living surtlings rather than averaged per surtling.
            var alive = 0;
            var current = 0f;
            var max = 0f;
            foreach (var c in surtling.SurtlingCharacters)
            {
                if (c == null || c.IsDead())
                {
                    continue;
                }

                alive++;
                current += c.GetHealth();
                max += c.GetMaxHealth();
            }

            // All dead or none spawned hides the row.
            if (alive == 0)
            {
                return false;
            }

            var row = RowFor(Kind.Surtlings, surtling, god, "Surtling", SurtlingColor);
            if (row == null)
            {
                return false;
            }

            // Surtlings at 30/50 and 50/50 give 80/100, which is 80 %; a zero pool shows 0.
            var pct = max > 0f ? Mathf.CeilToInt(current / max * 100f) : 0;
            // Row.A caches the living count and Row.B the pooled percent.
            if (alive != row.A || pct != row.B)
            {
                row.A = alive;
                row.B = pct;
                row.Bar.Set(pct / 100f, Loc.F("$dgp_pet_surtlings", alive, pct));
            }

            return true;
        }

        // ---------- Rows ----------

        private void AnimateRows(float dt)
        {
            // Skips rows never built, hidden rows and bars with no animation in progress.
            foreach (var row in _rows)
            {
                if (row != null && row.Bar.Animating && row.Rt.gameObject.activeSelf)
                {
                    row.Bar.Animate(dt);
                }
            }
        }

        /// <summary>
        /// Builds the dock at most once per root; until the HUD and its root object exist, it
        /// leaves _root null.
        /// </summary>
        private void EnsureRoot()
        {
            if (_root != null)
            {
                return;
            }

            var hud = Hud.instance;
            if (hud == null || hud.m_rootObject == null)
            {
                return;
            }

            // The dock carries its own Canvas component.
            var go = new GameObject("DemigodCompanions", typeof(RectTransform), typeof(Canvas));
            _root = (RectTransform)go.transform;
            _root.SetParent(hud.m_rootObject.transform, false);
            // Anchored at the bottom centre of the HUD with a bottom-left pivot, so the offset
            // places the dock's lower-left corner relative to the bottom centre.
            _root.anchorMin = _root.anchorMax = new Vector2(0.5f, 0f);
            _root.pivot = Vector2.zero;
            // 36 covers the 30-pixel icon plus a gap before the bar, which RowFor also starts at x
            // 36; height grows later in Stack.
            _root.sizeDelta = new Vector2(36f + Plugin.CompanionBarWidth.Value, IconSize);
            ApplyLayout();
        }

        /// <summary>
        /// Returns the cached row for the kind, or builds one under the current root; new rows
        /// start hidden until Stack shows them.
        /// </summary>
        private Row RowFor(Kind kind, DemigodAbility ability, Demigod god, string art, Color color)
        {
            if (_rows[(int)kind] != null)
            {
                return _rows[(int)kind];
            }

            var rt = UiKit.Box(_root, kind.ToString(), 0f, 0f, _root.sizeDelta.x, IconSize);
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = Vector2.zero;

            // Prefers the companion art for this god, falling back to the ability's own icon.
            var icon = UiKit.Image(rt, "Icon", DemigodPanel.Nd.AbilityView.CompanionIcon(art, god != null ? god.DemigodName : null) ?? DemigodPanel.Nd.AbilityView.Icon(ability),
                Color.white);
            icon.preserveAspect = true;
            var irt = icon.rectTransform;
            irt.anchorMin = irt.anchorMax = new Vector2(0f, 0.5f);
            irt.pivot = new Vector2(0f, 0.5f);
            irt.anchoredPosition = Vector2.zero;
            irt.sizeDelta = new Vector2(IconSize, IconSize);

            var bar = HudBar.Create(rt, "Bar", HudBar.FillWidthFor(Plugin.CompanionBarWidth.Value), 20f, 13f);
            bar.Root.anchorMin = bar.Root.anchorMax = new Vector2(0f, 0.5f);
            bar.Root.pivot = new Vector2(0f, 0.5f);
            // Matches the 36 reserved in the root width: the 30-pixel icon plus a 6-pixel gap.
            bar.Root.anchoredPosition = new Vector2(36f, 0f);
            bar.SetColor(color);

            var row = new Row
            {
                Rt = rt,
                Icon = icon,
                Bar = bar
            };
            // Hidden until Stack decides it belongs in the current mask.
            rt.gameObject.SetActive(false);
            _rows[(int)kind] = row;
            return row;
        }

        /// <summary>Stack the shown bars upward from the bottom, wolf first.</summary>
        private void Stack(int mask)
        {
            // Rows are placed bottom-up in Kind order; with wolf and necks shown, the wolf sits at
            // 0 and the necks at 34, so y ends at 68 and the height is 64.
            var y = 0f;
            for (var i = 0; i < _rows.Length; i++)
            {
                var row = _rows[i];
                var show = (mask & (1 << i)) != 0;
                if (row == null)
                {
                    continue;
                }

                if (row.Rt.gameObject.activeSelf != show)
                {
                    row.Rt.gameObject.SetActive(show);
                }

                if (show)
                {
                    row.Rt.anchoredPosition = new Vector2(0f, y);
                    y += IconSize + RowGap;
                }
            }

            // The trailing gap is removed, and the dock never shrinks below one row, even with
            // nothing shown.
            var height = Mathf.Max(IconSize, y - RowGap);
            // The layout is reapplied after a height change so UiKit.OnScreen sees the new size.
            if (_root.sizeDelta.y != height)
            {
                _root.sizeDelta = new Vector2(_root.sizeDelta.x, height);
                ApplyLayout();
            }
        }

        /// <summary>
        /// The active flag is written only on change, and nothing happens before the root exists.
        /// </summary>
        private void SetVisible(bool visible)
        {
            if (_root != null && _root.gameObject.activeSelf != visible)
            {
                _root.gameObject.SetActive(visible);
            }
        }

        private static readonly Color WolfColor = new Color(0.85f, 0.3f, 0.25f);
        private static readonly Color MinionColor = new Color(0.62f, 0.85f, 0.3f, 1f);
        private static readonly Color GhostColor = new Color(0.75f, 0.85f, 0.95f, 1f);
        private static readonly Color NeckColor = new Color(0.25f, 0.8f, 0.8f);
        private static readonly Color GolemColor = new Color(0.62f, 0.56f, 0.48f);
        private static readonly Color SurtlingColor = new Color(0.95f, 0.5f, 0.15f);

        /// <summary>
        /// Per-kind cache of the last values written to the bar: A and B hold counts or percents
        /// depending on the kind, and C holds the neck activity stamp.
        /// </summary>
        private sealed class Row
        {
            public RectTransform Rt;
            public Image Icon;
            public HudBar Bar;
            public string Name;
            /// <summary>
            /// Starting at -1 makes the first tick always write the bar.
            /// </summary>
            public int A = -1;
            public int B = -1;
            public int C = -1;
        }

        /// <summary>
        /// Order sets the bitmask bits and the stacking order from the bottom; Count sizes the row
        /// array and must stay last.
        /// </summary>
        private enum Kind
        {
            Wolf,
            Minions,
            Ghost,
            Necks,
            Golem,
            Surtlings,
            Count
        }
    }
}
