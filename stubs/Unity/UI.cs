// Stand-in for Unity's UnityEngine.UI (graphics, buttons, scrolling, layout), written from DemigodPanel's callers;
// renders nothing. Layout runs only where the code reads sizes back: layout groups, LayoutElement and
// ContentSizeFitter, with a rough text measure, on ForceRebuildLayoutImmediate and at the end of each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Only transform is declared here; Unity's interface also requires Rebuild, LayoutComplete,
    /// GraphicUpdateComplete and IsDestroyed.
    /// </summary>
    public interface ICanvasElement { Transform transform { get; } }

    public class CanvasUpdateRegistry
    {
        public static CanvasUpdateRegistry instance { get; } = new CanvasUpdateRegistry();
    }

    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Filled = 3 }
        public enum FillMethod { Horizontal, Radial360 = 4 }
        public enum Origin360 { Bottom, Top = 2 }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public bool fillClockwise { get; set; } = true;
        public float fillAmount { get; set; } = 1f;
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public float preferredWidth => TextMeasure.Width(text, fontSize, supportRichText);
        public float preferredHeight =>
            TextMeasure.Height(text, fontSize, supportRichText, horizontalOverflow == HorizontalWrapMode.Wrap ? rectTransform.rect.width : 0f);
    }

    // Rough text metrics: a character is half the font size wide, a line 1.2 font sizes tall.
    internal static class TextMeasure
    {
        static readonly Regex s_tags = new Regex("<[^>]*>");
        static string[] Lines(string text, bool rich) => (rich ? s_tags.Replace(text ?? "", "") : text ?? "").Split('\n');

        internal static float Width(string text, float size, bool rich) => Lines(text, rich).Max(l => l.Length) * size * 0.5f;

        internal static float Height(string text, float size, bool rich, float wrapWidth)
        {
            if (string.IsNullOrEmpty(text)) return 0f;
            int lines = Lines(text, rich).Sum(l => wrapWidth > 0f ? Math.Max(1, Mathf.CeilToInt(l.Length * size * 0.5f / wrapWidth)) : 1);
            return lines * size * 1.2f;
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, BottomToTop = 2 }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
    }

    public class InputField : Selectable
    {
        public bool isFocused { get; set; } // host: settable focus
    }

    public class RectMask2D : MonoBehaviour { }
    public class GraphicRaycaster : MonoBehaviour { }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        /// <summary>
        /// Empty in this stub, which keeps no scroll velocity; Unity sets the velocity to zero.
        /// </summary>
        public void StopMovement() { }

        float Hidden => content == null ? 0f : content.rect.height - (viewport != null ? viewport.rect.height : ((RectTransform)transform).rect.height);

        // 1 is the top: content anchored at the top shows its top at y = 0 and its bottom at y = Hidden.
        public float verticalNormalizedPosition
        {
            get => Hidden <= 0f ? 1f : 1f - content.anchoredPosition.y / Hidden;
            set { if (content != null) content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1f - Mathf.Clamp01(value)) * Mathf.Max(0f, Hidden)); }
        }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public float spacing { get; set; }
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        internal abstract int MainAxis { get; }
        internal bool Controls(int axis) => axis == 0 ? childControlWidth : childControlHeight;
        internal bool Expands(int axis) => axis == 0 ? childForceExpandWidth : childForceExpandHeight;
        internal float Padding(int axis) => axis == 0 ? padding.horizontal : padding.vertical;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override int MainAxis => 1; }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override int MainAxis => 0; }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            Place(layoutRoot, 0);
            Place(layoutRoot, 1);
        }

        // End of frame: every layout root (a layout node whose parent is not itself laid out by a group).
        internal static void RebuildAll()
        {
            foreach (GameObject root in GameObject.Roots.ToArray())
                foreach (GameObject go in Messages.Tree(root, false))
                    if (go.transform is RectTransform rt && IsLayout(rt) && !(rt.parent is RectTransform p && Group(p) != null))
                        ForceRebuildLayoutImmediate(rt);
        }

        static bool IsLayout(RectTransform rt) => Group(rt) != null || Fitter(rt) != null;
        static HorizontalOrVerticalLayoutGroup Group(Transform t) => Enabled(t.GetComponent<HorizontalOrVerticalLayoutGroup>());
        static ContentSizeFitter Fitter(Transform t) => Enabled(t.GetComponent<ContentSizeFitter>());
        static T Enabled<T>(T b) where T : Behaviour => b != null && b.isActiveAndEnabled ? b : null;
        static float Get(Vector2 v, int axis) => axis == 0 ? v.x : v.y;
        static Vector2 With(Vector2 v, int axis, float value) => axis == 0 ? new Vector2(value, v.y) : new Vector2(v.x, value);

        static List<RectTransform> Children(RectTransform rt)
        {
            var list = new List<RectTransform>();
            for (int i = 0; i < rt.childCount; i++)
                if (rt.GetChild(i) is RectTransform c && c.gameObject.activeInHierarchy)
                {
                    LayoutElement le = Enabled(c.GetComponent<LayoutElement>());
                    if (le == null || !le.ignoreLayout) list.Add(c);
                }
            return list;
        }

        // Minimum and preferred size along an axis, as the layout system would report them.
        static float Min(RectTransform rt, int axis)
        {
            LayoutElement le = Enabled(rt.GetComponent<LayoutElement>());
            float set = le == null ? -1f : axis == 0 ? le.minWidth : le.minHeight;
            if (set >= 0f) return set;
            HorizontalOrVerticalLayoutGroup g = Group(rt);
            return g == null ? 0f : Combine(g, rt, axis, c => g.Controls(axis) ? Min(c, axis) : Get(c.rect.size, axis));
        }

        internal static float Preferred(RectTransform rt, int axis)
        {
            float min = Min(rt, axis);
            LayoutElement le = Enabled(rt.GetComponent<LayoutElement>());
            float set = le == null ? -1f : axis == 0 ? le.preferredWidth : le.preferredHeight;
            if (set >= 0f) return Mathf.Max(min, set);
            HorizontalOrVerticalLayoutGroup g = Group(rt);
            float own = 0f;
            if (g != null) own = Combine(g, rt, axis, c => g.Controls(axis) ? Preferred(c, axis) : Get(c.rect.size, axis));
            else if (rt.GetComponent<TMPro.TMP_Text>() is TMPro.TMP_Text tmp && tmp.enabled)
                own = axis == 0 ? tmp.preferredWidth : tmp.preferredHeight;
            else if (rt.GetComponent<Text>() is Text text && text.enabled)
                own = axis == 0 ? text.preferredWidth : text.preferredHeight;
            return Mathf.Max(min, own);
        }

        static float Combine(HorizontalOrVerticalLayoutGroup g, RectTransform rt, int axis, Func<RectTransform, float> size)
        {
            List<RectTransform> kids = Children(rt);
            if (axis != g.MainAxis) return g.Padding(axis) + (kids.Count == 0 ? 0f : kids.Max(size));
            return g.Padding(axis) + kids.Sum(size) + g.spacing * Math.Max(0, kids.Count - 1);
        }

        static void SetSize(RectTransform rt, int axis, float size)
        {
            Rect pr = rt.parent is RectTransform p ? p.rect : default;
            rt.sizeDelta = With(rt.sizeDelta, axis, size - Get(pr.size, axis) * (Get(rt.anchorMax, axis) - Get(rt.anchorMin, axis)));
        }

        // Fitter first, then the group places its children, then each child's own layout.
        static void Place(RectTransform rt, int axis)
        {
            ContentSizeFitter fit = Fitter(rt);
            ContentSizeFitter.FitMode mode = fit == null ? ContentSizeFitter.FitMode.Unconstrained : axis == 0 ? fit.horizontalFit : fit.verticalFit;
            if (mode == ContentSizeFitter.FitMode.PreferredSize) SetSize(rt, axis, Preferred(rt, axis));
            else if (mode == ContentSizeFitter.FitMode.MinSize) SetSize(rt, axis, Min(rt, axis));

            HorizontalOrVerticalLayoutGroup g = Group(rt);
            if (g != null)
            {
                float inner = Get(rt.rect.size, axis) - g.Padding(axis);
                float pos = axis == 0 ? g.padding.left : g.padding.top;
                foreach (RectTransform c in Children(rt))
                {
                    float size = Get(c.rect.size, axis);
                    if (g.Controls(axis))
                    {
                        // On the main axis a controlled child always gets exactly its preferred
                        // size here. Unity's group shrinks children toward their minimum size when
                        // the preferred sizes don't fit, and spreads leftover space among children
                        // when childForceExpand is set on that axis.
                        size = axis == g.MainAxis ? Preferred(c, axis)
                            : Mathf.Clamp(inner, Min(c, axis), g.Expands(axis) ? inner : Preferred(c, axis));
                    }
                    // Children are hung from the group's top-left corner, as Unity's groups do.
                    c.anchorMin = With(c.anchorMin, axis, axis == 0 ? 0f : 1f);
                    c.anchorMax = With(c.anchorMax, axis, axis == 0 ? 0f : 1f);
                    if (g.Controls(axis)) c.sizeDelta = With(c.sizeDelta, axis, size);
                    float p = Get(c.pivot, axis);
                    c.anchoredPosition = With(c.anchoredPosition, axis, axis == 0 ? pos + size * p : -pos - size * (1f - p));
                    if (axis == g.MainAxis) pos += size + g.spacing;
                }
            }
            foreach (RectTransform c in Children(rt)) Place(c, axis);
        }
    }
}
