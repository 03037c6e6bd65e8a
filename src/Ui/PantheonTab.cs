/*
 * Builds and drives the pantheon tab: a scrolling list with a pinned basics row above one row per
 * god, and a detail area with the selected god's card, figure, ability icons and a switch button.
 * Build lays out the widgets once. Rebuild takes the player's current demigod, rebuilds the list
 * only when the roster generation moves, and re-selects the previous god by key, else the player's
 * god, else the first. Selection, hover and click handlers update state and call Refresh, which
 * redraws only when the selection, hover, player god, sealed rows, config or player stats changed.
 * Card text is cached per god key.
 */
using System.Collections.Generic;
using DemigodPanel.Nd;
using NorseDemigods;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DemigodPanel.Ui
{
    // Each god's view: icon, name, epithet, the selected god's abilities
    // as icons (hover one to read it), and the description.
    internal sealed class PantheonTab : PanelTab
    {
        /// <summary>
        /// Row pitch of the list and also the step between ability icons; rows are drawn 4 px
        /// shorter to leave a gap.
        /// </summary>
        private const float RowH = 44f;
        private const float IconSize = 38f;
        private const float RowIconSize = 36f;

        private DemigodPanelView _view;
        private RectTransform _list;
        private ScrollRect _listScroll;

        private RectTransform _icons;
        private DetailsCard _details;
        private FigureView _figure;
        private RectTransform _godView;
        private BasicsView _basics;
        /// <summary>
        /// While true the basics view replaces the god view, and Refresh hands off to it.
        /// </summary>
        private bool _basicsSelected;
        private Image _basicsRow;
        private Button _become;
        private Demigod _god;   // the player's, or null
        private GodInfo _selected;
        private DemigodAbility _hoveredAbility;
        /// <summary>
        /// Entered when an ability icon is hovered and exited when that icon is left; Tick clears
        /// the hover once it reports expired.
        /// </summary>
        private readonly HoverHold _hold = new HoverHold();
        /// <summary>
        /// Card body text per god key, cleared by Rebuild, by a config change and by any player
        /// stat change.
        /// </summary>
        private readonly Dictionary<string, string> _cards = new Dictionary<string, string>();
        /// <summary>
        /// Sheets survive card cache clears and are reused when a god's card is rebuilt.
        /// </summary>
        private readonly Dictionary<string, NumberSheet> _sheets = new Dictionary<string, NumberSheet>();
        /// <summary>
        /// One sheet shared by whichever ability is hovered; Begin resets it before each card.
        /// </summary>
        private readonly NumberSheet _hoverSheet = new NumberSheet();
        /// <summary>
        /// The -1 starting values ensure the first CheckPlayerState sees a change; the negative
        /// level also keeps that first reading from pulsing.
        /// </summary>
        private int _stateLevel = -1, _stateUnarmed = -1, _stateTrophies = -1;
        private bool _stateInfused;
        /// <summary>
        /// Set when the level rose, consumed by the next god card built.
        /// </summary>
        private bool _pulseNext;
        /// <summary>
        /// Key whose ability icons are currently built; null forces BuildIcons on the next Select.
        /// </summary>
        private string _iconsFor;

        public override void Build(DemigodPanelView view, RectTransform root)
        {
            _view = view;

            UiKit.Inset(root, "LeftBg", 30, 190, 430, 520);

            UiKit.Text(root, Loc.T("$dgp_pantheon_intro"), 14, UiKit.Muted, TextAnchor.UpperLeft,
                44, 200, 402, 22, false, false, false);

            _list = UiKit.ScrollList(root, 30, 226, 430, 480, 88, out _listScroll);

            // Details, figure, icons and button all live under this box so ApplyBasics can hide
            // them with one SetActive.
            _godView = UiKit.Box(root, "GodView", 0, 0, 1400, 820);
            _details = new DetailsCard(_godView, 475, 190, 520, 520);
            _figure = new FigureView(_godView, 1010, 190, 360, 520);

            _icons = UiKit.Box(_godView, "Powers", 1020, 610, 340, IconSize);

            // The lambda reads _selected at click time, so the button always targets the current
            // selection.
            _become = UiKit.Button(_godView, string.Empty, 1040, 660, 300, RowH,
                () => _view.AskBecome(_selected));

            // What every star and every sacrifice does, for someone who has never played.
            _basics = new BasicsView(root, 475, 190, 895, 520);
        }

        public override void Rebuild(Demigod god)
        {
            _god = god;
            _cards.Clear();
            _shownSelected = null;   // force one pass on the next Refresh (text color lives there)
            // The roster is fetched before the generation is compared; the generation starts at
            // -1, so the first Rebuild always builds the list.
            var gods = NdBridge.Gods();
            if (_listGeneration != NdBridge.GodsGeneration)
            {
                _listGeneration = NdBridge.GodsGeneration;
                // Cleared so the icons are rebuilt even if the same key is selected in the new
                // list.
                _iconsFor = null;
                BuildList(gods);
            }

            // Matching by key keeps the selection across a list rebuild; the loop has no break, so
            // with duplicate keys the last one wins.
            GodInfo same = null;
            foreach (var g in gods)
            {
                if (_selected != null && g.Key == _selected.Key) same = g;
            }

            // No previous selection in the roster: fall back to the god whose type is the player's
            // demigod type.
            if (same == null)
            {
                foreach (var g in gods)
                {
                    if (god != null && g.Defaults.Type == god.GetType()) same = g;
                }
            }

            // Select always clears basics mode, so the flag is saved first and basics restored
            // afterwards.
            bool wasBasics = _basicsSelected;
            // An empty roster selects null, which Refresh shows as a blank card with the button
            // hidden.
            Select(same ?? (gods.Count > 0 ? gods[0] : null));
            if (wasBasics) ShowBasics();
        }

        public override void Tick()
        {
            // Only clears a live hover; an expired hold with nothing hovered costs no redraw.
            if (_hold.Expired() && _hoveredAbility != null)
            {
                _hoveredAbility = null;
                Refresh();
            }
        }

        // The panel closed under the cursor: drop the hover so the next open doesn't greet you
        // with a card describing an ability you merely glanced at last time.
        public override void Hidden()
        {
            _hold.Enter();
            _hoveredAbility = null;
        }

        private void BuildList(List<GodInfo> gods)
        {
            // Walks backwards by index; Unity's Destroy is deferred to the end of the frame, so
            // the children are still counted while looping.
            for (int i = _list.childCount - 1; i >= 0; i--) Object.Destroy(_list.GetChild(i).gameObject);
            _rows.Clear();

            // One extra slot for the basics row at index 0, which pushes each god down to (i + 1)
            // * RowH.
            int count = gods.Count + 1;
            var vp = _listScroll.viewport;
            // Example: 10 gods give 11 * 44 - 4 = 480 px; if that exceeds the viewport, rows lose
            // 30 px of width instead of 16 to clear the scrollbar.
            float contentH = count * RowH - 4f;
            bool bar = contentH > vp.rect.height;
            float rowW = 430f - (bar ? 30f : 16f);
            _list.sizeDelta = new Vector2(430f, contentH);
            // A rebuilt list always scrolls back to the top.
            _listScroll.verticalNormalizedPosition = 1f;

            BuildBasicsRow(rowW);

            for (int i = 0; i < gods.Count; i++)
            {
                var god = gods[i];
                var row = UiKit.Box(_list, god.Key, 8, (i + 1) * RowH, rowW, RowH - 4);
                var bg = row.gameObject.AddComponent<Image>();
                bg.sprite = UiKit.White;
                bg.color = UiKit.Row;

                // Text starts 12 px in without art and 50 px in with it, past the 6 px offset and
                // 36 px icon.
                float textX = 12;
                Image glyph = null;
                var icon = AbilityView.GodIcon(god.Key);
                if (icon != null)
                {
                    glyph = RowIcon(row, "GodIcon", icon);
                    textX = 50f;
                }

                float textW = rowW - textX - 8f;
                var name = UiKit.PanelText(row, "Name", god.DisplayName, 17, Color.white,
                    TextAlignmentOptions.TopLeft, textX, 2, textW, 22, true);
                UiKit.PanelText(row, "Epithet", Texts.Lore(god.Key, "epithet") ?? string.Empty, 13, UiKit.Muted,
                    TextAlignmentOptions.TopLeft, textX, 22, textW, 17, false);

                // The tag sits right-aligned in the last 140 px; Refresh fills it with your-god or
                // sealed.
                var tag = UiKit.PanelText(row, "Tag", string.Empty, 13, UiKit.Gold,
                    TextAlignmentOptions.MidlineRight, rowW - 140, 0, 130, RowH - 4, true);

                // Refresh recolors rows through these references, so they must match the list's
                // children.
                _rows.Add((god, bg, tag, name, glyph));
                // Rows are selected on click.
                UiKit.Hover(row.gameObject, null, null, () => Select(god));
            }
        }

        // A row's 36px square art, anchored to the row's left edge.
        private static Image RowIcon(RectTransform row, string name, Sprite sprite)
        {
            // Anchored and pivoted at the left middle, so the icon stays vertically centered 6 px
            // from the row's left edge.
            var img = UiKit.Image(row, name, sprite, Color.white, false);
            img.preserveAspect = true;
            var rt = img.rectTransform;
            var mid = new Vector2(0f, 0.5f);
            rt.anchorMax = mid;
            rt.anchorMin = mid;
            rt.pivot = new Vector2(0f, 0.5f);
            rt.anchoredPosition = new Vector2(6f, 0f);
            rt.sizeDelta = new Vector2(RowIconSize, RowIconSize);
            return img;
        }

        // The pinned first row, above the gods.
        private void BuildBasicsRow(float rowW)
        {
            // Placed at y = 0, above the first god at RowH.
            var row = UiKit.Box(_list, "Basics", 8, 0, rowW, RowH - 4);
            _basicsRow = row.gameObject.AddComponent<Image>();
            _basicsRow.sprite = UiKit.White;
            _basicsRow.color = UiKit.Row;

            RowIcon(row, "Icon", AbilityView.Fallback());
            float textX = 50f;

            UiKit.PanelText(row, "Name", Loc.T("$dgp_basics_title"), 17, UiKit.Gold,
                TextAlignmentOptions.TopLeft, textX, 2, rowW - textX - 8f, 22, true);
            UiKit.PanelText(row, "Epithet", Loc.T("$dgp_basics_row_sub"), 13, UiKit.Muted,
                TextAlignmentOptions.TopLeft, textX, 22, rowW - textX - 8f, 17, false);

            // Clicking the row switches to the basics view.
            UiKit.Hover(row.gameObject, null, null, ShowBasics);
        }

        public void ShowBasics()
        {
            _basicsSelected = true;
            _hoveredAbility = null;
            ApplyBasics();
        }

        private void ApplyBasics()
        {
            // Exactly one of the god view and the basics view is visible.
            _godView.gameObject.SetActive(!_basicsSelected);
            _basics.Show(_basicsSelected);
            if (_basicsRow != null) _basicsRow.color = _basicsSelected ? UiKit.RowSelected : UiKit.Row;
            if (_basicsSelected)
            {
                // Refresh returns early in basics mode, so god row highlights are cleared here
                // instead.
                foreach (var entry in _rows) entry.bg.color = UiKit.Row;
            }
        }

        private void Select(GodInfo god)
        {
            _basicsSelected = false;
            ApplyBasics();
            _selected = god;
            _hoveredAbility = null;
            // Icons are rebuilt only when the key changes; a null god gives a null key and an
            // empty icon strip.
            if (_iconsFor != god?.Key)
            {
                _iconsFor = god?.Key;
                BuildIcons();
            }
            Refresh();
        }

        // The god's loadout as a centered row of ability discs; hover one to read it.
        private void BuildIcons()
        {
            for (int i = _icons.childCount - 1; i >= 0; i--) Object.Destroy(_icons.GetChild(i).gameObject);
            if (_selected == null) return;

            var list = AbilityView.Sorted(_selected.Defaults.DefaultAbilities);
            float step = RowH;
            // Centers the strip in the 340 px box: with 5 abilities the width is 5 * 44 - 6 = 214
            // and x starts at (340 - 214) / 2 = 63.
            float x = (340 - (list.Count * step - 6f)) * 0.5f;
            foreach (var ability in list)
            {
                var slot = UiKit.Box(_icons, ability.GetType().Name, x, 0, IconSize, IconSize);
                var fill = slot.gameObject.AddComponent<Image>();
                fill.sprite = UiKit.White;
                // A transparent Image covers the whole slot so it can receive pointer events
                // across its full square.
                fill.color = Color.clear;

                Image icon;
                var disc = SlotArt.Socket(slot, "Socket", AbilityView.Icon(ability, _selected.Key), IconSize, out icon);
                UiKit.Fill(disc);

                var captured = ability;
                UiKit.Hover(slot.gameObject,
                    () => { _hold.Enter(); _hoveredAbility = captured; Refresh(); },
                    () => { if (_hoveredAbility == captured) _hold.Exit(); });
                x += step;
            }
        }

        // ---- refresh ----------------------------------------------------------

        // Level, unarmed skill, trophies and infusion change the card's numbers without changing
        // the selection; catch the change where it shows.
        private void CheckPlayerState()
        {
            Player player = Player.m_localPlayer;
            int level = Mathf.FloorToInt(NdBridge.Level(player));
            // Without a local player unarmed and trophies read as 0.
            int unarmed = player != null ? Mathf.FloorToInt(NdBridge.SkillLevel(player, Skills.SkillType.Unarmed)) : 0;
            int trophies = player != null ? player.m_trophies.Count : 0;
            bool infused = NdBridge.AbilitiesInfused(player);
            if (level == _stateLevel && unarmed == _stateUnarmed && trophies == _stateTrophies
                && infused == _stateInfused)
            {
                return;
            }
            // Pulses only on a rise over an earlier recorded level; a drop or a change in other
            // stats clears it.
            _pulseNext = _stateLevel >= 0 && level > _stateLevel;
            _stateLevel = level;
            _stateUnarmed = unarmed;
            _stateTrophies = trophies;
            _stateInfused = infused;
            _cards.Clear();
            // Clearing the shown selection forces Refresh past its early return.
            _shownSelected = null;
        }

        public override void Refresh()
        {
            // A hidden tab does nothing, so player stat changes are only noticed while it is
            // visible.
            if (Root == null || !Root.activeInHierarchy) return;
            CheckPlayerState();
            if (_basicsSelected)
            {
                _basics.Refresh();
                return;
            }

            // The config changed: every cached card belongs to the old config.
            if (_shownConfig != NdEvents.ConfigVersion)
            {
                _shownConfig = NdEvents.ConfigVersion;
                _cards.Clear();
                _shownSelected = null;
                NdBridge.Gods();   // pick up the change before diffing the list

                // The roster changed: the rows belong to the old list.
                if (_listGeneration != NdBridge.GodsGeneration)
                {
                    // Rebuild ends in Select and a second Refresh; the config version is already
                    // recorded, so this branch does not repeat.
                    Rebuild(_god);
                    return;
                }
            }

            // Gods sealed or freed change their rows' tint behind our back.
            long sealed_ = 0;
            // One bit per disabled row, for the first 64 rows only; rows 0 and 2 sealed give 5.
            for (int i = 0; i < _rows.Count && i < 64; i++)
            {
                if (_rows[i].info.Disabled) sealed_ |= 1L << i;
            }

            // The shown fields are typed object, so these are reference comparisons; a null shown
            // selection always fails when something is selected.
            if (_selected == _shownSelected && _hoveredAbility == _shownHover && _god == _shownGod
                && sealed_ == _shownSealed)
            {
                return;
            }

            _shownSelected = _selected;
            _shownHover = _hoveredAbility;
            _shownGod = _god;
            _shownSealed = sealed_;

            foreach (var (info, bg, tag, name, glyph) in _rows)
            {
                // Selection matches by key, while the player's god matches by type.
                bool selected = _selected != null && info.Key == _selected.Key;
                bool current = _god != null && info.Defaults.Type == _god.GetType();

                bg.color = selected ? UiKit.RowSelected : UiKit.Row;
                if (name != null) name.color = info.Disabled ? UiKit.Muted : Color.white;

                // The art dims with the name.
                if (glyph != null) glyph.color = info.Disabled
                    ? new Color(1f, 1f, 1f, 0.45f) : Color.white;

                // Your-god takes precedence over sealed; otherwise the tag is blank.
                string stamp = current ? Loc.T("$dgp_your_god")
                    : info.Disabled ? Loc.T("$dgp_sealed") : string.Empty;
                // Skips the assignment when unchanged, avoiding a text relayout.
                if (tag.text != stamp) tag.text = stamp;
            }

            if (_selected == null)
            {
                _details.Show(null, null, string.Empty, string.Empty, string.Empty, null, null);
                _figure.Show(null, string.Empty);
                _become.gameObject.SetActive(false);
                return;
            }

            _figure.Show(_selected.Key, _selected.DisplayName);

            if (_hoveredAbility != null)
            {
                var ability = _hoveredAbility;
                // True when the player has no demigod or a different one than the selected god.
                bool otherGod = _god == null || _selected.Defaults.Type != _god.GetType();
                _hoverSheet.SetPlayer(Player.m_localPlayer, otherGod);
                _hoverSheet.Begin();
                // A null result falls back to the ability's own tooltip and appends the template
                // note.
                string taught = Texts.Ours(ability, _selected.Key, string.Empty, _hoverSheet);
                string body = Texts.Header(Loc.T("$dgp_cost")) + "\n" + Texts.CostLine(ability)
                    + "\n\n" + Texts.Header(Loc.T("$dgp_description")) + "\n"
                    + (taught ?? AbilityView.Safe(ability.GetTooltip));
                if (taught == null) body += "\n\n<size=85%>" + Loc.T("$dgp_template_note") + "</size>";
                _details.Show(ability, AbilityView.Icon(ability, _selected.Key),
                    ability.DisplayName, Texts.KindLabel(ability) + "  ·  " + AbilityView.KeyLabelOf(ability),
                    body, _hoverSheet, null, true);
            }
            else
            {
                NumberSheet sheet;
                var god = _selected;
                bool otherGod = _god == null || _selected.Defaults.Type != _god.GetType();
                string pulse = null;
                // Sheets are created lazily and kept per key.
                if (!_sheets.TryGetValue(_selected.Key, out sheet))
                {
                    sheet = new NumberSheet();
                    _sheets[_selected.Key] = sheet;
                }
                // The card and its sheet are built only on a cache miss; later refreshes reuse the
                // cached text with a null pulse.
                if (!_cards.TryGetValue(_selected.Key, out var body))
                {
                    sheet.SetPlayer(Player.m_localPlayer, otherGod);
                    // After a level gain, the card is built with a pulse on the changed numbers.
                    body = _pulseNext
                        ? sheet.BuildWithPulse(() => Texts.GodBody(god, sheet, otherGod), out pulse)
                        : Texts.GodBody(god, sheet, otherGod);
                    _cards[_selected.Key] = body;
                }
                // Cleared either way, so a pulse shows only on the card built right after a level
                // gain.
                _pulseNext = false;
                _details.Show(_selected, null, _selected.DisplayName, Texts.Lore(_selected.Key, "epithet") ?? string.Empty,
                    body, sheet, pulse);
            }

            bool current_ = _god != null && _selected.Defaults.Type == _god.GetType();
            _become.gameObject.SetActive(true);
            // The button works only for a god that is not yours, not sealed, and when switching is
            // allowed.
            _become.interactable = !current_ && !_selected.Disabled && NdBridge.CanSwitch;
            UiKit.SetLabel(_become, current_ ? Loc.T("$dgp_current")
                : _selected.Disabled ? Loc.T("$dgp_sealed_button")
                : Loc.F("$dgp_become", _selected.DisplayName));
        }

        // ---- data -------------------------------------------------------------

        private readonly List<(GodInfo info, Image bg, TMP_Text tag, TMP_Text name, Image glyph)> _rows =
            new List<(GodInfo info, Image bg, TMP_Text tag, TMP_Text name, Image glyph)>();
        /// <summary>
        /// -1 makes the first Rebuild build the list.
        /// </summary>
        private int _listGeneration = -1;
        /// <summary>
        /// Object-typed so Refresh compares by reference; null forces the next redraw.
        /// </summary>
        private object _shownSelected;
        private object _shownHover;
        private object _shownGod;
        private long _shownSealed = -1;
        /// <summary>
        /// -1 makes the first visible Refresh treat the config as changed and clear the cached
        /// cards.
        /// </summary>
        private int _shownConfig = -1;
    }
}
