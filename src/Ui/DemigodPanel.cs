/*
 * Builds and runs the demigod panel: a wood window with a header naming the local player's god,
 * three tabs (abilities, perks, pantheon) and an XP footer, plus a modal confirm dialog and a
 * small key-handling component. DemigodPanelView reads the mod only through NdBridge and NdEvents:
 * SyncGod notices a new god or version, ShowTab rebuilds the shown tab lazily through EnsureBuilt,
 * and RefreshNow repaints it. Build must run before anything else, because every other method
 * relies on the widgets it creates. Input blocking is paired across open and close, and Back
 * defers the release to a later call. Choosing a god runs AskBecome, then ConfirmDialog, then
 * Become, then a pending tab that Update or LateUpdate opens once the change has settled.
 */
using System;
using System.Collections;
using System.Text;
using DemigodPanel.Diagnostics;
using DemigodPanel.Logic;
using DemigodPanel.Nd;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace DemigodPanel.Ui
{
    // ------------------------------------------------------------------
    // The panel. A view: it owns widgets and reads the mod through NdBridge.
    // ------------------------------------------------------------------
    internal sealed class DemigodPanelView
    {
        // ---- layout ----
        public const float Width   = 1400f;
        public const float Height  = 820f;
        /// <summary>
        /// Content starts at 190, just under the tab divider at 180, and runs 520 down to 710; the
        /// footer sits 14 below that.
        /// </summary>
        public const float ContentY = 190f;
        public const float ContentH = 520f;
        /// <summary>
        /// Three content columns across the 1400-wide panel: left 30 to 460, middle 475 to 995,
        /// right 1010 to 1370, leaving 15 between columns and 30 at each edge.
        /// </summary>
        public const float LeftX  = 30f,  LeftW  = 430f;
        public const float MidX   = 475f, MidW   = 520f;
        public const float RightX = 1010f, RightW = 360f;

        /// <summary>
        /// Seconds between timed repaints while the panel is open; RefreshNow restarts the
        /// countdown, so any forced repaint also delays the next timed one.
        /// </summary>
        private const float RefreshSeconds = 0.5f;

        // ---- tabs ----
        public const int TabAbilities = 0;
        /// <summary>
        /// Indices 0 to 2 double as positions in _tabButtons, _tabLabels, _tabs and the built
        /// stamps, so they must stay 0, 1 and 2.
        /// </summary>
        public const int TabPerks = 1;
        public const int TabPantheon = 2;

        // ---- state ----
        private GameObject _panel;
        private Text _godName, _godSub;
        private Image _godIcon;
        private Button _change;
        private readonly Button[] _tabButtons = new Button[3];
        private readonly Text[] _tabLabels = new Text[3];
        private readonly PanelTab[] _tabs = new PanelTab[3];
        /// <summary>
        /// Records, per tab, the god and version its content was last built for; EnsureBuilt asks
        /// it whether a rebuild is due.
        /// </summary>
        private readonly TabStamps _built = new TabStamps(3);
        /// <summary>
        /// Compared with NdEvents.Version in SyncGod; a mismatch counts as a change even when the
        /// god object is the same.
        /// </summary>
        private int _builtVersion = -1;   // -1: nothing synced yet
        /// <summary>
        /// Index of the tab currently shown; Update ticks only this tab and Close hides only this
        /// one.
        /// </summary>
        private int _tab;
        /// <summary>
        /// Null while the local player has no god, in which case ShowTab forces the pantheon tab.
        /// </summary>
        private NorseDemigods.Demigod _god;

        private Text _levelText;
        private Image _xpFill;
        private HudBar _xpBar;            // ornate bar when it can be built
        private Text _xpText, _capText;

        private ConfirmDialog _confirm;
        private float _refresh;
        private PanelInput _input;

        // ---- open/close bookkeeping ----
        private int _toggledFrame = -1;   // Time.frameCount of the last open or close
        private int _pendingTab = -1;     // tab to open once the ability list is real
        // every number shown last time, so a refresh with nothing new does
        // no label work at all
        private int _hfLevel = -1, _hfRaw = -1, _hfAcc = -1, _hfTrophies = -1;
        private int _hfTab = -1, _hfVersion = -1, _hfConfig = -1;
        /// <summary>
        /// Compared by reference, so only the very same god instance matches the stamp.
        /// </summary>
        private object _hfGod;

        // true while WarmUp keeps the panel active but invisible
        private bool _warming;
        /// <summary>
        /// Added in Build; WarmUp uses it to keep the active panel invisible and click-through.
        /// </summary>
        private CanvasGroup _group;

        // ==============================================================
        // Building
        // ==============================================================

        public bool IsOpen => _panel != null && _panel.activeSelf && !_warming;
        public void ApplyScale() { if (_panel != null) UiKit.FitToScreen((RectTransform)_panel.transform, Width, Height); }
        /// <summary>
        /// True only during the frame in which the panel last opened or closed.
        /// </summary>
        public bool ToggledThisFrame => _toggledFrame == Time.frameCount;
        public PantheonTab Pantheon => (PantheonTab)_tabs[TabPantheon];

        /// <summary>
        /// Must run once before any other member is used; it creates every widget, then builds each
        /// tab into its own full-panel holder and hides it until ShowTab picks it.
        /// </summary>
        public void Build()
        {
            // native wood panel
            _panel = GUIManager.Instance.CreateWoodpanel(
                GUIManager.CustomGUIFront.transform,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero,
                Width, Height, draggable: false);
            _panel.name = "DemigodPanel";
            // Starts hidden; only Open or WarmUp activate it.
            _panel.SetActive(false);
            _group = _panel.AddComponent<CanvasGroup>();
            var t = _panel.transform;

            UiKit.Text(t, Loc.T("$dgp_title").ToUpperInvariant(), 38, UiKit.Orange,
                TextAnchor.UpperCenter, 0f, 14f, Width, 48f, true, true);
            // Name and subline are centred in an 800-wide strip from 300 to 1100; PlaceGodIcon
            // later measures their text to slide the icon beside them.
            _godName = UiKit.Text(t, string.Empty, 28, Color.white, TextAnchor.UpperCenter, 300f, 62f, 800f, 36f, stretch: true);
            _godSub = UiKit.Text(t, string.Empty, 16, UiKit.Muted, TextAnchor.UpperCenter, 300f, 98f, 800f, 24f);
            _godIcon = UiKit.Image(t, "GodIcon", null, Color.white, false);
            _godIcon.preserveAspect = true;
            // Only the y of 64 lasts; PlaceGodIcon recomputes x on every header rewrite.
            Place(_godIcon.rectTransform, 0, 64, 52, 52);
            _godIcon.enabled = false;
            // Jumps to the pantheon tab; the header refresh hides this button while that tab is
            // shown.
            _change = UiKit.Button(t, Loc.T("$dgp_change"), 1150f, 70f, 200f, 40f, () => ShowTab(TabPantheon));

            // close "X"
            UiKit.Button(t, "X", Width - 62f, 18f, 40f, 40f, Close);

            var tabDefs = new[] { Loc.T("$dgp_tab_abilities"), Loc.T("$dgp_tab_perks"), Loc.T("$dgp_tab_pantheon") };
            for (int i = 0; i < 3; i++)
            {
                // Copied for the closure, because a for loop shares one variable and every button
                // would otherwise open index 3, where the loop ends.
                int idx = i;
                // Buttons sit 220 apart starting at x 30: at 30, 250 and 470.
                _tabButtons[i] = UiKit.Button(t, tabDefs[i], LeftX + i * 220f, 132f, 210f, 40f, () => ShowTab(idx));
                _tabLabels[i] = _tabButtons[i].GetComponentInChildren<Text>();
            }
            var div = UiKit.Image(t, "Divider", UiKit.White, new Color(1f, 0.85f, 0.6f, 0.15f));
            // The divider spans 1340, the panel width less 30 on each side, at y 180.
            Place(div.rectTransform, LeftX, 180, Width - 2 * LeftX, 2f);

            _tabs[TabAbilities] = new AbilitiesTab();
            _tabs[TabPerks] = new PerksTab();
            _tabs[TabPantheon] = new PantheonTab();
            foreach (var tab in _tabs)
            {
                // Each holder covers the whole panel, so tabs place their content in panel
                // coordinates using the layout constants.
                var holder = UiKit.Box(t, tab.GetType().Name, 0f, 0f, Width, Height);
                tab.Root = holder.gameObject;
                tab.Build(this, holder);
                tab.Root.SetActive(false);
            }

            BuildFooter(t);

            // The dialog and the input host are parented to the GUI front rather than the panel,
            // so hiding the panel leaves them active.
            _confirm = new ConfirmDialog(GUIManager.CustomGUIFront.transform);
            var inputHost = new GameObject("DemigodPanelInput");
            inputHost.transform.SetParent(GUIManager.CustomGUIFront.transform, false);
            _input = inputHost.AddComponent<PanelInput>();
            _input.View = this;
            ApplyScale();
        }

        private void BuildFooter(Transform t)
        {
            const float footer = ContentY + ContentH + 14f;          // 724

            _levelText = UiKit.Text(t, string.Empty, 22, UiKit.Orange, TextAnchor.MiddleLeft,
                LeftX, footer, 200f, 30f, true);

            // ornate bar when HudBar can be built; the flat bar otherwise
            _xpBar = HudBar.Create(t, "XpBar", HudBar.FillWidthFor(904f), 26f, 16f);
            if (_xpBar != null)
            {
                var r = _xpBar.Root;
                r.anchorMin = r.anchorMax = new Vector2(0f, 1f);     // top-left corner
                r.pivot = new Vector2(0f, 0.5f);
                // The bar starts at x 228 and is centred 15 below the footer top, in line with the
                // 30-high level text beside it.
                r.anchoredPosition = new Vector2(LeftX + 198f, -(footer + 15f));
                _xpBar.SetColor(ElementColors.Xp);
                _xpText = UiKit.Text(t, string.Empty, 18, Color.white, TextAnchor.MiddleRight,
                    Width - LeftX - 230f, footer, 230f, 30f, true);
                _capText = UiKit.Text(t, string.Empty, 16, UiKit.Muted, TextAnchor.MiddleCenter,
                    LeftX, footer + 36f, Width - 2 * LeftX, 26f);
                // The ornate path returns early, so _xpFill stays null and SetXpFill drives only
                // the HudBar.
                return;
            }

            // Flat fallback: a 904-wide frame from 228 to 1132, the width the ornate bar was sized
            // for, holding an inset background and a horizontal filled image.
            var frame = UiKit.Image(t, "XpFrame", UiKit.White, new Color(0.55f, 0.42f, 0.26f, 0.9f));
            Place(frame.rectTransform, LeftX + 198f, footer + 3f, 904f, 24f);
            var bg = UiKit.Image(frame.transform, "XpBg", UiKit.White, new Color(0.06f, 0.05f, 0.04f, 0.95f));
            UiKit.Fill(bg.rectTransform, 2f);
            _xpFill = UiKit.Image(bg.transform, "XpFill", UiKit.White, new Color(0.95f, 0.70f, 0.25f, 0.95f));
            // The Filled type lets fillAmount, from 0 to 1, crop the image horizontally instead of
            // resizing it.
            _xpFill.type = Image.Type.Filled;
            _xpFill.fillMethod = Image.FillMethod.Horizontal;
            _xpFill.fillAmount = 0f;
            UiKit.Fill(_xpFill.rectTransform, 1f);
            // The XP text is right-aligned in a box starting at x 1140, so it ends 30 from the
            // panel edge.
            _xpText = UiKit.Text(t, string.Empty, 18, Color.white, TextAnchor.MiddleRight,
                Width - LeftX - 230f, footer, 230f, 30f, true);
            _capText = UiKit.Text(t, string.Empty, 16, UiKit.Muted, TextAnchor.MiddleCenter,
                LeftX, footer + 36f, Width - 2 * LeftX, 26f);
        }

        // top-left anchored, top-left pivot: content states its position down and right
        public static void Place(RectTransform rt, float x, float y, float w, float h)
        {
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            // y is negated because, with a top pivot and top anchors, moving down is a negative
            // offset.
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(w, h);
        }

        // ==============================================================
        // Warm-up: build the tabs ahead of the first open
        // ==============================================================

        // Invisible by construction: the group's alpha stays 0 and it
        // blocks no raycasts while the tabs are shown one by one.
        public IEnumerator WarmUp()
        {
            // Nothing to do when the panel is missing, already active, or there is no local
            // player, which SyncGod reads.
            if (_panel == null || _panel.activeSelf || Player.m_localPlayer == null) yield break;
            _warming = true;
            _group.alpha = 0f;
            _group.blocksRaycasts = false;
            // Active so the tab widgets lay out, but with alpha 0 and raycasts off it is neither
            // seen nor clickable.
            _panel.SetActive(true);
            // one tab per frame: a tab operation is its own hitch, so every
            // frame between them stays ordinary
            foreach (int tab in new[] { TabAbilities, TabPerks, TabPantheon })
            {
                if (!_warming) yield break;   // Open() arrived first
                // A failing step ends the sweep but still reaches EndWarmUp, so the panel is put
                // back hidden.
                if (!WarmStep(tab)) break;
                yield return null;
            }
            // Reached only when the sweep finished or failed; the early yield break leaves
            // restoring to Open, which has already run EndWarmUp.
            EndWarmUp();
        }

        /// <summary>
        /// Syncs the god and shows one tab, which rebuilds it if due, and returns false after
        /// logging any exception at debug level; the cost goes to the warm-up scope either way.
        /// </summary>
        private bool WarmStep(int tab)
        {
            long mark = Perf.Begin();
            long m = Perf.BeginMem();
            try
            {
                SyncGod();
                ShowTab(tab);
                return true;
            }
            catch (Exception e)
            {
                // shelve until the next real open; the sweep stops
                Plugin.Log.LogDebug("Panel warm-up stopped: " + e.Message);
                return false;
            }
            finally { Perf.End(Perf.Scope.PanelWarm, mark, m); }
        }

        // Put the panel back as the warm-up found it: hidden,
        // blocking nothing, alpha restored.
        private void EndWarmUp()
        {
            // Does nothing unless a warm-up is running, so OpenInner and Destroy can call it
            // unconditionally.
            if (!_warming) return;
            _warming = false;
            // Alpha and raycasts go back to normal because the next real open reuses the same
            // CanvasGroup.
            _panel.SetActive(false);
            _group.alpha = 1f;
            _group.blocksRaycasts = true;
        }

        // ==============================================================
        // Open / close / navigation
        // ==============================================================

        public void Open(int tab = -1)
        {
            // Ignored before Build or without a local player; the open is timed under its own perf
            // scope.
            if (_panel == null || Player.m_localPlayer == null) return;
            long mark = Perf.Begin();
            long m = Perf.BeginMem();
            OpenInner(tab);
            Perf.End(Perf.Scope.PanelOpen, mark, m);
        }

        private void OpenInner(int tab)
        {
            // a warm-up step may already have this panel visible: the
            // first open after login must still grab the mouse
            EndWarmUp();
            // Only a real change from closed to open blocks input and stamps the frame; Open on an
            // open panel just re-syncs and switches tab.
            if (!IsOpen)
            {
                _panel.SetActive(true);
                _toggledFrame = Time.frameCount;
                // Cancelling a pending release instead of blocking again keeps a single block per
                // open.
                if (_releaseBlock) _releaseBlock = false;     // still locked from the last close
                else GUIManager.BlockInput(true);
            }
            SyncGod();
            // With no tab given, it opens abilities when the player has a god and pantheon
            // otherwise; Open() with no god, for example, shows the pantheon.
            ShowTab(tab >= 0 ? tab : (_god == null ? TabPantheon : TabAbilities));
        }

        // A late close (Back, from the close keys) keeps input blocked and
        // releases it a frame later; every other close releases it at once.

        public void Close() => Close(releaseLate: false);
        /// <summary>
        /// Always clears the pending tab and hides the dialog and value tip, even when the panel is
        /// already closed.
        /// </summary>
        private void Close(bool releaseLate)
        {
            _pendingTab = -1;   // an open mid-switch must not reopen the panel
            _confirm?.Hide();
            ValueTip.Hide();
            if (IsOpen)
            {
                // The current tab is told it is hidden before the panel deactivates.
                _tabs[_tab].Hidden();
                _panel.SetActive(false);
                _toggledFrame = Time.frameCount;
                // The late path returns before ReleaseBlock, so the new pending release survives
                // until a later call.
                if (releaseLate) { _releaseBlock = true; _releaseFrame = Time.frameCount; return; }
                else GUIManager.BlockInput(false);
            }
            ReleaseBlock();   // closing also settles a release paid but not yet done
        }

        // Close keys: Escape or the panel key, with their own frame guard.
        public void HandleCloseKeys()
        {
            // The frame guard stops the same key press that opened the panel from closing it
            // straight away.
            if (!IsOpen || ToggledThisFrame) return;
            // Escape or the panel key typed into the console or chat must not close the panel.
            if (Console.IsVisible() || (Chat.instance != null && Chat.instance.HasFocus())) return;
            if (ZInput.GetKeyDown(KeyCode.Escape, false) || Utils.Pressed(Plugin.PanelKey.Value)) Back();
        }

        public void LateRelease() => ReleaseBlock();
        private bool _releaseBlock;
        private int _releaseFrame;

        /// <summary>
        /// The one place a late close unblocks input; clearing the flag first means repeated calls
        /// unblock only once.
        /// </summary>
        private void ReleaseBlock()
        {
            if (_releaseBlock) { _releaseBlock = false; GUIManager.BlockInput(false); }
        }

        public void ShowTab(int index)
        {
            // With no god only the pantheon tab has content, so any other request is redirected;
            // ShowTab(TabPerks) with no god, for example, shows the pantheon.
            if (_god == null && index != TabPantheon) index = TabPantheon;
            _tab = index;
            // The rebuild runs before activation, so a tab never appears with content for an older
            // god or version; a rebuild exception propagates out of ShowTab.
            EnsureBuilt(index);
            for (int i = 0; i < _tabs.Length; i++)
            {
                // Hidden goes only to a tab that was visible, not to tabs already off.
                if (i != index && _tabs[i].Root.activeSelf) _tabs[i].Hidden();
                _tabs[i].Root.SetActive(i == index);
                var lbl = _tabLabels[i];
                // The shown tab is orange; tabs locked by having no god are dimmed and made
                // non-interactable; the rest are white.
                if (lbl != null)
                    lbl.color = i == index ? UiKit.Orange
                        : (_god == null && i != TabPantheon ? UiKit.Muted * 0.7f : Color.white);
                _tabButtons[i].interactable = _god != null || i == TabPantheon;
            }
            RefreshNow();   // rebuilding just produced fresh numbers — show them now
        }

        /// <summary>
        /// Opens the pantheon tab and then asks it for its basics view; ShowTab runs first so the
        /// tab is rebuilt if due.
        /// </summary>
        public void ShowBasics()
        {
            ShowTab(TabPantheon);
            Pantheon.ShowBasics();
        }

        // ============== Esc: confirm box first, then close the panel ==============

        public void Back()
        {
            // Esc with the dialog up only dismisses the dialog; a second press closes the panel.
            if (_confirm != null && _confirm.IsOpen) { _confirm.Hide(); return; }
            Close(releaseLate: true);
        }

        // ==============================================================
        // Refresh / state sync
        // ==============================================================

        public void Update(Player player, float dt)
        {
            // Runs before the open check so a late release still fires after the panel has closed;
            // requiring a new frame keeps input blocked through the frame of the closing key.
            if (_releaseBlock && Time.frameCount != _releaseFrame)
                ReleaseBlock();         // late release: one frame after the close key
            if (!IsOpen) return;
            // A missing or dead player closes the panel and releases input at once.
            if (player == null || player.IsDead()) { Close(); return; }

            long mark = Perf.Begin();
            long m = Perf.BeginMem();
            bool changed = SyncGod();
            Perf.End(Perf.Scope.PanelUpdate, mark, m);

            // A changed god or version rebuilds and repaints through ShowTab, which also restarts
            // the refresh timer, so this frame skips the tick.
            if (changed)
            {
                // A tab queued by Become wins once a god is known; otherwise the current tab is
                // rebuilt in place.
                int t = _pendingTab >= 0 && _god != null ? _pendingTab : _tab;
                if (t == _pendingTab) _pendingTab = -1;
                ShowTab(t);
                return;
            }

            // Tick runs every frame for the shown tab; the fuller Refresh runs only when the 0.5
            // second countdown runs out.
            _tabs[_tab].Tick();
            _refresh -= dt;
            if (_refresh <= 0f) RefreshNow();
        }

        // True when the god or the mod's version changed: every tab is then
        // rebuilt lazily.
        private bool SyncGod()
        {
            // While NdEvents reports pending changes, the old god and version stay in use, so no
            // half-settled state is built.
            if (NdEvents.Pending) return false;   // changes still pending
            var god = NdBridge.GodOf(Player.m_localPlayer);
            // The same god instance and version means nothing to do; a new version alone counts as
            // a change.
            if (ReferenceEquals(god, _god) && _builtVersion == NdEvents.Version) return false;
            _god = god;
            _builtVersion = NdEvents.Version;
            return true;
        }

        // Rebuilds a tab when it is shown for a new god or version.  A failed
        // build is forgotten so the next show retries it.
        private void EnsureBuilt(int index)
        {
            // Take returns false when this tab was already built for this god and version, and the
            // rebuild is skipped.
            if (!_built.Take(index, _god, _builtVersion)) return;
            long mark = Perf.Begin();
            long m = Perf.BeginMem();
            try
            {
                _tabs[index].Rebuild(_god);
            }
            catch
            {
                // Forgetting the stamp makes the next ShowTab retry; the rethrow lets WarmStep or
                // the caller see the failure.
                _built.Forget(index);
                throw;
            }
            // The same start marks feed two scopes, one per tab and one for all rebuilds.
            Perf.End(index switch
            {
                TabAbilities => Perf.Scope.TabAbilities,
                TabPerks => Perf.Scope.TabPerks,
                _ => Perf.Scope.TabPantheon,
            }, mark, m);
            Perf.End(Perf.Scope.PanelRebuild, mark, m);
        }

        private void RefreshNow()
        {
            long mark = Perf.Begin();
            long m = Perf.BeginMem();
            // Restarting the countdown here means a forced repaint, such as one from ShowTab,
            // pushes the next timed one back by 0.5 seconds.
            _refresh = RefreshSeconds;
            RefreshHeaderAndFooter();
            _tabs[_tab].Refresh();
            Perf.End(Perf.Scope.PanelRefresh, mark, m);
        }

        private void RefreshHeaderAndFooter()
        {
            var player = Player.m_localPlayer;
            // raw and acc feed both the fill fraction and the XP label; only their floored values
            // enter the stamp.
            NdBridge.RawSkill(player, out float raw, out float acc);
            float level = NdBridge.Level(player);
            int lvl = Mathf.FloorToInt(level);

            // The fill is set before the stamp check because fractional progress moves it even
            // when every floored number matches; at max level it is pinned full further down.
            if (raw < XpMath.MaxLevel) SetXpFill(XpMath.Percent(raw, acc));

            // The trophy count is part of the stamp, so a change in it rewrites the header and
            // footer, cap line included.
            int trophies = player != null ? player.m_trophies.Count : 0;

            // a matching stamp means nothing the user sees has changed
            // and the set is done
            if (lvl == _hfLevel && (int)raw == _hfRaw && Mathf.FloorToInt(acc) == _hfAcc
                && trophies == _hfTrophies && _tab == _hfTab
                && ReferenceEquals(_god, _hfGod) && _hfVersion == NdEvents.Version
                && _hfConfig == NdEvents.ConfigVersion)
                return;
            _hfLevel = lvl;
            _hfRaw = (int)raw;
            _hfAcc = Mathf.FloorToInt(acc);
            _hfTrophies = trophies;
            _hfTab = _tab;
            _hfGod = _god;
            _hfVersion = NdEvents.Version;
            _hfConfig = NdEvents.ConfigVersion;

            // With no god: fixed texts and a choose label on the button; with a god: its display
            // name in upper case and a subline built from its epithet, empty if none, and the
            // floored level.
            if (_god == null)
            {
                Set(_godName, Loc.T("$dgp_no_god"));
                Set(_godSub, Loc.T("$dgp_no_god_sub"));
                UiKit.SetLabel(_change, Loc.T("$dgp_choose"));
            }
            else
            {
                Set(_godName, NdBridge.GodDisplayName(_god.DemigodName).ToUpperInvariant());
                Set(_godSub, Loc.F("$dgp_header_sub", Texts.Lore(_god.DemigodName, "epithet") ?? string.Empty, lvl));
                UiKit.SetLabel(_change, Loc.T("$dgp_change"));
            }
            // Placed after the text updates because it measures their preferred widths.
            PlaceGodIcon();
            // Hidden on the pantheon tab, where choosing already happens.
            _change.gameObject.SetActive(_tab != TabPantheon);

            Set(_levelText, Loc.F("$dgp_level", lvl));
            // At or above MaxLevel the bar is pinned full and the label shows the max text instead
            // of a requirement.
            if (raw >= XpMath.MaxLevel) { SetXpFill(1f); Set(_xpText, Loc.T("$dgp_xp_max")); }
            else Set(_xpText, Loc.F("$dgp_xp", Mathf.FloorToInt(acc), Mathf.CeilToInt(XpMath.Requirement(raw))));

            // CapLine also reports whether the cap is blocking progress, which gives the line the
            // warning colour and swaps the ornate bar colour.
            var cap = CapLine(player, level, raw, out bool capped);
            Set(_capText, cap);
            _capText.color = capped ? UiKit.Warn : UiKit.Muted;

            // the bar changes colour when the level cap is what is in
            // the way
            _xpBar?.SetColor(capped ? ElementColors.XpCapped : ElementColors.Xp);
        }

        // sits left of the centered name+subline pair; the pair's real width
        // is measured each refresh so a growing god name slides the icon left
        private void PlaceGodIcon()
        {
            // With no god or no sprite for it, the image is hidden and placement is skipped.
            var sprite = _god != null ? AbilityView.GodIcon(_god.DemigodName) : null;
            _godIcon.enabled = sprite != null;
            if (sprite == null) return;
            _godIcon.sprite = sprite;
            // Half the wider of name and subline: a 400-wide name gives half 200, right edge 700 -
            // 200 - 14 = 486 and icon x 434, clamped to at least 24 for very wide text.
            float half = Mathf.Max(_godName.preferredWidth, _godSub.preferredWidth) * 0.5f;
            float rightEdge = Width * 0.5f - half - 14f;
            var rt = _godIcon.rectTransform;
            rt.anchoredPosition = new Vector2(Mathf.Max(24f, rightEdge - 52f), rt.anchoredPosition.y);
        }

        // the one place the two bar shapes meet: flat graphic XOR the
        // ornate HudBar, never both handed a fill
        private void SetXpFill(float fraction)
        {
            // The ornate bar gets an empty caption; after BuildFooter only one of the two shapes
            // exists.
            if (_xpBar != null) _xpBar.Set(fraction, string.Empty);
            else if (_xpFill != null) _xpFill.fillAmount = fraction;
        }

        /// <summary>
        /// Picks one of eight lines: peak at max level, no-cap when the cap is 0 or less, then
        /// capped or not, each split by whether a next trophy tier exists and whether it carries a
        /// positive next cap; capped is true only in the three capped branches.
        /// </summary>
        internal static string CapLine(Player player, float level, float rawLevel, out bool capped)
        {
            capped = false;
            if (rawLevel >= XpMath.MaxLevel) return Loc.T("$dgp_peak");
            var state = NdBridge.Cap(player, level);
            if (state.Cap <= 0) return Loc.T("$dgp_cap_none");

            // A negative NextTier means no further tier, so next stays null and the stuck or
            // cap-only line is chosen.
            string next = state.NextTier >= 0 ? NdBridge.TrophyName(state.NextTier) : null;
            if (state.Capped)
            {
                capped = true;
                if (next == null) return Loc.F("$dgp_capped_stuck", state.Cap);
                if (state.NextCap <= 0) return Loc.F("$dgp_capped_free", state.Cap, next);
                return Loc.F("$dgp_capped", state.Cap, next, state.NextCap);
            }
            if (next == null) return Loc.F("$dgp_cap_only", state.Cap);
            if (state.NextCap <= 0) return Loc.F("$dgp_cap_line_free", state.Cap, next);
            return Loc.F("$dgp_cap_line", state.Cap, next, state.NextCap);
        }

        private static void Set(Text text, string value)
        {
            // every refresh funnels through here: a no-op assignment
            // still costs unity its mesh-dirty work
            if (text.text != value) text.text = value;
        }

        // ==============================================================
        // Becoming a demigod
        // ==============================================================

        public void AskBecome(GodInfo god)
        {
            // Null or disabled gods never open the dialog.
            if (god == null || god.Disabled) return;
            var player = Player.m_localPlayer;
            string godName = god.DisplayName;

            string title, body;
            // On a first choice the body states how many levels would be lost, or uses the free
            // text when none would, and a runestone line is added when
            // NdBridge.SwitchUsesRunestone holds.
            int wouldLose = NdBridge.LevelsLostOnSwitch;
            if (_god == null)
            {
                title = Loc.F("$dgp_confirm_title_first", godName);
                body = wouldLose > 0 ? Loc.F("$dgp_confirm_first", wouldLose) : Loc.T("$dgp_confirm_first_free");
                if (NdBridge.SwitchUsesRunestone(player))
                    body += "\n\n• " + Loc.T("$dgp_confirm_runestone");
            }
            else
            {
                string fromDn = NdBridge.GodDisplayName(_god.DemigodName);
                int level = Mathf.FloorToInt(NdBridge.Level(player));
                // after is compared with the current floored level: lower picks the loss line,
                // otherwise the keep-level line; pct fills the progress line.
                NdBridge.AfterSwitch(player, out int after, out int pct);
                title = Loc.F("$dgp_confirm_title_switch", fromDn, godName);
                var sb = new StringBuilder(512);
                sb.Append(after < level ? Loc.F("$dgp_confirm_loss", level, after) : Loc.F("$dgp_confirm_keep_level", after))
                  .Append(' ').Append(Loc.F("$dgp_confirm_progress", pct)).Append("\n\n");
                sb.Append("• ").Append(Loc.T("$dgp_confirm_energy")).Append('\n');
                sb.Append("• ").Append(Loc.F("$dgp_confirm_lose_powers", fromDn)).Append('\n');
                // Extra bullets appear only for gods with the wolf or teleport ability and for
                // runestone use; the trailing newline is trimmed so the body ends on text.
                if (NdBridge.HasAbility<NorseDemigods.Abilities.AbilityWolf>(_god)) sb.Append("• ").Append(Loc.T("$dgp_confirm_wolf")).Append('\n');
                if (NdBridge.HasAbility<NorseDemigods.Abilities.AbilityTeleport>(_god)) sb.Append("• ").Append(Loc.T("$dgp_confirm_teleport")).Append('\n');
                if (NdBridge.SwitchUsesRunestone(player)) sb.Append("• ").Append(Loc.T("$dgp_confirm_runestone")).Append('\n');
                body = sb.ToString().TrimEnd('\n');
            }

            // Yes calls Become with the chosen god; the dialog hides itself before running it.
            _confirm.Show(title, body, Loc.F("$dgp_confirm_yes", godName), () => Become(god));
        }

        private void Become(GodInfo god)
        {
            // A failed switch shows the returned error key, localized, as a centre message and
            // leaves the panel state as it was.
            if (!NdBridge.Become(god, out var error, out bool ndCalled))
            {
                var player = Player.m_localPlayer;
                if (player != null) player.Message(MessageHud.MessageType.Center, Loc.T(error), 0, null);
                return;
            }
            // Marks NdEvents changed and queues the abilities tab; Update or LateUpdate shows it
            // once events are no longer pending and the player has a god.
            NdEvents.MarkChanged();
            _pendingTab = TabAbilities;
        }

        public void LateUpdate()
        {
            ReleaseBlock();     // releases still pending when the panel had stopped updating
            // The queued tab is shown here only while the panel is open, events have settled and
            // the bridge reports a god; otherwise it stays queued.
            if (_pendingTab >= 0 && IsOpen && !NdEvents.Pending
                && NdBridge.GodOf(Player.m_localPlayer) != null)
            {
                // Synced first so ShowTab sees the new god and does not redirect to the pantheon.
                SyncGod();
                ShowTab(_pendingTab);
                _pendingTab = -1;
            }
        }

        public void Destroy()
        {
            // Ends any warm-up so the panel is hidden with alpha restored, then Close releases any
            // input block before the objects are destroyed.
            EndWarmUp();
            Close();
            if (_input != null) UnityEngine.Object.Destroy(_input.gameObject);
            ValueTip.Destroy();
            _confirm?.Destroy();
            if (_panel != null) UnityEngine.Object.Destroy(_panel);
        }
    }

    // ------------------------------------------------------------------
    // Modal confirmation shown over the panel
    // ------------------------------------------------------------------
    internal sealed class ConfirmDialog
    {
        private readonly GameObject _root;
        private readonly RectTransform _box;
        private readonly Text _title, _body;
        private readonly Button _yes;
        private System.Action _onYes;

        /// <summary>
        /// Open exactly while the full-screen shade root is active.
        /// </summary>
        public bool IsOpen => _root.activeSelf;

        public ConfirmDialog(Transform parent)
        {
            // The root is a full-screen shade at 55% black, with a 660 by 420 wood box inside it.
            _root = new GameObject("DemigodConfirm", typeof(RectTransform), typeof(Image));
            var rt = (RectTransform)_root.transform;
            rt.SetParent(parent, false);
            UiKit.Fill(rt);
            var shade = _root.GetComponent<Image>();
            shade.sprite = UiKit.White;
            shade.color = new Color(0f, 0f, 0f, 0.55f);

            // compact dialog box, fitted onto the window in Show
            var holder = GUIManager.Instance.CreateWoodpanel(
                rt, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero,
                660f, 420f, draggable: false);
            _box = (RectTransform)holder.transform;
            var t = holder.transform;

            _title = UiKit.Text(t, string.Empty, 24, UiKit.Orange, TextAnchor.UpperCenter, 20f, 22f, 620f, 34f, true);
            _body = UiKit.Text(t, string.Empty, 17, Color.white, TextAnchor.UpperLeft, 44f, 70f, 572f, 260f);

            _yes = UiKit.Button(t, string.Empty, 70f, 350f, 250f, 44f, () =>
            {
                // The callback is read before Hide, which clears _onYes, so the confirm action
                // still runs once.
                var act = _onYes;
                Hide();
                act?.Invoke();
            });
            // No just hides the dialog, dropping the callback.
            UiKit.Button(t, Loc.T("$dgp_confirm_no"), 340f, 350f, 250f, 44f, Hide);

            _root.SetActive(false);
        }

        public void Show(string title, string body, string yesLabel, System.Action onYes)
        {
            _title.text = title;
            // Only the body passes through NumberStyle.Tint; the title and button text are set as
            // given.
            _body.text = NumberStyle.Tint(body);
            UiKit.SetLabel(_yes, yesLabel);
            _onYes = onYes;
            // Moved last among its siblings so it draws over the panel, which shares the same
            // parent.
            _root.transform.SetAsLastSibling();
            // Refitted on every show, so a screen size change since the last show is picked up.
            UiKit.FitToScreen(_box, 660f, 420f);
            _root.SetActive(true);
        }

        public void Hide()
        {
            // The callback is cleared on every hide, whether by Yes, No, Back or Close.
            _onYes = null;
            if (_root != null) _root.SetActive(false);
        }

        public void Destroy()
        {
            if (_root != null) UnityEngine.Object.Destroy(_root);
        }
    }

    // ------------------------------------------------------------------
    // Key handling, on this component's own Update.
    // ------------------------------------------------------------------
    internal sealed class PanelInput : MonoBehaviour
    {
        /// <summary>
        /// Failures from either handler go to this guard; while it is not Ready, the close keys are
        /// ignored.
        /// </summary>
        private readonly Guard _guard = new Guard("Demigod panel keys", false, true);
        public DemigodPanelView View;

        private void Update()
        {
            // Keys are read only while the view is open and the guard is ready.
            if (View == null || !_guard.Ready || !View.IsOpen) return;
            try { View.HandleCloseKeys(); }
            catch (Exception e) { _guard.Fail(e); }
        }

        private void LateUpdate()
        {
            // Runs even when the panel is closed, since a late release must still fire after
            // Close.
            if (View == null) return;
            // LateRelease frees the mouse at the end of this game frame
            try { View.LateRelease(); }
            catch (Exception e) { _guard.Fail(e); }
        }
    }
}
