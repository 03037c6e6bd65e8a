using DemigodPanel.Nd;
using NorseDemigods;
using UnityEngine;

namespace DemigodPanel.Ui;

// The two meters: energy and XP, at the bottom of the HUD.
//
// Values are read from NorseDemigods through NdBridge and refreshed on a fixed tick;
// a bar is only rewritten when what it shows has changed.
internal sealed class MeterBars
{
    private const float Gap = 8f;
    private const float Height = 22f;
    private const float TickSeconds = 0.1f;

    private RectTransform _root;
    private HudBar _energy;
    private HudBar _xp;
    private float _tick;
    // Whose colour the energy bar wears.
    private string _colouredFor;
    // Rebuilt only from what moves the geometry: visibility, and a setting.
    private bool _layoutDirty = true;
    /// <summary>
    /// -1 never matches a real reading, so the first tick after a reset always rewrites both bars.
    /// </summary>
    private int _shownEnergy = -1, _shownMaxEnergy = -1, _shownLevel = -1, _shownPercent = -1;
    private bool _shownCapped;

    /// <summary>
    /// Null while the root or any parent is inactive, so the rect getters below also report null
    /// when the meters are hidden.
    /// </summary>
    public RectTransform Root => _root != null && _root.gameObject.activeInHierarchy ? _root : null;

    // The two bars as they lie; null when a bar is not on screen.
    public RectTransform EnergyRect => Root != null && _energy != null && _energy.Root.gameObject.activeSelf
        ? _energy.Root : null;
    public RectTransform XpRect => Root != null && _xp != null && _xp.Root.gameObject.activeSelf
        ? _xp.Root : null;

    public void MarkLayoutDirty() => _layoutDirty = true;

    public void ApplyLayout()
    {
        if (_root == null) return;
        float scale = Plugin.MetersScale.Value;
        _root.localScale = new Vector3(scale, scale, 1f);
        _root.anchoredPosition = UiKit.OnScreen(_root, Plugin.MetersOffset.Value);
    }

    // Move what is there, only when the place has changed.
    public void Place(Vector2 offset)
    {
        // Writes only on a real change, so calling this every frame costs nothing when nothing
        // moves.
        if (_root != null && _root.anchoredPosition != offset)
            _root.anchoredPosition = offset;
    }

    public void Destroy()
    {
        if (_root != null) Object.Destroy(_root.gameObject);
        // The next Update finds no root and builds fresh bars; the cleared colour and shown values
        // make sure those bars get written.
        _root = null; _energy = null; _xp = null; _colouredFor = null;
        _layoutDirty = true;
        ResetShown();
    }

    // steppedAside: the meters are hidden while another display takes their place.
    public void Update(Player player, Demigod god, float dt,
        bool steppedAside = false)
    {
        bool showEnergy = Plugin.ShowEnergyBar.Value;
        bool showXp = Plugin.ShowXpBar.Value;
        // Any of these hides the root without destroying it, so showing again needs no rebuild.
        if (player == null || god == null || player.IsDead() || (!showEnergy && !showXp)
            || !NdMeters.OursReplaceNd || steppedAside)
        {
            SetVisible(false);
            return;
        }
        // Build fails until the HUD root exists.
        if (_root == null && !Build()) return; // the HUD isn't ready; try again next tick
        SetVisible(true);
        if (_layoutDirty) { _layoutDirty = false; Layout(showEnergy, showXp); }

        // The colour is set only when the god changes; Build clears _colouredFor so a freshly
        // built bar gets coloured too.
        if (_colouredFor != god.DemigodName)
        {
            _colouredFor = god.DemigodName;
            _energy.SetColor(ElementColors.Of(god.DemigodName));
        }

        // _tick starts at zero, so the first Update after a build or layout reads values at once,
        // then every 0.1 seconds.
        _tick -= dt;
        if (_tick <= 0f)
        {
            _tick = TickSeconds;
            Tick(player);
        }
        // Animation runs every frame; only reading the values is throttled to the tick.
        if (_energy.Animating) _energy.Animate(dt);
        if (_xp.Animating) _xp.Animate(dt);
    }

    // --- building ---

