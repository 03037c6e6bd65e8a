using System;
using System.Collections.Generic;
using DemigodPanel.Logic;
using DemigodPanel.Nd;
using NorseDemigods;
using UnityEngine;
using UnityEngine.UI;

namespace DemigodPanel.Ui
{
    /// <summary>
    /// The subject of the details column: hovered wins, otherwise whatever was pinned, otherwise
    /// the very first ability the god has, so the pane starts filled and stays after the cursor leaves.
    /// </summary>
    internal sealed class AbilitiesTab : PanelTab
    {
        private const int PerRow = 5;
        private const float CellW = 84f, CellH = 104f, Tile = 56f;

        private RectTransform _list;
        private DetailsCard _details;
        private FigureView _figure;
        private Demigod _god;
        private readonly NumberSheet _sheet = new NumberSheet();
        /// <summary>
        /// _items and _marks run in parallel, one entry per cell or row. _keyLabels covers only the
        /// leading ability indices, so its index i lines up with _items[i].
        /// </summary>
        private readonly List<object> _items = new List<object>();   // hover subject per index
        private readonly List<Image> _marks = new List<Image>();     // selection highlight per index
        private readonly List<Text> _keyLabels = new List<Text>();   // bracketed stored keyname per ability tile
        /// <summary>
        /// The list holds each row's runtime type in build order, abilities first and then non-null
        /// traits. Rebuild compares it against the new god's rows, and a match means the existing
        /// cells can be reused.
        /// </summary>
        private readonly List<Type> _layout = new List<Type>();      // rebuild signature: the row SET
        private readonly List<Type> _now = new List<Type>();
        private int _abilityCount;                                  // how many marks are ability tiles (the rest are trait rows)
        private int _pinned = -1, _hovered = -1;
        private readonly HoverHold _hold = new HoverHold();

        private int _shownLevel = -1, _shownCooldown = -1, _shownEnergy = -1, _shownActiveMask = -1, _shownConfig = -1, _shownUnarmed = -1, _shownTrophies = -1;
        private object _shownSubject;
        private int _shownGear;
        private bool _shownActive, _shownInfused;

        public override void Build(DemigodPanelView view, RectTransform root)
        {
            UiKit.Inset(root, "LeftBg", 30f, 190f, 430f, 520f);
            _list = UiKit.Box(root, "List", 30f, 190f, 430f, 520f);

            // The DETAILS card owns the middle column.
            _details = new DetailsCard(root, 475f, 190f, 520f, 520f);
            // The 3D figure rides on the right.
            _figure = new FigureView(root, 1010f, 190f, 360f, 520f);
        }

        public override void Rebuild(Demigod god)
        {
            _god = god;

            // Invalidate the shown subject so the first Refresh after this recomputes
            // against the new god's numbers.
            _shownSubject = null;
            // Resetting the shown level to -1 also makes levelChanged false on the first Refresh
            // after a rebuild, so switching gods never pulses.
            _shownLevel = -1;
            if (god == null) { Clear(); _figure.Show(null, string.Empty); return; }
            _figure.Show(god.DemigodName, NdBridge.GodDisplayName(god.DemigodName));

            var abilities = AbilityView.Sorted(god.Abilities?.Values);

            // Same abilities in the same order and the same traits: rebind instead of tearing down
            // every cell and row.
            if (SameLayout(abilities, god.DefaultAttributes)) { Rebind(abilities, god.DefaultAttributes); return; }

            Clear();

            // One rail. Active first with its heading, then Passive with its own.
            float y = 10f;
            UiKit.Text(_list, Loc.T("$dgp_active"), 18, UiKit.Orange, TextAnchor.UpperLeft, 14f, y, 402f, 24f, true);
            y += 32f;
            // Tiles fill left to right, PerRow to a row. For example, i = 6 lands in column 1 of
            // row 1, at x = 8 + 84 = 92 and y + 104.
            for (int i = 0; i < abilities.Count; i++) AddTile(abilities[i], 8f + (i % PerRow) * CellW, y + (i / PerRow) * CellH);
            _abilityCount = abilities.Count;
            // Ceiling division for the row count. Seven abilities give (7 + 4) / 5 = 2 rows, which
            // advances y by 208 + 4. Zero abilities give 0 rows, so the Passive heading follows
            // directly.
            y += ((abilities.Count + PerRow - 1) / PerRow) * CellH + 4f;

            UiKit.Text(_list, Loc.T("$dgp_passive"), 18, UiKit.Orange, TextAnchor.UpperLeft, 14f, y, 402f, 24f, true);
            y += 30f;
            if (god.DefaultAttributes != null)
                foreach (var trait in god.DefaultAttributes.Values)
                    if (trait != null) { AddTraitRow(trait, y); y += 27f; }

            // The first ability starts pinned so the details pane is filled at once. A god with no
            // abilities has nothing pinned and shows the hover hint.
            _pinned = abilities.Count > 0 ? 0 : -1;
            UpdateHighlights();
        }

