/*
 * Splits tinted body text into paragraphs at blank lines, keeping a blank line inside a paragraph
 * while a color, size, bold, italic or link tag is still open. Each paragraph goes into its own
 * TextMeshProUGUI block under the content transform. Blocks are created only when more are needed,
 * and the extras are hidden. Every block carries a LinkHover that, as the pointer moves, finds the
 * link under it, asks the body's Detail function for text and shows it in the single shared
 * ValueTip. Pulse shows one text and switches to another after a realtime delay, using a coroutine
 * on a runner attached to the content object; Set and Pulse both cancel any switch still pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DemigodPanel.Diagnostics;
using DemigodPanel.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DemigodPanel.Ui;

/// Body copy split into paragraph blocks whose <link="..."> anchors show tooltips on hover.
/// Blocks are created on first use and reused; surplus blocks are hidden.
internal sealed class RichBody
{
    /// <summary>
    /// StringSplitOptions.None keeps empty pieces, so four newlines in a row yield an empty piece
    /// that Paragraphs drops after trimming.
    /// </summary>
    private static readonly string[] Separator = { "\n\n" };
    private readonly RectTransform _content;
    private readonly float _size;
    private readonly float _width;
    /// <summary>
    /// Block i shows paragraph i; the list only grows.
    /// </summary>
    private readonly List<TextMeshProUGUI> _blocks = new List<TextMeshProUGUI>();
    /// <summary>
    /// Reused on every call and returned by Paragraphs, so the caller must finish with it before
    /// splitting again.
    /// </summary>
    private readonly List<string> _parts = new List<string>();
    /// <summary>
    /// Holds the tinted text last shown, so Show can skip a repeat; it starts null, so even an
    /// empty first text is applied.
    /// </summary>
    private string _current;
    /// <summary>
    /// Maps a link ID to tooltip text, where null or empty hides the tip. Each LinkHover reads it
    /// at every pointer move, so reassigning it needs no rebuild.
    /// </summary>
    public Func<string, string> Detail;

    public RichBody(RectTransform content, float size, float width)
    {
        _content = content;
        _size = size;
        _width = width;
    }

    public void Set(string text)
    {
        // Without this, a pulse still pending would later overwrite the text set here.
        if (_pulse != null) StopPulse();
        Show(text);
    }

    /// Shows the pulsed text, then the normal text half a second later.
    public void Pulse(string pulsed, string normal)
    {
        StopPulse(); Show(pulsed);
        // One runner per content object, reused across pulses.
        PulseRunner r = _content.GetComponent<PulseRunner>() ?? _content.gameObject.AddComponent<PulseRunner>();
        // A coroutine cannot start on an inactive behaviour, so the resting text is shown
        // directly.
        if (r.isActiveAndEnabled) { _pulseEnd = normal; r.Body = this; _pulse = r.StartCoroutine(After(0.5f)); }
        else Show(normal);                   // runner inactive: show the resting text now
    }

    /// <summary>
    /// Realtime, so a paused time scale does not hold the pulse.
    /// </summary>
    private IEnumerator After(float seconds) { yield return new WaitForSecondsRealtime(seconds); EndPulse(); }
    /// <summary>
    /// Taking and clearing _pulseEnd before Show means a second call, such as OnDisable after the
    /// coroutine finished, shows nothing again.
    /// </summary>
    private void EndPulse() { _pulse = null; if (_pulseEnd != null) { string t = _pulseEnd; _pulseEnd = null; Show(t); } }
    /// <summary>
    /// _content is checked because the Unity object may already be destroyed.
    /// </summary>
    private void StopPulse() { if (_pulse != null) { PulseRunner r = _content != null ? _content.GetComponent<PulseRunner>() : null; if (r != null) r.StopCoroutine(_pulse); _pulse = null; } _pulseEnd = null; }
    private Coroutine _pulse;
    private string _pulseEnd;

    /// Coroutine and target share a GameObject: the coroutine dies with the body it writes.
    private sealed class PulseRunner : MonoBehaviour
    {
        public RichBody Body;
        /// <summary>
        /// Disabling the object stops its coroutines, so the pending text is shown here rather than
        /// never.
        /// </summary>
        private void OnDisable() { Body?.EndPulse(); }
    }

    private void Show(string text)
    {
        // Tinting first makes the comparison with _current use the final string.
        text = ElementWords.Tint(text ?? string.Empty);
        if (text == _current) return;
        _current = text;
        List<string> paragraphs = Paragraphs(text);
        for (int i = 0; i < paragraphs.Count; i++)
        {
            if (i == _blocks.Count) _blocks.Add(NewBlock());
            TextMeshProUGUI block = _blocks[i];
            // Equal text is left alone, so the block is not rebuilt and its tooltip state
            // survives.
            if (block.text != paragraphs[i])
            {
                block.text = paragraphs[i];
                // The hover's stored link index could now name a different link, so any tip it
                // shows is hidden.
                block.GetComponent<LinkHover>()?.Forget();     // text replaced -> links moved
            }
            if (!block.gameObject.activeSelf) block.gameObject.SetActive(true);
        }
        // Surplus blocks are hidden rather than destroyed, ready for a longer text.
        for (int i = paragraphs.Count; i < _blocks.Count; i++)
            if (_blocks[i].gameObject.activeSelf) _blocks[i].gameObject.SetActive(false);
    }

    private TextMeshProUGUI NewBlock()
    {
        Perf.CountCreated();
        GameObject go = new GameObject("Paragraph", typeof(RectTransform));
        go.SetActive(false); // configured while inactive, activated once set up
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(_content, false);
        // The width is fixed; the height is only a starting value, and Overflow lets the text draw
        // past it.
        rt.sizeDelta = new Vector2(_width, 10f);
        TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
        TMP_FontAsset body = UiFonts.Body;
        if (body != null) tmp.font = body;
        tmp.fontSize = _size;
        tmp.color = Color.white;
        tmp.richText = true;
        tmp.textWrappingMode = TextWrappingModes.Normal;
        tmp.overflowMode = TextOverflowModes.Overflow;
        tmp.lineSpacing = 8f;
        // Needed so pointer events reach the LinkHover on this object.
        tmp.raycastTarget = true;
        LinkHover hover = go.AddComponent<LinkHover>();
        hover.Body = this;
        hover.Text = tmp;
        go.SetActive(true);                  // text assigned afterwards -> first build lays out
        return tmp;
    }

    /// Paragraph splitting that cannot tear a tag in half: blank lines split, except between an
    /// open and close tag (<size>, <color>, <b>, <i>, <link>).
    private List<string> Paragraphs(string text)
    {
        _parts.Clear();
        // No paragraphs, so Show hides every block.
        if (text.Length == 0) return _parts;
        StringBuilder sb = new StringBuilder();
        foreach (string raw in text.Split(Separator, StringSplitOptions.None))
        {
            // Puts back the separator Split removed, when a piece joins an open run.
            if (sb.Length > 0) sb.Append("\n\n");
            sb.Append(raw);
            // Example: "<b>a\n\nb</b>\n\nc" gives "<b>a" with one open tag, so reading continues;
            // "<b>a\n\nb</b>" balances and becomes paragraph one, and "c" becomes paragraph two.
            if (OpenTags(sb) > 0) continue;      // inside a tag -> doubled newline, keep reading
            string done = sb.ToString().Trim('\n', ' ');
            sb.Clear();
            if (done.Length > 0) _parts.Add(done);
        }
        // A run whose tags never closed still becomes the final paragraph.
        string tail = sb.ToString().Trim('\n', ' ');
        if (tail.Length > 0) _parts.Add(tail);
        return _parts;
    }

    /// <summary>
    /// A net count; a negative value, with more closes than opens, counts as closed because only a
    /// value above zero holds the run open.
    /// </summary>
    private static int OpenTags(StringBuilder sb)
    {
        string s = sb.ToString();
        return Count(s, "<color") - Count(s, "</color>") + Count(s, "<size") - Count(s, "</size>")
               + Count(s, "<b>") - Count(s, "</b>") + Count(s, "<i>") - Count(s, "</i>")
               + Count(s, "<link") - Count(s, "</link>");
    }

    private static int Count(string s, string token)
    {
        int n = 0;
        // Ordinal, non-overlapping search that resumes after each match.
        for (int i = s.IndexOf(token, StringComparison.Ordinal); i >= 0;
             i = s.IndexOf(token, i + token.Length, StringComparison.Ordinal)) n++;
        return n;
    }
}

/// Shows the detail tooltip for the link under the pointer.
internal sealed class LinkHover : MonoBehaviour, IPointerMoveHandler, IPointerExitHandler
{
    public RichBody Body;
    public Func<string, string> Detail;
    public TextMeshProUGUI Text;
    /// <summary>
    /// Index of the link whose tip this hover shows, or -1.
    /// </summary>
    private int _shown = -1;

    public void OnPointerMove(PointerEventData eventData)
    {
        // The body's Detail wins; the hover's own field is used only when Body is null.
        Func<string, string> detailFn = Body != null ? Body.Detail : Detail;
        if (detailFn == null || Text == null) return;
        try
        {
            Canvas canvas = Text.canvas;
            // An overlay canvas takes no camera; any other uses the canvas camera.
            Camera cam = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null
                : canvas.worldCamera;
            int index = TMP_TextUtilities.FindIntersectingLink(Text, eventData.position, cam);
            if (index == _shown)
            {
                if (index >= 0) ValueTip.Move(eventData.position); // same link: follow the pointer
                return;
            }
            _shown = index;
            // GetLinkID returns the ID given in the link tag.
            string detail = index >= 0 ? detailFn(Text.textInfo.linkInfo[index].GetLinkID()) : null;
            if (string.IsNullOrEmpty(detail)) ValueTip.Hide();
            else ValueTip.Show(detail, eventData.position);
        }
        catch (Exception ex) { _shown = -1; ValueTip.Hide(); UiKit.Hovers.Fail(ex); }
    }

    public void OnPointerExit(PointerEventData eventData) { Clear(); }

    private void OnDisable() { Clear(); }
    public void Forget() { Clear(); }   // the block's text changed, so its links did too
    /// <summary>
    /// Only the hover that showed the tip hides it, so another block's tip is left alone.
    /// </summary>
    private void Clear() { if (_shown >= 0) { _shown = -1; ValueTip.Hide(); } }
}

/// One shared tooltip for link details, parented under Jotunn's front GUI canvas.
internal static class ValueTip
{
    private static RectTransform _root;
    private static TextMeshProUGUI _text;

    public static void Show(string text, Vector2 screen)
    {
        // Times and measures the show under the Tooltip scope.
        long t = Perf.Begin(), m = Perf.BeginMem();
        ShowInner(text, screen);
        Perf.End(Perf.Scope.Tooltip, t, m);
    }

    private static void ShowInner(string text, Vector2 screen)
    {
        // No canvas yet means no tip; Ensure retries on the next call.
        if (!Ensure()) return;
        _text.text = ElementWords.Tint(text);
        // Drawn above the canvas's other children.
        _root.SetAsLastSibling();
        _root.gameObject.SetActive(true);
        // Forces the layout so the rect reflects the new text before FitToScreen and Move read its
        // size.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_root);
        UiKit.FitToScreen(_root, _root.rect.width, _root.rect.height);
        Move(screen);
    }

    public static void Move(Vector2 screen)
    {
        if (_root == null || !_root.gameObject.activeSelf) return;
        // Scales the rect into screen pixels; a scale of zero or less falls back to 1.
        float s = _root.lossyScale.x > 0f ? _root.lossyScale.x : 1f;
        Vector2 size = _root.rect.size * s;
        // The pivot is the top-left corner. With width 1920, tip width 300 and pointer x 1800, x =
        // min(1816, 1616) = 1616, keeping 4 px at the right; y keeps the bottom edge at least 4 px
        // above the screen bottom.
        float x = Mathf.Min(screen.x + 16f, Screen.width - size.x - 4f);
        float y = Mathf.Max(screen.y - 16f, size.y + 4f);
        _root.position = new Vector3(Mathf.Max(4f, x), y, 0f);
    }

    public static void Hide()
    {
        if (_root != null && _root.gameObject.activeSelf) _root.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clearing the fields makes the next Show build a new tip.
    /// </summary>
    public static void Destroy()
    {
        if (_root != null) UnityEngine.Object.Destroy(_root.gameObject);
        _root = null; _text = null;
    }

    private static bool Ensure()
    {
        if (_root != null) return true;
        GameObject canvas = Jotunn.Managers.GUIManager.CustomGUIFront;
        if (canvas == null) return false;
        GameObject go = new GameObject("DemigodValueTip", typeof(RectTransform), typeof(Image));
        _root = (RectTransform)go.transform;
        _root.SetParent(canvas.transform, false);
        _root.pivot = new Vector2(0f, 1f);
        Image im = go.GetComponent<Image>();
        im.sprite = UiKit.White;
        im.color = new Color(0.08f, 0.06f, 0.05f, 0.96f);
        // The tip sits near the pointer, so it must not take pointer events from the text beneath.
        im.raycastTarget = false;
        VerticalLayoutGroup vlg = go.AddComponent<VerticalLayoutGroup>();
        vlg.padding = new RectOffset(10, 10, 7, 7);
        vlg.childControlWidth = vlg.childControlHeight = true;
        vlg.childForceExpandWidth = vlg.childForceExpandHeight = false;
        ContentSizeFitter fitter = go.AddComponent<ContentSizeFitter>();
        // With NoWrap text, the tip's width follows its longest line.
        fitter.horizontalFit = fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        GameObject textGo = new GameObject("Text", typeof(RectTransform));
        textGo.SetActive(false); // configured while inactive, as in RichBody.NewBlock
        textGo.transform.SetParent(_root, false);
        _text = textGo.AddComponent<TextMeshProUGUI>();
        if (UiFonts.Body != null) _text.font = UiFonts.Body;
        _text.fontSize = 15f;
        _text.color = Color.white;
        _text.richText = true;
        _text.raycastTarget = false;
        _text.textWrappingMode = TextWrappingModes.NoWrap;
        textGo.SetActive(true);
        // Hidden until the first Show.
        go.SetActive(false);
        return true;
    }
}