    private bool Build()
    {
        Hud hud = Hud.instance;
        if (hud == null || hud.m_rootObject == null) return false; // not ready yet; try again later
        GameObject go = new GameObject("DemigodMeters", typeof(RectTransform), typeof(Canvas));
        _root = go.transform as RectTransform;
        _root.SetParent(hud.m_rootObject.transform, false);
        // Anchored to the bottom centre of the HUD root.
        _root.anchorMin = _root.anchorMax = new Vector2(0.5f, 0f);
        _root.pivot = new Vector2(0.5f, 0.5f);
        // Sized for both bars for now; Layout resizes it to whatever is actually shown.
        _root.sizeDelta = new Vector2(Plugin.EnergyBarWidth.Value + Gap + Plugin.XpBarWidth.Value, Height);

        // The 100 width is replaced when Layout seats the bar.
        _energy = HudBar.Create(_root, "Energy", 100f, Height, 14f);
        _xp = HudBar.Create(_root, "Xp", 100f, Height, 14f);
        _xp.SetColor(ElementColors.Xp);
        _colouredFor = null;
        _layoutDirty = true;
        ApplyLayout();
        return true;
    }

    // Either bar may be turned off; the root sizes to whatever is shown and the
    // other slides across to fill the space.
    private void Layout(bool energyOn, bool xpOn)
    {
        float energyW = Plugin.EnergyBarWidth.Value;
        float xpW = Plugin.XpBarWidth.Value;
        // With an energy width of 200 and an XP width of 150 the total is 200 + 8 + 150 = 358;
        // with only energy shown it is 200 and no gap is added.
        float total = (energyOn ? energyW : 0f) + (xpOn ? xpW : 0f) + (energyOn && xpOn ? Gap : 0f);
        _root.sizeDelta = new Vector2(total, Height);
        _energy.SetActive(energyOn);
        _xp.SetActive(xpOn);

        // Each bar is centred on its own slot, laid left to right from the root's centre.
        float left = -total * 0.5f;
        // Continuing the example, left is -179, the energy centre is -79, left becomes 29, and the
        // XP centre is 104.
        if (energyOn) { Seat(_energy, energyW, left + energyW * 0.5f); left += energyW + Gap; }
        if (xpOn) Seat(_xp, xpW, left + xpW * 0.5f);

        // New widths leave the old fill stale, so the shown values are dropped and the zeroed tick
        // redraws on this same Update.
        ResetShown();
        _tick = 0f;
        // The root's size changed, so scale and on-screen position are applied again.
        ApplyLayout();
    }

    // --- refreshing ---

    private static void Seat(HudBar bar, float outer, float centreX)
    {
        bar.SetWidth(HudBar.FillWidthFor(outer));
        RectTransform r = bar.Root;
        r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
        r.pivot = new Vector2(0.5f, 0.5f);
        r.anchoredPosition = new Vector2(centreX, 0f);
    }

    private void Tick(Player player)
    {
        if (_energy.Root.gameObject.activeSelf)
        {
            // A max of 0 leaves the bar empty rather than dividing by nothing.
            SE_Demigod status = NdBridge.StatusOf(player);
            int current = status != null ? status.Energy : 0;
            int max = NdBridge.MaxEnergy(player);
            // The segment count follows the maximum.
            if (current != _shownEnergy || max != _shownMaxEnergy)
            {
                // Segments are rebuilt only when the maximum changes, not on every change of the
                // current value.
                if (max != _shownMaxEnergy) _energy.SetSegments(max);
                _shownEnergy = current; _shownMaxEnergy = max;
                _energy.Set(max > 0 ? (float)current / max : 0f, Loc.F("$dgp_bar_energy", current, max), true);
            }
        }

        if (_xp.Root.gameObject.activeSelf)
        {
            XpReadout.Read(player, out int level, out float fraction, out bool capped, out bool complete);
            // Floored, so 0.999 shows as 99; the bar reads full only through the complete case.
            int percent = Mathf.FloorToInt(fraction * 100f);
            // Compared by whole percent, so gains below one percent don't rewrite the bar.
            if (level != _shownLevel || percent != _shownPercent || capped != _shownCapped)
            {
                _shownLevel = level; _shownPercent = percent; _shownCapped = capped;
                string text = complete ? Loc.F("$dgp_bar_xp_max", level)
                    : capped ? Loc.F("$dgp_bar_xp_capped", level)
                    : Loc.F("$dgp_bar_xp", level, percent);
                _xp.SetColor(capped ? ElementColors.XpCapped : ElementColors.Xp);
                // A complete track fills the bar whatever the fraction says.
                _xp.Set(complete ? 1f : fraction, text, false);
            }
        }
    }

    private void ResetShown()
    {
        _shownEnergy = _shownMaxEnergy = _shownLevel = _shownPercent = -1;
        _shownCapped = false;
    }

    private void SetVisible(bool visible)
    {
        if (_root != null && _root.gameObject.activeSelf != visible) _root.gameObject.SetActive(visible);
    }
}
