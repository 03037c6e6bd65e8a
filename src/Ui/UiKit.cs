/*
 * Builds the panel's uGUI pieces: colour constants, top-left-anchored boxes, images, legacy and
 * TextMeshPro text, buttons and masked scroll views, all placed with top-down y values that are
 * negated into Unity's y-up space. Every click, hover enter and hover exit goes through Run, which
 * times the callback with Perf and hands any exception to a Guard: Clicks for clicks, Hovers for
 * pointer enter and exit. ScrollView sets its ScrollRect's own wheel sensitivity to zero and
 * attaches a WheelStep that moves the content by a fixed, clamped step per notch. HoverTarget
 * relays pointer events and still delivers the exit when its object is disabled under the pointer.
 * FitToScreen and OnScreen leave the scale and clamping arithmetic to PanelFit and HudClamp.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Jotunn.Managers;
using DemigodPanel.Diagnostics;
using DemigodPanel.Logic;
using TMPro;

namespace DemigodPanel.Ui
{
    internal static class UiKit
    {
        public static readonly Color Orange = new Color(1f, 0.631f, 0.235f);   // #FFA13C
        public static readonly Color Gold = new Color(0.95f, 0.82f, 0.55f);
        public static readonly Color Muted = new Color(0.72f, 0.70f, 0.66f);
        public static readonly Color Ice = new Color(0.62f, 0.85f, 1f);
        public static readonly Color Warn = new Color(1f, 0.45f, 0.30f);

        /// <summary>
        /// Inset paints this 38% black over the white sprite.
        /// </summary>
        public static readonly Color InsetTint = new Color(0f, 0f, 0f, 0.38f);
        public static readonly Color Row = new Color(1f, 1f, 1f, 0.05f);
        /// <summary>
        /// Same hue as Orange at 22% alpha, so a selected row reads as a faint orange band.
        /// </summary>
        public static readonly Color RowSelected = new Color(1f, 0.631f, 0.235f, 0.22f);
        public static readonly Color RowHover = new Color(1f, 0.85f, 0.6f, 0.10f);

        /// <summary>
        /// Button clicks and HoverTarget clicks fail into Clicks, pointer enter and exit into
        /// Hovers, so a failure in one path is reported only to that path's guard.
        /// </summary>
        internal static readonly Guard Clicks = new("Panel buttons", true, false);
        internal static readonly Guard Hovers = new("Panel tooltips", true, false);

        // ---- Fit to screen + keep on screen ----
        // Scales the element by how much of its design size the custom GUI root can hold.
        public static void FitToScreen(RectTransform element, float designWidth, float designHeight)
        {
            // A null element is ignored, leaving any scale it already has.
            if (element == null) return;
            // Without the custom GUI root the available size is passed as 0 by 0, and
            // PanelFit.Scale decides the result.
            var parent = GUIManager.CustomGUIFront != null
                ? GUIManager.CustomGUIFront.transform as RectTransform : null;
            var size = parent != null ? parent.rect.size : Vector2.zero;
            float s = PanelFit.Scale(size.x, size.y, designWidth, designHeight, Plugin.PanelScale.Value);
            // Only x and y are scaled; z stays 1.
            element.localScale = new Vector3(s, s, 1f);
        }

        // Clamps an offset so the scaled element stays inside its parent.
        public static Vector2 OnScreen(RectTransform element, Vector2 offset)
        {
            var parent = element != null ? element.parent as RectTransform : null;
            // With no RectTransform parent there is nothing to clamp against, so the offset comes
            // back unchanged.
            if (parent == null) return offset;

            var size = parent.rect.size;
            var bounds = element.rect.size;
            var scale = element.localScale;
            var pivot = element.pivot;
            // The visible size is the rect size times the absolute scale, so a mirrored element
            // still counts as positive extent; for example a 400 by 300 rect at scale 0.8 is
            // clamped as 320 by 240.
            HudClamp.Clamp(offset.x, offset.y,
                bounds.x * Mathf.Abs(scale.x), bounds.y * Mathf.Abs(scale.y),
                pivot.x, pivot.y, size.x, size.y,
                out var x, out var y);
            return new Vector2(x, y);
        }

        /// <summary>
        /// Created on first use; Unity's null check also recreates it if the sprite was destroyed.
        /// </summary>
        private static Sprite _white;
        public static Sprite White
        {
            get
            {
                if (_white == null)
                    _white = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
                return _white;
            }
        }

        /// <summary>
        /// Looks a game sprite up by name through Jotunn's GUIManager.
        /// </summary>
        public static Sprite Vanilla(string name) => GUIManager.Instance.GetSprite(name);

        // ---- Primitives ----

        // Anchors at the panel's top-left, Unity Y-up (top edge == parent height). A positive
        // `y` is negated internally so callers can use top-down coordinates.
        public static RectTransform Box(Transform parent, string name, float x, float y, float w, float h)
        {
            // Each factory counts its new object with Perf.CountCreated.
            Perf.CountCreated();
            var go = new GameObject(name, typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            // worldPositionStays false keeps the local layout values instead of preserving a world
            // position.
            rt.SetParent(parent, false);
            var anchor = new Vector2(0f, 1f);
            rt.anchorMax = anchor;
            rt.anchorMin = anchor;
            rt.pivot = new Vector2(0f, 1f);
            // For example y = 20 gives anchoredPosition.y = -20, twenty units below the parent's
            // top edge.
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        /// <summary>
        /// Stretches rt over its whole parent, inset by margin on every side, and returns it for
        /// chaining; for example margin 4 in a 200 by 100 parent leaves 192 by 92.
        /// </summary>
        public static RectTransform Fill(RectTransform rt, float margin = 0f)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(margin, margin);
            rt.offsetMax = new Vector2(-margin, -margin);
            return rt;
        }

        public static Image Image(Transform parent, string name, Sprite sprite, Color color, bool sliced = false, bool raycast = false)
        {
            Perf.CountCreated();
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            var img = go.GetComponent<Image>();
            img.sprite = sprite;
            img.color = color;
            // Sliced is used only when asked for and the sprite has a border; a null or borderless
            // sprite falls back to Simple.
            img.type = sliced && sprite != null && sprite.border != Vector4.zero ? UnityEngine.UI.Image.Type.Sliced : UnityEngine.UI.Image.Type.Simple;
            // Decorations ignore the pointer so they never block hover or click targets beneath
            // them, unless raycast is asked for; Hover turns this back on.
            img.raycastTarget = raycast;
            return img;
        }

        // A subtle dark plate used to break text and row content into readable bands.
        public static Image Inset(Transform parent, string name, float x, float y, float w, float h)
        {
            // Box already counts the object, so no separate count is made here.
            var img = Box(parent, name, x, y, w, h).gameObject.AddComponent<Image>();
            img.sprite = White;
            img.color = InsetTint;
            img.raycastTarget = false;
            return img;
        }

        // `align` uses Unity's anchor naming, which refers to the TOP edge here (UpperLeft etc).
        public static Text Text(Transform parent, string text, int size, Color color,
            TextAnchor align, float x, float y, float w, float h,
            bool bold = false, bool norse = false, bool outline = false, bool stretch = false)
        {
            Perf.CountCreated();
            var gui = GUIManager.Instance;
            // Picks one of four fonts from the norse and bold flags.
            var font = norse ? (bold ? gui.NorseBold : gui.Norse) : (bold ? gui.AveriaSerifBold : gui.AveriaSerif);

            // CreateText places the text at the top-left anchor; the pivot and position are then
            // set the same way Box does.
            var go = gui.CreateText(text, parent, new Vector2(0f, 1f), new Vector2(0f, 1f), Vector2.zero,
                font, size, color, outline, Color.black, w, h, false);
            var rt = (RectTransform)go.transform;
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, -y);

            var ui = go.GetComponent<Text>();
            ui.alignment = align;
            ui.supportRichText = true;
            ui.raycastTarget = false;
            // A stretched text runs on past its box's width instead of wrapping.
            ui.horizontalOverflow = stretch ? HorizontalWrapMode.Overflow : HorizontalWrapMode.Wrap;
            // Lines beyond the box's height are cut off rather than spilling below it.
            ui.verticalOverflow = VerticalWrapMode.Truncate;
            return ui;
        }

        // Text face for the panel body: the shared body font when it is loaded, rich text on,
        // no wrapping, and an ellipsis where the line runs past its box.
        public static TextMeshProUGUI PanelText(Transform parent, string name, string text, float size,
            Color color, TextAlignmentOptions align, float x, float y, float w, float h, bool bold = false)
        {
            Perf.CountCreated();
            var go = new GameObject(name, typeof(RectTransform));
            // The object stays inactive while the component is configured and is switched on only
            // once font, size, colour and text are set.
            go.SetActive(false);
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            var anchor = new Vector2(0f, 1f);
            rt.anchorMax = anchor;
            rt.anchorMin = anchor;
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(w, h);

            var tmp = go.AddComponent<TextMeshProUGUI>();
            // If the shared body font is not loaded, the TextMeshPro default font stays in place.
            if (UiFonts.Body != null) tmp.font = UiFonts.Body;
            tmp.fontSize = size;
            tmp.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal;
            tmp.color = color;
            tmp.alignment = align;
            tmp.richText = true;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.overflowMode = TextOverflowModes.Ellipsis;
            tmp.raycastTarget = false;
            tmp.text = text;
            go.SetActive(true);
            return tmp;
        }

        // Text face matching the rest of the HUD: Averia Sans Libre under an outline and
        // drop shadow (HudTextMaterial), which is what reads against the moving world.
        public static TextMeshProUGUI Tmp(Transform parent, string name, string text, float size,
            Color color, TextAlignmentOptions align, float x, float y, float w, float h)
        {
            Perf.CountCreated();
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            var anchor = new Vector2(0f, 1f);
            rt.anchorMax = anchor;
            rt.anchorMin = anchor;
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(w, h);

            var tmp = go.AddComponent<TextMeshProUGUI>();
            var font = GUIManager.Instance.TMP_AveriaSansLibre;
            if (font != null)
            {
                tmp.font = font;
                var mat = HudTextMaterial(font);
                // The HUD material is used only if its shader has an outline width property;
                // otherwise the component's own outline is set to the same 0.24 black.
                if (mat.HasProperty("_OutlineWidth")) tmp.fontSharedMaterial = mat;
                else { tmp.outlineWidth = 0.24f; tmp.outlineColor = Color.black; }
            }
            tmp.fontSize = size;
            // Always bold, unlike PanelText, and text overflows its box instead of ending in an
            // ellipsis.
            tmp.fontStyle = FontStyles.Bold;
            tmp.color = color;
            tmp.alignment = align;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.overflowMode = TextOverflowModes.Overflow;
            tmp.raycastTarget = false;
            tmp.text = text;
            go.SetActive(true);
            return tmp;
        }

        // A clone of the font's own material with outline and underlay switched on, so the
        // font asset's shared material is never changed.
        private static Material _hudTextMaterial;
        private static Material HudTextMaterial(TMP_FontAsset font)
        {
            // One cached clone is kept: it is reused while its main texture is this font's atlas,
            // and a font with another atlas gets a fresh clone that replaces the cache.
            if (_hudTextMaterial != null && _hudTextMaterial.mainTexture == font.atlasTexture)
                return _hudTextMaterial;

            // Copies the font's material, so the keyword and property changes below never touch
            // the shared asset.
            var mat = new Material(font.material) { name = "DemigodPanel HUD Text" };
            _hudTextMaterial = mat;
            mat.EnableKeyword("OUTLINE_ON");
            mat.SetFloat("_OutlineWidth", 0.24f);
            mat.SetColor("_OutlineColor", Color.black);
            mat.SetFloat("_FaceDilate", 0.12f); // bolder fill
            mat.EnableKeyword("UNDERLAY_ON");
            mat.SetColor("_UnderlayColor", new Color(0f, 0f, 0f, 0.55f));
            mat.SetFloat("_UnderlayOffsetX", 0.5f);
            mat.SetFloat("_UnderlayOffsetY", -0.6f);
            mat.SetFloat("_UnderlaySoftness", 0.35f);
            return mat;
        }

        public static Button Button(Transform parent, string label, float x, float y, float w, float h, Action onClick)
        {
            Perf.CountCreated();
            var go = GUIManager.Instance.CreateButton(label, parent, new Vector2(0f, 1f), new Vector2(0f, 1f),
                Vector2.zero, w, h);
            var rt = (RectTransform)go.transform;
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, -y);
            var btn = go.GetComponent<Button>();
            // The click goes through Run under the Clicks guard, so it is skipped while that guard
            // is not Ready and an exception stays inside the guard.
            btn.onClick.AddListener(() => Run(Clicks, onClick));
            return btn;
        }

        // ---- Safety ----
        // Every interaction path funnels through Run: an exception is handed to that path's
        // guard instead of escaping into the UI event system.
        public static void Run(Guard guard, Action action, bool always = false)
        {
            // A null action does nothing; always skips the Ready check, which HoverTarget uses for
            // exits so hover state can still be undone.
            if (action == null || (!always && !guard.Ready)) return;
            var t = Perf.Begin();
            var mem = Perf.BeginMem();
            var net = Perf.NetBegin();
            try
            {
                action();
            }
            catch (Exception ex)
            {
                guard.Fail(ex);
            }

            // Reached after the catch as well, so the timing, memory and network samples are
            // recorded even when the action throws.
            Perf.NetEnd(Perf.Scope.UiEvent, net);
            Perf.End(Perf.Scope.UiEvent, t, mem);
        }

        public static void SetLabel(Button button, string label)
        {
            // Only the first Text under the button is relabelled, found even while the button is
            // hidden (the confirm box, the header's Change button on Pantheon).
            var text = button.GetComponentInChildren<Text>(true);
            // Writes only when the text differs, and does nothing if the button has no Text at
            // all.
            if (text != null && text.text != label) text.text = label;
        }

        // ---- Scroll ----

        // Scrolling body whose content grows with its children; the wheel moves five lines
        // of the given text size per notch.
        public static RichBody ScrollBody(Transform parent, float x, float y, float w, float h, int size, out ScrollRect scroll)
        {
            // The wheel step is five rounded lines; for size 16, 16 × 1.3 = 20.8 rounds to 21,
            // giving 105 units per notch.
            var view = ScrollView(parent, x, y, w, h, Mathf.Round(size * 1.3f) * 5f, out scroll);
            // Content is 14 narrower than the view to clear the 10-wide scrollbar; its starting
            // height of 10 is replaced by the ContentSizeFitter.
            var content = Box(view, "Content", 0, 0, w - 14f, 10f);

            var fitter = content.gameObject.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var group = content.gameObject.AddComponent<VerticalLayoutGroup>();
            group.childControlHeight = true;
            group.childControlWidth = true;
            group.childForceExpandHeight = false;
            group.padding = new RectOffset(4, 4, 2, 8);
            group.spacing = 12f;

            scroll.content = content;
            scroll.viewport = view;
            // RichBody gets w - 22: the 14 scrollbar gap plus the group's 4 left and 4 right
            // padding.
            return new RichBody(content, size, w - 22f);
        }

        // Fixed-height content for lists whose height is controlled by the caller.
        public static RectTransform ScrollList(Transform parent, float x, float y, float w, float h, float step, out ScrollRect scroll)
        {
            var view = ScrollView(parent, x, y, w, h, step, out scroll);
            // Content starts as tall as the view, so the scroll range is 0 and WheelStep does
            // nothing until the caller makes it taller.
            var content = Box(view, "Content", 0, 0, w, h);
            scroll.content = content;
            scroll.viewport = view;
            return content;
        }

        // Masked viewport with a vertical scrollbar; `step` is the distance one wheel notch moves.
        private static RectTransform ScrollView(Transform parent, float x, float y, float w, float h, float step, out ScrollRect scroll)
        {
            var view = Box(parent, "Scroll", x, y, w, h);
            // RectMask2D clips the content to the viewport's rect.
            view.gameObject.AddComponent<RectMask2D>();
            var backing = view.gameObject.AddComponent<Image>();
            backing.sprite = White;
            backing.color = new Color(0f, 0f, 0f, 0f); // hit target, never drawn

            scroll = view.gameObject.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 0f; // the component's own step is additive and un-clamped
            // WheelStep does the wheel scrolling in place of the ScrollRect's own handling.
            var wheel = view.gameObject.AddComponent<WheelStep>();
            wheel.Scroll = scroll;
            wheel.Step = step;

            scroll.verticalScrollbar = VerticalScrollbar(view);
            // AutoHide hides the bar while the content fits in the view.
            scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            return view;
        }

        private static Scrollbar VerticalScrollbar(RectTransform view)
        {
            var go = new GameObject("Scrollbar", typeof(RectTransform), typeof(Image), typeof(Scrollbar));
            var rt = (RectTransform)go.transform;
            rt.SetParent(view, false);
            // Pinned to the right edge over the full height, 10 units wide.
            rt.anchorMin = new Vector2(1f, 0f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(1f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(10f, 0f);

            var area = new GameObject("Sliding Area", typeof(RectTransform)).GetComponent<RectTransform>();
            area.SetParent(rt, false);
            Fill(area, 0f);

            var handleGo = new GameObject("Handle", typeof(RectTransform), typeof(Image));
            var handle = (RectTransform)handleGo.transform;
            handle.SetParent(area, false);
            Fill(handle, 0f);

            var scrollbar = go.GetComponent<Scrollbar>();
            scrollbar.handleRect = handle;
            scrollbar.targetGraphic = handleGo.GetComponent<Image>();
            // BottomToTop matches the ScrollRect's vertical value, where 1 is the top.
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            // Jotunn's scrollbar style supplies the look for the plain images built here.
            GUIManager.Instance.ApplyScrollbarStyle(scrollbar);
            return scrollbar;
        }

        // ---- Interaction ----
        public static HoverTarget Hover(GameObject go, Action onEnter, Action onExit, Action onClick = null)
        {
            var graphic = go.GetComponent<Graphic>();
            // Turns pointer hits back on for the object's Graphic, which Image and the text
            // helpers switch off; an object without a Graphic is left as it is.
            if (graphic != null) graphic.raycastTarget = true;
            var hover = go.AddComponent<HoverTarget>();
            hover.Enter = onEnter;
            hover.Exit = onExit;
            hover.Click = onClick;
            return hover;
        }

        /// <summary>
        /// Returns RRGGBB with no leading '#', for example "FFA13C" for Orange, for use in
        /// rich-text colour tags.
        /// </summary>
        public static string Hex(Color c) => ColorUtility.ToHtmlStringRGB(c);

    }

    // One fixed step per wheel notch, clamped to the scroll range.
    internal sealed class WheelStep : MonoBehaviour, IScrollHandler
    {
        public ScrollRect Scroll;
        public float Step;
        public void OnScroll(PointerEventData eventData)
        {
            // Only the sign of the wheel delta is used, so one event moves exactly one Step
            // whatever its size.
            float y = eventData.scrollDelta.y;
            var content = Scroll != null ? Scroll.content : null;
            var view = Scroll != null ? Scroll.viewport : null;
            if (y == 0f || content == null || view == null) return;
            float range = content.rect.height - view.rect.height;
            // Content no taller than the view has nothing to scroll.
            if (range <= 0f) return;

            var pos = content.anchoredPosition;
            // Content y is 0 at the top and grows toward the bottom; with range 300, position 250
            // and step 105, a downward notch (negative y) asks for 355 and is clamped to 300.
            float target = Mathf.Clamp(pos.y - Mathf.Sign(y) * Step, 0f, range);
            // Already at a limit, so neither the position nor the ScrollRect's motion is touched.
            if (target == pos.y) return;
            // Stops any inertia so the ScrollRect does not carry on moving after the jump.
            Scroll.StopMovement();
            content.anchoredPosition = new Vector2(pos.x, target);
        }
    }

    // Pointer enter/exit/click relay; an exit is always delivered, also when the
    // object is disabled while the pointer is over it.
    internal sealed class HoverTarget : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public Action Enter;
        public Action Exit;
        public Action Click;
        /// <summary>
        /// True between an enter and its exit, so OnDisable knows whether an exit is still owed.
        /// </summary>
        private bool _inside;

        public void OnPointerEnter(PointerEventData eventData)
        {
            _inside = true;
            UiKit.Run(UiKit.Hovers, Enter);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _inside = false;
            // Exit passes always, so it runs even while the Hovers guard is not Ready and a
            // tooltip opened earlier can still close.
            UiKit.Run(UiKit.Hovers, Exit, true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            UiKit.Run(UiKit.Clicks, Click);
        }

        private void OnDisable()
        {
            // Sends the missing exit only when the pointer was inside, and clears the flag so no
            // second exit follows.
            if (!_inside) return;
            _inside = false;
            UiKit.Run(UiKit.Hovers, Exit, true);
        }
    }
}
