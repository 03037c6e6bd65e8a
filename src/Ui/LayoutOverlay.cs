using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using DemigodPanel.Diagnostics;
using DemigodPanel.Nd;
using Jotunn.Managers;
using NorseDemigods;
using NorseDemigods.Util;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DemigodPanel.Ui;

/// <summary>
/// Lets you place the HUD meters with a mouse. While the inventory or the menu is open every part
/// of the HUD gets a transparent proxy over it: drag that to move the part, and the value is
/// written to its config entry when the drag ends. Nothing is shown while neither is open; the
/// parts themselves are never reparented, they just follow their proxy.
///
/// The ability bar's slots and the energy and XP meters also get hover boxes that show the vanilla
/// tooltip, positioned by hand.
/// </summary>
internal sealed class LayoutOverlay
{
    private enum Part { Bar, Energy, Pets, Companions, Meters, Count }

    private static readonly Guard Dragging = new("HUD dragging", true, false);

    /// <summary>
    /// An exception while showing or hiding a tooltip turns tooltips off for good rather than
    /// throwing on every hover.
    /// </summary>
    private static readonly Guard Tooltips = new("Ability bar tooltips", true, false);

    // These boxes are here to be seen and to take hits; drawn they would mask what they sit on.
    private static readonly Color Invisible = new(0f, 0f, 0f, 0f);

    private const int EnergyTip = -1, XpTip = -2;
    private const float ResyncSeconds = 1f;
    private const float ScreenMargin = 24f;

    private readonly AbilityBar _bar;
    private readonly CompanionBars _companions;
    private readonly MeterBars _meters;

    private sealed class Proxy
    {
        public Part Part;
        public RectTransform Rt;          // our drag target, in _root

        /// <summary>What to place.</summary>
        public RectTransform Target;

        /// <summary>What the proxy covers: the bar's bounds for the bar, otherwise the target itself.</summary>
        public RectTransform Measure;
        public Camera Cam;                // of that canvas's render camera; null when it is overlay
    }

    private sealed class DragHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public LayoutOverlay Owner;
        public Proxy Proxy;