        private void Clear()
        {
            _items.Clear(); _marks.Clear(); _keyLabels.Clear(); _layout.Clear(); _abilityCount = 0;
            _pinned = -1; _hovered = -1;
            // Children are destroyed from the last index down, so the indices still to be read do
            // not shift during the loop.
            for (int i = _list.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(_list.GetChild(i).gameObject);
        }

        // The row SET is the rebuild condition, kept so everything else can ride the Refresh diff.
        private bool SameLayout(List<DemigodAbility> abilities, Dictionary<Type, DemigodAttribute> traits)
        {
            _now.Clear();
            foreach (var a in abilities) _now.Add(a.GetType());
            if (traits != null) foreach (var t in traits.Values) if (t != null) _now.Add(t.GetType());
            return RowLayout.Same(_layout, _now);
        }

        private void Rebind(List<DemigodAbility> abilities, Dictionary<Type, DemigodAttribute> traits)
        {
            // Writing by index relies on SameLayout having confirmed that the ability and trait
            // counts match the cells already built.
            for (int i = 0; i < abilities.Count; i++) _items[i] = abilities[i];
            if (traits != null)
            {
                int k = abilities.Count;
                foreach (var t in traits.Values) if (t != null) _items[k++] = t;
            }
            // The cells stay put, so the key labels are the one thing to repaint here.
            RefreshKeyLabels();
            UpdateHighlights();
        }

        private void AddTile(DemigodAbility ability, float x, float y)
        {
            // The index is taken before the Add calls below, so it equals this cell's position in
            // every parallel list. Each hover closure captures its own copy.
            int index = _items.Count;
            var cell = UiKit.Box(_list, ability.GetType().Name, x, y, CellW, CellH - 4f);
            var hilite = cell.gameObject.AddComponent<Image>();
            hilite.sprite = UiKit.White;
            hilite.color = Color.clear;

            DemigodPanelView.Place(SlotArt.Socket(cell, "Socket", AbilityView.Icon(ability), Tile, out _), 14f, 4f, Tile, Tile);

            // The stored keyname under the icon ties the tile to the key that triggers it.
            var keyLabel = UiKit.Text(cell, AbilityView.KeyLabelOf(ability), 11, UiKit.Gold,
                TextAnchor.UpperCenter, 0f, Tile + 6f, CellW, 14f, true);
            UiKit.Text(cell, ability.DisplayName, 12, Color.white, TextAnchor.UpperCenter, 0f, Tile + 20f, CellW, 30f, false)
                .lineSpacing = 0.85f;

            _items.Add(ability);
            _marks.Add(hilite);
            _keyLabels.Add(keyLabel);
            _layout.Add(ability.GetType());
            UiKit.Hover(cell.gameObject, () => Hover(index), () => Unhover(index), () => Pin(index));
        }

        private void AddTraitRow(DemigodAttribute trait, float y)
        {
            int index = _items.Count;
            var row = UiKit.Box(_list, trait.GetType().Name, 8f, y, 414f, 25f);
            var hilite = row.gameObject.AddComponent<Image>();
            hilite.sprite = UiKit.White;
            hilite.color = UiKit.Row;

            UiKit.Text(row, "◆  " + trait.DisplayName, 15, UiKit.Ice, TextAnchor.MiddleLeft, 10f, 0f, 394f, 25f, false);

            _items.Add(trait);
            _marks.Add(hilite);
            _layout.Add(trait.GetType());
            UiKit.Hover(row.gameObject, () => Hover(index), () => Unhover(index), () => Pin(index));
        }

        // Entering supersedes: a cell sliding onto the one being left must not be undone by that one's Exit.
        private void Hover(int index) { _hold.Enter(); _hovered = index; UpdateHighlights(); Refresh(); }

        // Leaving does not clear at once: the hold lets the cursor move between cells without the pane
        // flashing back to the pinned entry at every step; Tick clears once the hold has expired.
        private void Unhover(int index)
        {
            if (_hovered != index) return;
            _hold.Exit();
        }

        public override void Tick()
        {
            // The hover clears only once the hold has run out and something is still hovered.
            // Otherwise the pane keeps showing the last hovered entry.
            if (!_hold.Expired() || _hovered < 0) return;
            _hovered = -1;
            UpdateHighlights();
            Refresh();
        }

        public override void Hidden()
        {
            // Hiding drops the hover at once instead of waiting out the hold, so the tab reopens
            // showing the pinned entry.
            _hold.Enter();
            _hovered = -1; UpdateHighlights();
        }

        private void Pin(int index) { _pinned = index; UpdateHighlights(); Refresh(); }

        private void UpdateHighlights()
        {
            for (int i = 0; i < _marks.Count; i++)
            {
                var m = _marks[i];
                if (m == null) continue;
                // Trait rows fall back to their row band and ability tiles fall back to clear.
                // Pinned takes precedence over hovered.
                var baseColor = i >= _abilityCount ? UiKit.Row : Color.clear;   // traits keep their band; tiles only tint when selected
                m.color = i == _pinned ? UiKit.RowSelected : (i == _hovered ? UiKit.RowHover : baseColor);
            }
        }

        // The binding is live: a changed key repaints the label at the next refresh instead of after a restart.
        // Called on a rebind and from Refresh when the config version moved.
        private void RefreshKeyLabels()
        {
            for (int i = 0; i < _keyLabels.Count && i < _items.Count; i++)
            {
                if (!(_items[i] is DemigodAbility ability)) continue;
                string now = AbilityView.KeyLabelOf(ability);
                // The text is only assigned when it differs, so an unchanged label is never
                // dirtied.
                if (_keyLabels[i].text != now) _keyLabels[i].text = now;
            }
        }

        // The entry at the given index, or null when the index is out of range.
        private object Item(int index) => index >= 0 && index < _items.Count ? _items[index] : null;

        public override void Refresh()
        {
            // While the tab is hidden nothing is recorded. The next visible Refresh therefore
            // compares against what was last actually shown.
            if (Root == null || !Root.activeInHierarchy) return;
            var player = Player.m_localPlayer;
            if (_god == null || player == null) { _details.Show(null, null, string.Empty, string.Empty, string.Empty, null, null, false); return; }
            // Key labels are repainted before the skip check, because a key change alone does not
            // alter any tile's subject.
            if (_shownConfig != NdEvents.ConfigVersion) RefreshKeyLabels();

            // Skip the rebuild entirely when the displayed ability/trait and the player state it
            // depends on are unchanged.
            object subject = Item(_hovered) ?? Item(_pinned);
            int level = Mathf.FloorToInt(NdBridge.Level(player));
            bool infused = NdBridge.AbilitiesInfused(player);

            int cooldown = -1;
            bool abilityActive = false;
            if (subject is DemigodAbility a)
            {
                var cd = player.GetSEMan().GetStatusEffect(AbilityView.CooldownHash(a));
                // Rounding up means 0.2 seconds left shows as 1. The signature changes once per
                // second, which is about how often a running cooldown repaints.
                cooldown = cd != null ? Mathf.CeilToInt(cd.GetRemaningTime()) : -1;
                abilityActive = a.IsActive;
            }

            // Energy joins the signature so the numbers follow it while an ability drains it.
            var status = NdBridge.StatusOf(player);
            int energy = status != null ? status.Energy : -1;
            // Gear joins the signature so a set bonus appearing or disappearing without a level change repaints.
            int gearNow = GearStamp(player);
            int activeMask = ActiveMask(_god);
            int unarmed = Mathf.FloorToInt(NdBridge.SkillLevel(player, Skills.SkillType.Unarmed));
            int trophies = player.m_trophies.Count;

            // The skip condition is everything the build reads.
            if (subject == _shownSubject && level == _shownLevel && cooldown == _shownCooldown
                && abilityActive == _shownActive && infused == _shownInfused && energy == _shownEnergy
                && gearNow == _shownGear && activeMask == _shownActiveMask && _shownConfig == NdEvents.ConfigVersion
                && unarmed == _shownUnarmed && trophies == _shownTrophies) return;
            // A pulse happens only when the same subject is still shown and the level rose from a
            // real previous value. A drop in level, or a change of subject, does not pulse.
            bool levelChanged = subject == _shownSubject && _shownLevel >= 0 && level > _shownLevel;
            _shownEnergy = energy; _shownGear = gearNow; _shownUnarmed = unarmed; _shownTrophies = trophies; _shownActiveMask = activeMask;
            _shownConfig = NdEvents.ConfigVersion;
            _shownSubject = subject; _shownLevel = level; _shownCooldown = cooldown; _shownActive = abilityActive; _shownInfused = infused;

            // The sheet sizes itself from the local player; its remembered values are kept only
            // when the level went up, so the change can pulse.
            _sheet.SetPlayer(player);
            // When the level did not rise, the sheet's remembered values are dropped so that
            // nothing is compared against a stale subject.
            if (!levelChanged) _sheet.ForgetValues();

            switch (subject)
            {
                case DemigodAbility ability:
                    // The body is built into a string first and the sheet is handed to the card alongside it.
                    string body = _sheet.BuildWithPulse(() => { _sheet.Begin(); return Texts.AbilityBody(ability, player, level, infused, _sheet); }, out string pulse);
                    _details.Show(ability, AbilityView.Icon(ability), ability.DisplayName, Texts.KindLabel(ability) + "  ·  " + AbilityView.KeyLabelOf(ability), body, _sheet,
                        levelChanged ? pulse : null, true);
                    break;

                case DemigodAttribute t:
                    string god = _god != null ? _god.DemigodName : null;   // the trait's god line parses variables out of THIS god's description
                    string tBody = _sheet.BuildWithPulse(() => { _sheet.Begin(); return Texts.TraitBody(t, level, true, god, _sheet); }, out string tPulse);
                    _details.Show(t, null, t.DisplayName, Loc.T("$dgp_kind_trait"),
                        tBody, _sheet, levelChanged ? tPulse : null, false);
                    break;

                default:
                    _details.Show(null, null, string.Empty, string.Empty, Loc.T("$dgp_hover_hint"), null, null, false);
                    break;
            }
        }

        // One bit per ability of the god, set while that ability is active.
        internal static int ActiveMask(Demigod god)
        {
            // For example, if the first and third abilities are active, the mask is 0b101 = 5.
            // Bits follow the dictionary's enumeration order. Past 32 abilities the shifted bit
            // becomes 0, so later abilities add nothing.
            int m = 0, bit = 1;
            if (god?.Abilities != null)
                foreach (var candidate in god.Abilities.Values)
                {
                    if (candidate.IsActive) m |= bit;
                    bit <<= 1;
                }
            return m;
        }

        /// <summary>
        /// The stamp hashes the identity of the equipped slot objects, not their contents. Swapping
        /// in a different item instance changes the stamp even if the item is otherwise identical.
        /// </summary>
        internal static int GearStamp(Player p)
        {
            // When every slot is empty, the result is 17 × 31^5 = 486695567. The arithmetic is
            // unchecked, so large hashes wrap around instead of throwing.
            int h = 17;
            h = (h * 31) + (p.m_helmetItem != null ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.m_helmetItem) : 0);
            h = (h * 31) + (p.m_chestItem != null ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.m_chestItem) : 0);
            h = (h * 31) + (p.m_legItem != null ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.m_legItem) : 0);
            // The weapon comes from GetCurrentWeapon rather than a slot field, so whatever that
            // call returns counts as the weapon.
            var weapon = p.GetCurrentWeapon();
            h = (h * 31) + (weapon != null ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(weapon) : 0);
            h = (h * 31) + (p.m_leftItem != null ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.m_leftItem) : 0);
            return h;
        }
    }
}
