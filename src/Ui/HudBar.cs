using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DemigodPanel.Ui
{
  // The HUD's reserve bar: a single row where a trail follows the live fill, so a drop in the
  // reserve reads as a loss rather than a number changing.
  //
  // Segment ticks split the bar into equal parts.
  internal sealed class HudBar
  {
    private const float Inset = 2f;
    /// <summary>
    /// A higher multiplier draws the sliced border thinner.
    /// </summary>
    private const float FrameThinning = 3f;
    /// <summary>
    /// The trail falls by this much of the full bar per second, so a full-to-empty drop drains in
    /// about 1.7 s.
    /// </summary>
    private const float SlowSpeed = 0.6f;
    private const int MaxSegments = 30;

    private static readonly Color Back = new Color(0.07f, 0.06f, 0.05f, 0.88f);
    private static readonly Color Mark = new Color(0f, 0f, 0f, 0.55f);

    private RectTransform _area;
    private RectTransform _fast;
    private RectTransform _slow;
    private Image _fastImage;
    private Image _slowImage;
    private TMPro.TextMeshProUGUI _text;
    private readonly List<Image> _marks = new List<Image>();

    private int _segments;
    private float _slowValue;
    /// <summary>
    /// -1 means nothing has been set yet, so the first Set never starts a trail.
    /// </summary>
    private float _value = -1f;
    private string _shown;

    public RectTransform Root { get; private set; }

    public static HudBar Create(Transform parent, string name, float fillWidth, float height = 18f, float fontSize = 12f)
    {
      HudBar bar = new HudBar();

      GameObject root = new GameObject(name, typeof(RectTransform));
      bar.Root = (RectTransform)root.transform;
      bar.Root.SetParent(parent, false);

      // The frame, from the vanilla item background art, with its rim thinned through the
      // pixels-per-unit multiplier.
      Image back = UiKit.Image(bar.Root, "Frame",
        UiKit.Vanilla("item_background") ?? UiKit.White, Back, raycast: true);
      back.pixelsPerUnitMultiplier = FrameThinning;
      UiKit.Fill(back.rectTransform, 0f);

      // Nested inside the frame's own border, so the fill sits on the glass rather than under the rim.
      bar._area = UiKit.Box(bar.Root, "Fill Area", 0f, 0f, 10f, 10f);
      UiKit.Fill(bar._area, Inset);

      bar._slowImage = UiKit.Image(bar._area, "Trail", UiKit.White, Color.white, raycast: false);
      bar._slow = bar._slowImage.rectTransform;
      // The fill is created after the trail, so it draws on top and the trail shows only above it.
      bar._fastImage = UiKit.Image(bar._area, "Fill", UiKit.White, Color.white, raycast: false);
      bar._fast = bar._fastImage.rectTransform;

      Anchor(bar._slow, 0f);
      Anchor(bar._fast, 0f);

      bar._text = UiKit.Tmp(bar.Root, "Text", string.Empty, fontSize, Color.white, TMPro.TextAlignmentOptions.Center,
        0f, 0f, 10f, 10f);
      UiKit.Fill(bar._text.rectTransform, 0f);

      // The outer width adds the inset on both sides. For example, a fill of 100 gives a root 104
      // wide.
      bar.Root.sizeDelta = new Vector2(fillWidth + 2f * Inset, height);
      // The starting colour reuses the SlowSpeed value 0.6 as its red channel.
      bar.SetColor(new Color(SlowSpeed, 0.85f, 1f));
      return bar;
    }

    // The width the fill area should take for a given outer width.
    public static float FillWidthFor(float outerWidth) => Mathf.Max(10f, outerWidth - 2f * Inset);

    public void SetWidth(float fillWidth) => Root.sizeDelta = new Vector2(fillWidth + 2f * Inset, Root.sizeDelta.y);

    public void SetColor(Color color)
    {
      // Skipping an unchanged colour avoids marking the graphic dirty every frame.
      if (_fastImage.color == color) return;

      _fastImage.color = color;
      // The trail is a paler, partly clear shade of the fill: 55% toward white at alpha 0.75.
      Color slow = Color.Lerp(color, Color.white, 0.55f);
      slow.a = 0.75f;
      _slowImage.color = slow;
    }

    // Up to MaxSegments-1 ticks; more than that and the bar is decoration, so clear them.
    public void SetSegments(int count)
    {
      // More than MaxSegments drops the ticks entirely. Counts of 1 or less also show none, since
      // n segments need n - 1 ticks.
      count = count > MaxSegments ? 0 : count;
      if (count == _segments) return;
      _segments = count;

      int wanted = Mathf.Max(0, count - 1);
      while (_marks.Count < wanted) _marks.Add(UiKit.Image(_area, "Mark", UiKit.White, Mark, raycast: false));

      for (int i = 0; i < _marks.Count; i++)
      {
        bool show = i < wanted;
        Image mark = _marks[i];
        if (mark.gameObject.activeSelf != show) mark.gameObject.SetActive(show);
        if (!show) continue;

        // For example, with 4 segments the ticks sit at 0.25, 0.5 and 0.75 of the width.
        float x = (i + 1f) / count;
        RectTransform rt = mark.rectTransform;
        rt.anchorMin = new Vector2(x, 0f);
        rt.anchorMax = new Vector2(x, 1f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(1.5f, 0f);
        rt.anchoredPosition = Vector2.zero;
        // Ticks are moved to the last sibling so they draw over both fills.
        rt.SetAsLastSibling();
      }
    }

    // Fill and trail. The trail holds on a falling fill and drifts down after it in Animate; a
    // rising fill takes the trail along at once.
    public void Set(float fraction, string text, bool trail = true)
    {
      fraction = Mathf.Clamp01(fraction);

      if (fraction != _value)
      {
        // Passing trail false, or setting the first value, snaps the trail to the fill.
        bool falling = trail && _value >= 0f && fraction < _value;
        _value = fraction;
        Anchor(_fast, fraction);
        if (!falling) { _slowValue = fraction; Anchor(_slow, fraction); }
      }

      // Only a changed string is assigned, so TextMeshPro does not rebuild its mesh each frame.
      if (text != _shown) { _shown = text; _text.text = text; }
    }

    public void Animate(float dt)
    {
      // The trail never sinks below the live fill.
      _slowValue = Mathf.Max(_value, _slowValue - SlowSpeed * dt);
      Anchor(_slow, _slowValue);
    }

    // True while the trail still stands above the fill.
    public bool Animating => _value >= 0f && _slowValue > _value + 0.0005f;

    public void SetActive(bool active)
    {
      if (Root != null && Root.gameObject.activeSelf != active) Root.gameObject.SetActive(active);
    }

    private static void Anchor(RectTransform fill, float fraction)
    {
      fill.anchorMin = Vector2.zero;
      fill.anchorMax = new Vector2(fraction, 1f);
      fill.offsetMin = Vector2.zero;
      fill.offsetMax = Vector2.zero;
    }
  }
}