        public void OnBeginDrag(PointerEventData e) { if (Dragging.Ready) try { Owner.BeginDrag(Proxy, e); } catch (Exception ex) { Dragging.Fail(ex); } }
        public void OnDrag(PointerEventData e)      { if (Dragging.Ready) try { Owner.Drag(Proxy, e); } catch (Exception ex) { Dragging.Fail(ex); } }
        public void OnEndDrag(PointerEventData e)   { try { var t = Perf.Begin(); var m = Perf.BeginMem(); Owner.EndDrag(Proxy); Perf.End(Perf.Scope.ConfigWrite, t, m); } catch (Exception ex) { Dragging.Fail(ex); } }
    }

    private sealed class SlotTip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public LayoutOverlay Owner;
        public int Index;
        public RectTransform Rect;

        public void OnPointerEnter(PointerEventData e) { if (Tooltips.Ready) try { var t = Perf.Begin(); var m = Perf.BeginMem(); Owner.ShowCard(this); Perf.End(Perf.Scope.Tooltip, t, m); } catch (Exception ex) { Tooltips.Fail(ex); Hide(); } }
        public void OnPointerExit(PointerEventData e) => Hide();
        private void OnDisable() { if (Owner != null) Hide(); }

        private void Hide() { try { Owner.HideCard(this); } catch (Exception ex) { Tooltips.Fail(ex); } }
    }

    private readonly Proxy[] _proxies = new Proxy[(int)Part.Count];
    private readonly List<SlotTip> _tips = new();
    private readonly Vector3[] _corners = new Vector3[4];

    private RectTransform _root;
    private GameObject _tooltipPrefab;   // the vanilla item-grid one, for the slot tooltips
    private GameObject _card;            // ours, instantiated from it
    private RectTransform _cardPanel;
    private TMP_Text _cardTopic, _cardText;
    private SlotTip _energyTip, _xpTip;
    private SlotTip _hovered;
    private bool _built, _open;
    private float _resync;
    private int _stamp;
    private int _tipsVersion = -1;

    private Proxy _drag;
    private Vector2 _pressScreen;
    private Vector2 _startCenter;
    private Vector2 _startValue;
    private Vector2 _startAnchored;
    private Vector2 _startProxy;
    private Vector2 _delta;

    public LayoutOverlay(AbilityBar bar, MeterBars meters, CompanionBars companions)
    {
        _bar = bar;
        _meters = meters;
        _companions = companions;
    }

    public bool IsOpen => _open;

    public void Update(bool allowed) 
    {
        // The editor is up while the inventory or the menu is.
        var want = allowed && (InventoryGui.IsVisible() || Menu.IsVisible());
        if (want != _open) SetOpen(want);
        if (!_open || _drag != null) return;

        var t = Perf.Begin();
        var m = Perf.BeginMem();

        _resync -= Time.unscaledDeltaTime;
        var stamp = Stamp();
        if (stamp != _stamp || _resync <= 0f) { _stamp = stamp; _resync = ResyncSeconds; Sync(); }

        Perf.End(Perf.Scope.Overlay, t, m);
    }

    /// <summary>Moves the part being dragged along with its proxy.</summary>
    public void LateUpdate()
    {
        if (_drag == null) return;

        if (_drag.Target == null) { Commit(); return; }

        var t = Perf.Begin();
        var m = Perf.BeginMem();

        var value = _startAnchored + _delta;
        // Our own parts are kept on screen while they move.
        if (IsOurs(_drag.Part)) value = UiKit.OnScreen(_drag.Target, value);

        PlaceTarget(_drag.Part, value);

        Perf.End(Perf.Scope.OverlayDrag, t, m);
    }

    public void Close() { if (_open) SetOpen(false); }

    public void Destroy()
    {
        Close();
        if (_root != null) UnityEngine.Object.Destroy(_root.gameObject);
        _root = null;
        _built = false;
        _card = null;
        _hovered = null;
        _energyTip = _xpTip = null;
        _tips.Clear();
        _tipsVersion = -1;
    }

    private void SetOpen(bool open)
    {
        if (open)
        {
            if (!_built) Build();
            if (_root == null) return; // Build ran before GUIManager was up; try again next time

            _open = true;
            _stamp = 0;
            _resync = 0f;
            _root.SetAsLastSibling();   // the editor belongs at the top
            _root.gameObject.SetActive(true);
            return;
        }

        // A drag that is still open across the close has to land before it goes.
        if (_drag != null) Commit();

        _open = false;
        HideCard();
        if (_root != null) _root.gameObject.SetActive(false);
    }

    private void Build()
    {
        if (GUIManager.CustomGUIFront == null) return; // too early; try again next time
        _built = true;

        var go = new GameObject("DemigodLayoutOverlay", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        _root = (RectTransform)go.transform;
        _root.SetParent(GUIManager.CustomGUIFront.transform, false);
        UiKit.Fill(_root, 0f);
        go.SetActive(false);

        // The nd meters are offered only where their position entries exist.
        _proxies[(int)Part.Bar] = MakeProxy(Part.Bar);
        if (NdMeters.EnergyPosition != null) _proxies[(int)Part.Energy] = MakeProxy(Part.Energy);
        if (NdMeters.PetPosition != null)    _proxies[(int)Part.Pets] = MakeProxy(Part.Pets);
        _proxies[(int)Part.Companions] = MakeProxy(Part.Companions);
        _proxies[(int)Part.Meters] = MakeProxy(Part.Meters);
    }

    private Proxy MakeProxy(Part part)
    {
        var go = new GameObject("Move" + part, typeof(RectTransform), typeof(Image));
        var rt = (RectTransform)go.transform;
        rt.SetParent(_root, false);
        // A centre anchor with a corner pivot; position and size are applied every sync.
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = Vector2.zero;

        HitArea(go.GetComponent<Image>());

        var proxy = new Proxy { Part = part, Rt = rt };

        var handle = go.AddComponent<DragHandle>();
        handle.Owner = this;
        handle.Proxy = proxy;
        go.SetActive(false);
        return proxy;
    }

    /// <summary>
    /// A see-through, clickable box: raycasting needs a graphic, and culling keeps the clear one
    /// from being meshed.
    /// </summary>
    private static void HitArea(Image img)
    {
        img.sprite = UiKit.White;
        img.color = Invisible;
        img.raycastTarget = true;
        img.canvasRenderer.cullTransparentMesh = true;
    }

    /// <summary>
    /// Everything the proxies are fitted from, folded into one hash, so a change anywhere re-fits
    /// them at once rather than on the next resync.
    /// </summary>
    private int Stamp()
    {
        var hash = (_bar.Version * 31 + (_bar.Root != null ? 1 : 0)) * 31 + (NdMeters.OursReplaceNd ? 1 : 0);

        var companion = _companions.Root;
        hash = hash * 31 + (companion != null ? companion.sizeDelta.GetHashCode() : 0);

        hash = ((((hash * 31 + Plugin.CompanionsOffset.Value.GetHashCode()) * 31
                    + Plugin.CompanionsScale.Value.GetHashCode()) * 31
                   + Plugin.MetersOffset.Value.GetHashCode()) * 31
                  + Plugin.MetersScale.Value.GetHashCode()) * 31
                 + (_meters.Root != null ? 1 : 0) + (_meters.EnergyRect != null ? 2 : 0) + (_meters.XpRect != null ? 4 : 0);

        var meters = _meters.Root;
        hash = hash * 31 + (meters != null ? meters.sizeDelta.GetHashCode() : 0);
        hash = hash * 31 + Plugin.BarOffset.Value.GetHashCode();
        hash = hash * 31 + Plugin.BarScale.Value.GetHashCode();

        var energy = NdMeters.Energy;
        hash = hash * 31 + (energy != null ? energy.GetInstanceID() : 0);
        var pet = NdMeters.Pet;
        hash = hash * 31 + (pet != null ? pet.GetInstanceID() : 0);
        hash = hash * 31 + (NdMeters.EnergyPosition != null ? NdMeters.EnergyPosition.Value.GetHashCode() : 0);
        hash = hash * 31 + (NdMeters.PetPosition != null ? NdMeters.PetPosition.Value.GetHashCode() : 0);
        return (hash * 31 + Screen.width) * 31 + Screen.height; // change the resolution while open
    }

    /// <summary>
    /// Follow every part on screen. A proxy either covers its part or is hidden.
    /// </summary>
    private void Sync()
    {
        var oursReplaceNd = NdMeters.OursReplaceNd; // the one thing the two arrangements disagree on

        SyncProxy(_proxies[(int)Part.Bar], _bar.Root, _bar.Bounds); // the bounds, not the sprites
        // While ours replace nd's meters, theirs are not offered and ours are.
        SyncProxy(_proxies[(int)Part.Energy], oursReplaceNd ? null : NdMeters.Energy);
        SyncProxy(_proxies[(int)Part.Pets], oursReplaceNd ? null : NdMeters.Pet);
        SyncProxy(_proxies[(int)Part.Companions], oursReplaceNd ? _companions.Root : null);
        SyncProxy(_proxies[(int)Part.Meters], oursReplaceNd ? _meters.Root : null);

        SyncTips();
    }

    private void SyncProxy(Proxy proxy, RectTransform target, RectTransform measure = null)
    {
        if (proxy == null) return;

        if (target != proxy.Target)
        {
            proxy.Target = target;
            proxy.Cam = CameraOf(target);
        }
        proxy.Measure = target != null ? (measure ?? target) : null;

        var show = target != null
                && ScreenRect(proxy.Measure, proxy.Cam, out var lo, out var hi)
                && OnScreen(lo, hi)
                && Cover(proxy.Rt, _root, lo, hi);
        if (proxy.Rt.gameObject.activeSelf != show) proxy.Rt.gameObject.SetActive(show);
    }

    /// <summary>
    /// Fits a hover box over each ability bar slot and over the energy and XP meters.
    /// </summary>
    private void SyncTips()
    {
        var bar = _proxies[(int)Part.Bar];

        if (_tipsVersion != _bar.Version) RebuildTips(bar);

        var meters = _proxies[(int)Part.Meters];
        if (meters.Rt.gameObject.activeSelf)
        {
            CoverInfo(_energyTip, _meters.EnergyRect, meters);
            CoverInfo(_xpTip, _meters.XpRect, meters);
        }

        if (!bar.Rt.gameObject.activeSelf) return;

        var shown = Mathf.Min(_bar.SlotCount, _tips.Count);
        for (var i = 0; i < shown; i++)
        {
            var tip = _tips[i];
            var vis = ScreenRect(_bar.SlotRect(i), bar.Cam, out var lo, out var hi)
                      && Cover(tip.Rect, bar.Rt, lo, hi);
            if (tip.gameObject.activeSelf != vis) tip.gameObject.SetActive(vis);
        }
    }

    /// <summary>
    /// Builds the overlay and the tooltip card ahead of time, when the vanilla tooltip prefab is
    /// available.
    /// </summary>
    public void Warm()
    {
        if (!_built) Build();
        if (_root != null) EnsureCard();
    }

    private void EnsureCard()
    {
        var inv = InventoryGui.instance;
        if (_tooltipPrefab == null && inv != null && inv.m_playerGrid != null && inv.m_playerGrid.m_elementPrefab != null)
        {
            var tip = inv.m_playerGrid.m_elementPrefab.GetComponentInChildren<UITooltip>(true);
            _tooltipPrefab = tip != null ? tip.m_tooltipPrefab : null;
        }
        if (_tooltipPrefab != null && _card == null) BuildCard();
    }

    private void RebuildTips(Proxy barProxy)
    {
        EnsureCard();
        if (_tooltipPrefab == null) return; // try again on the next change

        _tipsVersion = _bar.Version;
        for (var i = _bar.SlotCount; i < _tips.Count; i++) _tips[i].gameObject.SetActive(false);

        while (_tips.Count < _bar.SlotCount) _tips.Add(MakeTip(barProxy.Rt, _tips.Count));

        var meters = _proxies[(int)Part.Meters];
        _energyTip ??= MakeTip(meters.Rt, EnergyTip);
        _xpTip ??= MakeTip(meters.Rt, XpTip);
    }

    private void CoverInfo(SlotTip tip, RectTransform target, Proxy owner)
    {
        if (tip == null) return;
        var vis = target != null
                  && ScreenRect(target, owner.Cam, out var lo, out var hi)
                  && Cover(tip.Rect, owner.Rt, lo, hi);
        if (tip.gameObject.activeSelf != vis) tip.gameObject.SetActive(vis);
    }

    private SlotTip MakeTip(RectTransform parent, int index)
    {
        var go = new GameObject("Tip" + index, typeof(RectTransform), typeof(Image));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.anchorMin = rt.anchorMax = Vector2.zero;
        rt.pivot = Vector2.zero;
        HitArea(go.GetComponent<Image>()); // hovering works here too

        var tip = go.AddComponent<SlotTip>();
        tip.Owner = this;
        tip.Index = index;
        tip.Rect = rt;
        return tip;
    }

    private void BuildCard()
    {
        _card = UnityEngine.Object.Instantiate(_tooltipPrefab, _root);
        _card.name = "DemigodSlotTooltip";
        _card.SetActive(false);

        // Only ever shown and hidden as a whole, and never in the way of the pointer.
        var group = _card.GetComponent<CanvasGroup>();
        if (group == null) group = _card.AddComponent<CanvasGroup>();
        group.blocksRaycasts = false;
        group.interactable = false;

        _cardPanel = _card.transform.childCount > 0 ? _card.transform.GetChild(0) as RectTransform : null;
        if (_cardPanel == null) _cardPanel = (RectTransform)_card.transform;

        _cardTopic = TextIn(_card.transform, "Topic");
        _cardText  = TextIn(_card.transform, "Text");
        if (_cardText == null)
        {
            Plugin.Log.LogWarning("The vanilla tooltip prefab has no Text element; ability bar tooltips are off.");
            UnityEngine.Object.Destroy(_card);
            _card = null;
        }
    }

    /// <summary>The TMP text on the named child, if there is one.</summary>
    private static TMP_Text TextIn(Transform root, string name)
    {
        var t = global::Utils.FindChild(root, name, global::Utils.IterativeSearchType.DepthFirst);
        return t != null ? t.GetComponent<TMP_Text>() : null;
    }

    private void ShowCard(SlotTip tip)
    {
        if (_card == null || _drag != null) return;

        string topic, text;
        var player = Player.m_localPlayer;
        if (tip.Index == EnergyTip)      { topic = Loc.T("$dgp_vitals_energy"); text = Texts.EnergyTooltip(player); }
        else if (tip.Index == XpTip)     { topic = Loc.T("$dgp_vitals_xp"); text = Texts.XpTooltip(player); }
        else
        {
            var ability = _bar.SlotAbility(tip.Index);
            if (ability == null) return;
            topic = ability.DisplayName ?? string.Empty;
            text = Texts.AbilityTooltip(ability, player);
        }

        _hovered = tip;
        if (_cardTopic != null) _cardTopic.text = topic;
        _cardText.text = NumberStyle.Tint(text);
        _card.transform.SetAsLastSibling();
        _card.SetActive(true);

        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(_cardPanel);

        // Centred just above its slot, then shifted to stay inside the screen margin.
        tip.Rect.GetWorldCorners(_corners);
        var below = (_corners[1] + _corners[2]) * 0.5f + Vector3.up * (8f * _root.lossyScale.y);

        _cardPanel.GetWorldCorners(_corners);
        _card.transform.position += below - (_corners[0] + _corners[3]) * 0.5f;

        _cardPanel.GetWorldCorners(_corners);
        var shift = Vector3.zero;
        if (_corners[0].x < ScreenMargin) shift.x = ScreenMargin - _corners[0].x;
        else if (_corners[2].x > Screen.width - ScreenMargin) shift.x = Screen.width - ScreenMargin - _corners[2].x;
        if (_corners[1].y > Screen.height - ScreenMargin) shift.y = Screen.height - ScreenMargin - _corners[1].y;
        _card.transform.position += shift;
    }

    private void HideCard(SlotTip tip = null)
    {
        if (tip != null && tip != _hovered) return; // a stale exit must not hide the newer card
        _hovered = null;
        if (_card != null && _card.activeSelf) _card.SetActive(false);
    }

    private static Camera CameraOf(RectTransform target)
    {
        var c = target != null ? target.GetComponentInParent<Canvas>() : null;
        var root = c != null ? c.rootCanvas : null;
        return root != null && root.renderMode != RenderMode.ScreenSpaceOverlay ? root.worldCamera : null;
    }

    /// <summary>
    /// The rect rt's corners land on, in screen points, through `cam` (null for overlay space).
    /// False when it is empty.
    /// </summary>
    private bool ScreenRect(RectTransform rt, Camera cam, out Vector2 min, out Vector2 max)
    {
        rt.GetWorldCorners(_corners);
        min = RectTransformUtility.WorldToScreenPoint(cam, _corners[0]);
        max = RectTransformUtility.WorldToScreenPoint(cam, _corners[2]);
        return max.x > min.x && max.y > min.y;
    }

    private static bool OnScreen(Vector2 min, Vector2 max)
    {
        var mid = (min + max) * 0.5f;
        return mid.x >= 0f && mid.y >= 0f && mid.x <= Screen.width && mid.y <= Screen.height;
    }

    /// <summary>
    /// Writes rt's anchoredPosition/sizeDelta, in its parent's space, so it covers screen rect
    /// [screenMin, screenMax]. Only changes of more than half a unit are written.
    /// </summary>
    private static bool Cover(RectTransform rt, RectTransform parent, Vector2 screenMin, Vector2 screenMax)
    {
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenMin, null, out var pos) ||
            !RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenMax, null, out var corner))
        {
            return false;
        }

        if ((rt.anchoredPosition - pos).sqrMagnitude > 0.25f) rt.anchoredPosition = pos;
        var size = corner - pos;
        if ((rt.sizeDelta - size).sqrMagnitude > 0.25f) rt.sizeDelta = size;
        return true;
    }

    private void BeginDrag(Proxy proxy, PointerEventData e)
    {
        // Only the left button drags.
        if (e.button != PointerEventData.InputButton.Left || proxy.Target == null || _drag != null ||
            !ScreenRect(proxy.Measure ?? proxy.Target, proxy.Cam, out var lo, out var hi))
        {
            e.pointerDrag = null; // cancel this drag
            return;
        }

        HideCard();

        _drag = proxy;
        _pressScreen = e.pressPosition;
        _startCenter = (lo + hi) * 0.5f;
        _startValue = IsOurs(proxy.Part) ? Round(proxy.Target.anchoredPosition) : ReadValue(proxy.Part); // for nd's parts, the entry
        _startAnchored = proxy.Target.anchoredPosition;
        _startProxy = proxy.Rt.anchoredPosition;
        _delta = Vector2.zero;
        Drag(proxy, e);
    }

    private void Drag(Proxy proxy, PointerEventData e)
    {
        if (_drag != proxy || proxy.Target == null) return;

        // Keep an nd part's centre inside the screen margin while it is moved.
        var press = e.position - _pressScreen;
        if (!IsOurs(proxy.Part))
        {
            press.x = Mathf.Clamp(press.x, ScreenMargin - _startCenter.x, Screen.width - ScreenMargin - _startCenter.x);
            press.y = Mathf.Clamp(press.y, ScreenMargin - _startCenter.y, Screen.height - ScreenMargin - _startCenter.y);
        }
        var screen = _pressScreen + press;

        // The part moves in its parent's space, rounded to whole units; the proxy in ours.
        _delta = Round(LocalDelta(proxy.Target.parent as RectTransform, proxy.Cam, _pressScreen, screen));

        proxy.Rt.anchoredPosition = _startProxy + LocalDelta(_root, null, _pressScreen, screen);
    }

    private void EndDrag(Proxy proxy)
    {
        if (_drag != proxy) return;
        Commit();
    }

    /// <summary>
    /// Writes the dragged position to its config entry, rounded to whole units; our own parts are
    /// kept on screen first. Runs however the drag ends, also when the editor closes mid-drag.
    /// </summary>
    private void Commit()
    {
        var proxy = _drag;
        _drag = null;
        _resync = 0f; // the part catches up to its clamped value on the next sync

        if (proxy == null || _delta == Vector2.zero) return;

        var value = Round(_startValue + _delta);
        if (IsOurs(proxy.Part)) value = Round(UiKit.OnScreen(proxy.Target, value));

        switch (proxy.Part)
        {
            case Part.Bar:        if (Plugin.BarOffset.Value != value) Plugin.BarOffset.Value = value; break;
            case Part.Energy:     NdMeters.Save(NdMeters.EnergyPosition, value); break;
            case Part.Pets:       NdMeters.Save(NdMeters.PetPosition, value); break;
            case Part.Companions: if (Plugin.CompanionsOffset.Value != value) Plugin.CompanionsOffset.Value = value; break;
            case Part.Meters:     if (Plugin.MetersOffset.Value != value) Plugin.MetersOffset.Value = value; break;
        }
    }

    private static Vector2 ReadValue(Part part) => part switch
    {
        Part.Bar => Plugin.BarOffset.Value,
        Part.Energy => Value(NdMeters.EnergyPosition),
        Part.Companions => Plugin.CompanionsOffset.Value,
        Part.Meters => Plugin.MetersOffset.Value,
        _ => Value(NdMeters.PetPosition)
    };

    private static bool IsOurs(Part part) => part is Part.Bar or Part.Companions or Part.Meters;

    private static Vector2 Value(ConfigEntry<Vector2> entry) => entry != null ? entry.Value : Vector2.zero;

    private void PlaceTarget(Part part, Vector2 anchored)
    {
        switch (part)
        {
            case Part.Bar:        _bar.Place(anchored); break;
            case Part.Energy:     NdMeters.PlaceEnergy(anchored); break;
            case Part.Pets:       NdMeters.PlacePets(anchored); break;
            case Part.Companions: _companions.Place(anchored); break;
            case Part.Meters:     _meters.Place(anchored); break;
        }
    }

    /// <summary>The displacement `space` sees between a screen point and another: the same camera both ways.</summary>
    private static Vector2 LocalDelta(RectTransform space, Camera cam, Vector2 from, Vector2 to) =>
        space != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(space, from, cam, out var a) &&
        RectTransformUtility.ScreenPointToLocalPointInRectangle(space, to, cam, out var b)
            ? b - a
            : Vector2.zero;

    private static Vector2 Round(Vector2 v) => new(Mathf.Round(v.x), Mathf.Round(v.y));
}
