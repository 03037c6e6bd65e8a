/*
 * Drives the mod's HUD parts each frame: the demigod panel, the ability bar, the energy and XP
 * meters, the companion bars, the god icons and the layout overlay. Each part runs behind its own
 * Guard. An exception in one part is passed to that part's Fail and may tear the part down, while
 * the other parts keep running. Awake subscribes to setting changes and starts a coroutine that
 * loads assets ahead of first use, and OnDestroy undoes those subscriptions and restores what the
 * mod changed. Update runs Frame, which reads the local player and god once and hands them to each
 * Run method in a fixed order. LateUpdate then runs the panel's and overlay's late steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using DemigodPanel.Diagnostics;
using DemigodPanel.Nd;
using DemigodPanel.Runestone;
using Jotunn.Managers;
using NorseDemigods;
using UnityEngine;

namespace DemigodPanel.Ui
{
    internal sealed class UiHost : MonoBehaviour
    {
        /// <summary>
        /// The one live host, set in Awake and cleared in OnDestroy; the static queries below read
        /// everything through it and return false when it is null.
        /// </summary>
        private static UiHost _instance;
        private LayoutOverlay _overlay;
        private DemigodPanelView _panel;
        /// <summary>
        /// Countdown timers that throttle periodic work: god icons every 0.5 s, the god check every
        /// 0.1 s and the HUD size check every 1 s.
        /// </summary>
        private float _godIconTimer;
        private float _observeTimer;
        private float _hudSizeTimer;
        /// <summary>
        /// Last seen HUD root and canvas sizes; layout and scale are only reapplied when these
        /// change.
        /// </summary>
        private Vector2 _hudSize;
        private Vector2 _canvasSize;

        private readonly AbilityBar _bar = new AbilityBar();
        private readonly CompanionBars _companions = new CompanionBars();
        private readonly MeterBars _meters = new MeterBars();
        /// <summary>
        /// NdEvents.Version the bar was last rebuilt for; together with _barDirty starting true,
        /// the first frame always rebuilds.
        /// </summary>
        private int _barVersion = -1;
        private bool _barDirty = true;
        /// <summary>
        /// Set after the meters fail so MetersAvailable reports false; cleared after the next
        /// successful meter update, which also reapplies Norse Demigods' meter visibility.
        /// </summary>
        private bool _metersRecovering;

        /// <summary>
        /// Every part has its own Guard: Ready decides whether the part runs this frame, and Fail
        /// records an exception, with some callers acting only when Fail returns true.
        /// </summary>
        private readonly Guard _layoutGuard = new Guard("HUD placement", false, false);
        private readonly Guard _panelGuard = new Guard("Demigod panel", false, false);
        private readonly Guard _barGuard = new Guard("Ability bar", false, false);
        private readonly Guard _metersGuard = new Guard("Energy and XP bars", false, false);
        private readonly Guard _companionsGuard = new Guard("Companion bars", false, false);
        private readonly Guard _iconsGuard = new Guard("God icons", false, false);
        private readonly Guard _overlayGuard = new Guard("HUD layout", false, false);
        private readonly Guard _godCheckGuard = new Guard("God change check", false, false);
        private readonly Guard _hostGuard = new Guard("Demigod Panel (frame)", false, true);
        private readonly Guard _hostLateGuard = new Guard("Demigod Panel (late frame)", false, true);

        /// <summary>
        /// Needs a built panel, a panel guard that is not Off and a Ready host guard; OpenPantheon
        /// also asks that the panel guard be Ready.
        /// </summary>
        public static bool Available => _instance != null && _instance._panel != null
            && !_instance._panelGuard.Off && _instance._hostGuard.Ready;

        public static bool MetersAvailable => _instance != null
            && !_instance._metersGuard.Off && !_instance._metersRecovering;

        public static bool BarShows(DemigodAbility ability) => _instance != null
            && _instance._barGuard.Ready && Plugin.Enabled.Value && _instance._bar.Shows(ability);

        /// <summary>
        /// Computed once per frame in Frame so the panel, bar and meters all see the same values.
        /// </summary>
        private bool _buildToolOut;
        private bool _povTreeOpen;

        /// <summary>
        /// Returns whether the panel is actually open after the call, so callers learn if the
        /// request took effect.
        /// </summary>
        public static bool OpenPantheon()
        {
            if (!Available || !_instance._panelGuard.Ready || !Plugin.Enabled.Value)
                return false;
            _instance._panel.Open(DemigodPanelView.TabPantheon);
            return _instance._panel.IsOpen;
        }

        private void Awake()
        {
            _instance = this;
            // Shared Guard state is reset before any part is built so a new host starts with fresh
            // guards.
            Guard.ResetShared();
            _overlay = new LayoutOverlay(_bar, _meters, _companions);
            TryBuildPanel();

            // Every subscription here is removed in OnDestroy with the same handler, so the two
            // lists must stay matched.
            Plugin.Enabled.SettingChanged += OnEnabledChanged;
            Plugin.ShowSpecialAttacks.SettingChanged += MarkBarDirty;
            Plugin.BarOffset.SettingChanged += ApplyBarLayout;
            Plugin.BarScale.SettingChanged += ApplyBarLayout;
            Plugin.CompanionsOffset.SettingChanged += ApplyBarLayout;
            Plugin.CompanionsScale.SettingChanged += ApplyBarLayout;
            Plugin.MetersOffset.SettingChanged += ApplyBarLayout;
            Plugin.MetersScale.SettingChanged += ApplyBarLayout;
            Plugin.Meters.SettingChanged += OnMeterStyleChanged;
            Plugin.ShowEnergyBar.SettingChanged += OnMeterBarsChanged;
            Plugin.ShowXpBar.SettingChanged += OnMeterBarsChanged;
            Plugin.EnergyBarWidth.SettingChanged += OnMeterBarsChanged;
            Plugin.XpBarWidth.SettingChanged += OnMeterBarsChanged;
            Plugin.CompanionBarWidth.SettingChanged += OnCompanionWidthChanged;
            Plugin.PanelScale.SettingChanged += ApplyPanelScale;
            // Failing to watch Norse Demigods' config only logs a warning; the host still starts.
            try { NdBridge.WatchNdConfig(OnNdConfigChanged); }
            catch (Exception ex) { Plugin.Log.LogWarning($"Could not follow Norse Demigods' setting changes: {ex.Message}"); }
            // Applied at startup so the runestone rules and meter visibility match the current
            // settings before the first frame.
            RunestoneRules.Apply();
            ApplyNdMeters();
            StartCoroutine(Prewarm());
        }

        // Takes load cost off the first time anything is drawn, spread over frames
        private IEnumerator Prewarm()
        {
            while (Player.m_localPlayer == null || NdEvents.Pending || _panel == null) yield return null;

            // Waits until a local player exists, no NdEvents are pending and the panel is built,
            // then warms fonts, the panel, the current god's portrait and the overlay.
            try { UiFonts.Warm(); }
            catch (Exception ex) { Plugin.Log.LogDebug($"Prewarm fonts: {ex.Message}"); }
            yield return null;
            if (_panel != null && _panelGuard.Ready && Plugin.Enabled.Value) yield return StartCoroutine(_panel.WarmUp());

            Demigod god = null;
            try
            {
                god = NdBridge.GodOf(Player.m_localPlayer);
                if (god != null) FigureView.Portrait(god.DemigodName);
                if (Plugin.Enabled.Value) _overlay.Warm();
            }
            catch (Exception ex) { Plugin.Log.LogDebug($"Prewarm: {ex.Message}"); }

            // Each god's icon, portrait and default ability icons are loaded one item per frame to
            // spread the cost. The loop stops as soon as the mod is disabled, and a failing item
            // is skipped.
            var gods = new List<GodInfo>();
            KitCheck.Prepare();
            try { gods.AddRange(NdBridge.Gods()); }
            catch (Exception ex) { Plugin.Log.LogDebug($"Prewarm: {ex.Message}"); }
            foreach (var info in gods)
            {
                yield return null;
                if (!Plugin.Enabled.Value) yield break;
                try { AbilityView.GodIcon(info.Key); FigureView.Portrait(info.Key); }
                catch (Exception) { }
                // Gods without default abilities only get their icon and portrait warmed.
                if (info.Defaults?.DefaultAbilities == null) continue;
                foreach (var ability in info.Defaults.DefaultAbilities)
                {
                    yield return null;
                    try { AbilityView.Icon(ability, info.Key); }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// The view is stored only if Build succeeds. On failure it is destroyed, and PanelLost
        /// runs when the guard's Fail returns true. RunPanel calls this again each frame while
        /// _panel is null and the guard is Ready.
        /// </summary>
        private void TryBuildPanel()
        {
            var view = new DemigodPanelView();
            try
            {
                view.Build();
                _panel = view;
                RunestoneRules.Apply();
            }
            catch (Exception ex) { Quietly(view.Destroy); if (_panelGuard.Fail(ex)) PanelLost(); }
        }

        private void OnDestroy()
        {
            Plugin.Enabled.SettingChanged -= OnEnabledChanged;
            Plugin.ShowSpecialAttacks.SettingChanged -= MarkBarDirty;
            Plugin.BarOffset.SettingChanged -= ApplyBarLayout;
            Plugin.BarScale.SettingChanged -= ApplyBarLayout;
            Plugin.CompanionsOffset.SettingChanged -= ApplyBarLayout;
            Plugin.CompanionsScale.SettingChanged -= ApplyBarLayout;
            Plugin.MetersOffset.SettingChanged -= ApplyBarLayout;
            Plugin.MetersScale.SettingChanged -= ApplyBarLayout;
            Plugin.Meters.SettingChanged -= OnMeterStyleChanged;
            Plugin.ShowEnergyBar.SettingChanged -= OnMeterBarsChanged;
            Plugin.ShowXpBar.SettingChanged -= OnMeterBarsChanged;
            Plugin.EnergyBarWidth.SettingChanged -= OnMeterBarsChanged;
            Plugin.XpBarWidth.SettingChanged -= OnMeterBarsChanged;
            Plugin.CompanionBarWidth.SettingChanged -= OnCompanionWidthChanged;
            Plugin.PanelScale.SettingChanged -= ApplyPanelScale;
            // Each teardown step is wrapped so that one throwing step does not skip the rest.
            Quietly(UnwatchNd);

            Quietly(GodIcons.Restore);
            Quietly(_overlay.Destroy);
            Quietly(_companions.Destroy);
            Quietly(_meters.Destroy);
            Quietly(_bar.Destroy);
            if (_panel != null) Quietly(_panel.Destroy);
            // Cleared only if it still points here, so a newer host's reference survives; the
            // calls below run after this, so Available and MetersAvailable already report false
            // while they run.
            if (_instance == this) _instance = null;
            RunestoneRules.Apply();
            GodChosenMessage.Restore();
            Quietly(HuginTip.Restore);
            ApplyNdMeters();
        }

        private void UnwatchNd() =>
            NdBridge.UnwatchNdConfig(OnNdConfigChanged);

        /// <summary>
        /// Runs a step and logs any exception at debug level instead of letting it propagate.
        /// </summary>
        private static void Quietly(Action action)
        {
            try { action(); }
            catch (Exception ex) { Plugin.Log.LogDebug($"Cleanup step failed: {ex.Message}"); }
        }

        private static void ApplyNdMeters()
        {
            try { NdMeters.ApplyVisibility(); }
            catch (Exception ex) { Plugin.Log.LogDebug($"Norse Demigods' meters not updated: {ex.Message}"); }
        }

        /// <summary>
        /// On disable, the game's god icons, chosen message and Hugin tip are restored. In both
        /// directions the runestone rules and meters are reapplied and the bar is marked for
        /// rebuild.
        /// </summary>
        private void OnEnabledChanged(object sender, EventArgs e)
        {
            if (!Plugin.Enabled.Value)
            {
                Quietly(GodIcons.Restore);
                GodChosenMessage.Restore();
                Quietly(HuginTip.Restore);
            }

            RunestoneRules.Apply();
            ApplyNdMeters();
            _barDirty = true;
        }

        private void OnMeterStyleChanged(object sender, EventArgs e) => ApplyNdMeters();

        private void OnMeterBarsChanged(object sender, EventArgs e) => _meters.MarkLayoutDirty();

        /// <summary>
        /// A width change is handled by destroying the current companion bars rather than resizing
        /// them.
        /// </summary>
        private void OnCompanionWidthChanged(object sender, EventArgs e) => _companions.Destroy();

        private void MarkBarDirty(object sender, EventArgs e) => _barDirty = true;

        private void ApplyBarLayout(object sender, EventArgs e)
        {
            _bar.ApplyLayout();
            _meters.ApplyLayout();
            _companions.ApplyLayout();
        }

        private void ApplyPanelScale(object sender, EventArgs e)
        {
            if (_panel == null || !_panelGuard.Ready) return;
            try { _panel.ApplyScale(); }
            catch (Exception ex) { PanelFailed(ex); }
        }

        /// <summary>
        /// Meter keys are ignored entirely, without marking the config as changed. Any other key
        /// marks it changed. Hotkey-section keys, and keys naming a cooldown, an energy or eitr
        /// cost or starting with "Enable Teleport", also force a bar rebuild. For example, a key
        /// containing "Cooldown" sets _barDirty.
        /// </summary>
        private void OnNdConfigChanged(object sender, SettingChangedEventArgs e)
        {
            var definition = e?.ChangedSetting?.Definition;
            if (definition == null) return;
            if (definition.Key.Contains("Meter")) return;
            NdEvents.MarkConfigChanged();

            if (definition.Section == "(Hotkeys)" || definition.Key.Contains("Cooldown")
                || definition.Key.Contains("Energy Cost") || definition.Key.Contains("Eitr Cost")
                || definition.Key.StartsWith("Enable Teleport"))
                _barDirty = true;
        }

        private void Update()
        {
            // Perf.Frame is counted even when the host guard has stopped the frame work.
            Perf.Frame(Time.time);
            if (!_hostGuard.Ready) return;
            try
            {
                long net = Perf.NetBegin();
                Frame();
                Perf.NetEnd(Perf.Scope.HostFrame, net);
            }
            catch (Exception ex) { _hostGuard.Fail(ex); }
        }

        private void Frame()
        {
            long cpu = Perf.Begin(), mem = Perf.BeginMem();
            var player = Player.m_localPlayer;
            // With the mod disabled or no local player, every part is hidden instead of updated.
            if (!Plugin.Enabled.Value || player == null) { HideAll(); }
            else
            {
                var god = GodOrNull(player);
                CheckGod(god);

                // The build tool only counts while the layout overlay is closed.
                _buildToolOut = player.InPlaceMode() && !_overlay.IsOpen;
                _povTreeOpen = PovTree.IsOpen;
                RunPanel(player);
                RunBar(player, god);
                // While NdEvents are pending, the meters, companions and icons are skipped; the
                // bar still updates but does not rebuild.
                if (!NdEvents.Pending) { RunMeters(player, god); RunCompanions(player, god); RunIcons(player, god); }
                RunOverlay(player);
                if (_layoutGuard.Ready) { try { CheckHudSize(); } catch (Exception ex) { _layoutGuard.Fail(ex); } }
            }
            Perf.End(Perf.Scope.HostFrame, cpu, mem);
        }

        private void LateUpdate()
        {
            if (_hostLateGuard.Ready)
            {
                try
                {
                    long cpu = Perf.Begin(), mem = Perf.BeginMem(), net = Perf.NetBegin();
                    Late();
                    Perf.NetEnd(Perf.Scope.HostLate, net);
                    Perf.End(Perf.Scope.HostLate, cpu, mem);
                }
                catch (Exception ex) { _hostLateGuard.Fail(ex); }
            }
            // Canvas rebuilds are counted every frame, outside the late guard.
            Perf.CountCanvasRebuilds();
        }

        private void Late()
        {
            if (_panel != null && _panelGuard.Ready)
            {
                try { _panel.LateUpdate(); }
                catch (Exception ex) { PanelFailed(ex); }
            }
            if (_overlayGuard.Ready)
            {
                try { _overlay.LateUpdate(); }
                catch (Exception ex) { OverlayFailed(ex); }
            }
        }

        /// <summary>
        /// Runs at most once per 0.1 s; at 60 fps that is about every sixth frame. It reports the
        /// god and its dynamic attribute count to NdEvents, which drives the version checks in the
        /// bar and companions.
        /// </summary>
        private void CheckGod(Demigod god)
        {
            _observeTimer -= Time.deltaTime;
            if (_observeTimer > 0f || !_godCheckGuard.Ready) return;
            _observeTimer = 0.1f;
            try
            {
                long cpu = Perf.Begin(), mem = Perf.BeginMem();
                NdEvents.Observe(god, NdBridge.DynamicAttributeCount(god));
                Perf.End(Perf.Scope.GodCheck, cpu, mem);
            }
            catch (Exception ex) { _godCheckGuard.Fail(ex); }
        }

        /// <summary>
        /// Runs once a second. A canvas size change rescales the panel, and a HUD root size change
        /// reapplies the bar, meter and companion layouts. The stored sizes start at zero, so the
        /// first non-zero reading triggers both.
        /// </summary>
        private void CheckHudSize()
        {
            _hudSizeTimer -= Time.deltaTime;
            if (_hudSizeTimer > 0f) return;
            _hudSizeTimer = 1f;

            var canvas = GUIManager.CustomGUIFront != null
                ? GUIManager.CustomGUIFront.transform as RectTransform : null;
            if (canvas != null)
            {
                var size = canvas.rect.size;
                if (size != _canvasSize)
                {
                    _canvasSize = size;
                    ApplyPanelScale(null, EventArgs.Empty);
                }
            }

            var hud = Hud.instance != null && Hud.instance.m_rootObject != null
                ? Hud.instance.m_rootObject.transform as RectTransform : null;
            if (hud == null) return;
            var now = hud.rect.size;
            if (now == _hudSize) return;
            _hudSize = now;
            ApplyBarLayout(null, EventArgs.Empty);
        }

        /// <summary>
        /// Any exception while resolving the god is treated as having no god.
        /// </summary>
        private static Demigod GodOrNull(Player player)
        {
            try { return NdBridge.GodOf(player); }
            catch (Exception) { return null; }
        }

        private void RunPanel(Player player)
        {
            if (!_panelGuard.Ready) return;

            // A missing panel is rebuilt here and the frame's panel work is skipped.
            if (_panel == null) { TryBuildPanel(); return; }
            try
            {
                // Opening the POV tree closes the panel.
                if (_povTreeOpen && _panel.IsOpen) ClosePanel();
                HandleKeys();
                _panel.Update(player, Time.deltaTime);
            }
            catch (Exception ex) { PanelFailed(ex); }
        }

        private void RunBar(Player player, Demigod god)
        {
            if (!_barGuard.Ready) return;
            try { UpdateBar(player, god); }
            catch (Exception ex) { BarFailed(ex); }
        }

        /// <summary>
        /// Marks the bar dirty and destroys it, so a later successful run rebuilds from scratch.
        /// </summary>
        private void BarFailed(Exception ex)
        {
            _barGuard.Fail(ex);
            _barDirty = true;
            Quietly(_bar.Destroy);
        }

        private void RunMeters(Player player, Demigod god)
        {
            if (!_metersGuard.Ready) return;
            try
            {
                long cpu = Perf.Begin(), mem = Perf.BeginMem();
                // The meters are told to hide while the POV tree is open, or while building if
                // HideMetersWhileBuilding is set.
                _meters.Update(player, god, Time.deltaTime, _povTreeOpen || (_buildToolOut && Plugin.HideMetersWhileBuilding.Value));
                Perf.End(Perf.Scope.Meters, cpu, mem);
                if (_metersRecovering) { _metersRecovering = false; ApplyNdMeters(); }
            }
            catch (Exception ex) { MetersFailed(ex); }
        }

        /// <summary>
        /// Sets _metersRecovering before reapplying Norse Demigods' meters, so that call sees
        /// MetersAvailable as false.
        /// </summary>
        private void MetersFailed(Exception ex)
        {
            _metersGuard.Fail(ex);
            Quietly(_meters.Destroy);
            _metersRecovering = true;
            ApplyNdMeters();
        }

        private void RunCompanions(Player player, Demigod god)
        {
            if (!_companionsGuard.Ready) return;
            try { _companions.Update(player, god, NdEvents.Version, Time.deltaTime, _povTreeOpen); }
            catch (Exception ex) { CompanionsFailed(ex); }
        }

        private void CompanionsFailed(Exception ex)
        {
            _companionsGuard.Fail(ex);
            Quietly(_companions.Destroy);
        }

        /// <summary>
        /// Refreshes at most every 0.5 s; the timer keeps counting down even while the guard is not
        /// Ready.
        /// </summary>
        private void RunIcons(Player player, Demigod god)
        {
            _godIconTimer -= Time.deltaTime;
            if (_godIconTimer > 0f || !_iconsGuard.Ready) return;
            _godIconTimer = 0.5f;
            try
            {
                long cpu = Perf.Begin(), mem = Perf.BeginMem();
                GodIcons.Refresh(player, god);
                Perf.End(Perf.Scope.Icons, cpu, mem);
            }
            catch (Exception ex) { IconsFailed(ex); }
        }

        private void IconsFailed(Exception ex)
        {
            // The game's god icons are restored only when Fail returns true.
            if (_iconsGuard.Fail(ex)) Quietly(GodIcons.Restore);
        }

        private void RunOverlay(Player player)
        {
            if (!_overlayGuard.Ready) return;
            // The overlay is allowed only while the player is alive and the panel is closed or
            // missing.
            try { _overlay.Update(!player.IsDead() && (_panel == null || !_panel.IsOpen)); }
            catch (Exception ex) { OverlayFailed(ex); }
        }

        /// <summary>
        /// The overlay is closed whatever its guard says. Companions and meters get a null player
        /// and god with zero elapsed time, their hidden state.
        /// </summary>
        private void HideAll()
        {
            if (_panel != null && _panel.IsOpen) ClosePanel();
            try { _overlay.Close(); }
            catch (Exception ex) { OverlayFailed(ex); }
            if (_barGuard.Ready)
            {
                try { _bar.SetVisible(false); }
                catch (Exception ex) { BarFailed(ex); }
            }
            if (_companionsGuard.Ready)
            {
                try { _companions.Update(null, null, NdEvents.Version, 0f); }
                catch (Exception ex) { CompanionsFailed(ex); }
            }
            if (_metersGuard.Ready)
            {
                try { _meters.Update(null, null, 0f); }
                catch (Exception ex) { MetersFailed(ex); }
            }
        }

        /// <summary>
        /// The panel is closed before the failure is recorded; PanelLost runs only when Fail
        /// returns true.
        /// </summary>
        private void PanelFailed(Exception ex)
        {
            if (_panel != null) Quietly(_panel.Close);
            if (_panelGuard.Fail(ex)) PanelLost();
        }

        /// <summary>
        /// Puts back the runestone rules, chosen-god message and Hugin tip that the panel's
        /// presence affects.
        /// </summary>
        private static void PanelLost()
        {
            RunestoneRules.Apply();
            GodChosenMessage.Restore();
            Quietly(HuginTip.Restore);
        }

        private void OverlayFailed(Exception ex)
        {
            Quietly(_overlay.Close);
            _overlayGuard.Fail(ex);
        }

        private void HandleKeys()
        {
            // Opens only when the panel is closed, has not toggled this frame, the key was pressed
            // and the game allows hotkeys.
            if (!_panel.IsOpen && !_panel.ToggledThisFrame && Plugin.PanelKey.Value.Pressed()
                && Utils.HotkeysAllowed())
                OpenPanel();
        }

        private void OpenPanel()
        {
            // The overlay is closed first so the two never show together.
            Quietly(_overlay.Close);
            _panel.Open();
        }

        private void ClosePanel()
        {
            Quietly(_panel.Close);
        }

        private void UpdateBar(Player player, Demigod god)
        {
            if (!NdEvents.Pending)
            {
                // Rebuilds when flagged, when the NdEvents version moved, or when the bar still
                // shows a god the player no longer has. No rebuild happens while events are
                // pending.
                if (_barDirty || _barVersion != NdEvents.Version || (_bar.HasGod && god == null))
                {
                    _barDirty = false;
                    _barVersion = NdEvents.Version;
                    _bar.Rebuild(god);
                }
            }
            // Shown only if enabled in settings, the player is alive, the POV tree is closed, and
            // the build tool is not out or HideWhileBuilding is off.
            _bar.SetVisible(Plugin.ShowAbilityBar.Value && !player.IsDead() && !_povTreeOpen
                && (!_buildToolOut || !Plugin.HideWhileBuilding.Value));
            _bar.Update(player, Time.deltaTime);
        }
    }
}
