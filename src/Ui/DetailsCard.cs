/*
 * Builds and refreshes a details panel with an icon, a title, a subtitle and a scrolling rich
 * body. The constructor lays out every element once from the given rectangle. Show is then called
 * repeatedly to fill them in. Show moves the text left when there is no icon, switches the
 * optional round frame, and assigns labels only when they change. It returns the scroll to the top
 * only when a different subject is shown, so refreshing the same subject keeps the reader's place.
 */
using System;
using DemigodPanel.Nd;
using UnityEngine;
using UnityEngine.UI;

namespace DemigodPanel.Ui
{
    /// <summary>
    /// The right-hand details panel: the shown subject's icon, name, one-line summary and
    /// full detail text, whose numbers can be explained through a number sheet.
    /// </summary>
    internal sealed class DetailsCard
    {
        private readonly Image _icon;
        private readonly RectTransform _iconBox;
        private readonly Image _roundBack;
        private readonly Image _roundRing;
        private bool _round;
        private readonly Text _title;
        private readonly Text _subtitle;
        private readonly RichBody _body;
        private readonly ScrollRect _scroll;
        /// <summary>
        /// Last subject passed to Show. It is compared with object.Equals to decide whether to
        /// reset the scroll.
        /// </summary>
        private object _shown;

        private const float IconSide = 56f;

        public DetailsCard(Transform parent, float x, float y, float w, float h)
        {
            UiKit.Inset(parent, "DetailsBg", x, y, w, h);
            _iconBox = UiKit.Box(parent, "DetailsIcon", x + 14f, y + 14f, IconSide, IconSide);
            // The round back and ring exist only when SlotArt is ready. Otherwise they stay null,
            // and Show never asks SetRound for a round frame because it checks _roundRing first.
            if (SlotArt.Ready)
            {
                // The back is created before the icon and the ring after it. Later siblings draw
                // on top, so the icon sits between the two.
                _roundBack = UiKit.Image(_iconBox, "Bg", SlotArt.Back, Color.white, false);
                UiKit.Fill(_roundBack.rectTransform, -3.5f);
                _roundBack.enabled = false;
            }
            _icon = UiKit.Image(_iconBox, "Icon", null, Color.white, false);
            _icon.preserveAspect = true;
            UiKit.Fill(_icon.rectTransform, 0f);
            if (SlotArt.Ready)
            {
                _roundRing = UiKit.Image(_iconBox, "Ring", SlotArt.Ring, Color.white, false);
                UiKit.Fill(_roundRing.rectTransform, 0f);
                _roundRing.enabled = false;
            }
            // Title and subtitle start at x+82, which is 14 of margin plus the 56-wide icon plus a
            // 12 gap.
            _title = UiKit.Text(parent, string.Empty, 22, UiKit.Orange, TextAnchor.UpperLeft, x + 82f, y + 14f, w - 96f, 30f, true, false, false);
            _subtitle = UiKit.Text(parent, string.Empty, 14, UiKit.Muted, TextAnchor.UpperLeft, x + 82f, y + 44f, w - 96f, 36f, false, false, false);
            _body = UiKit.ScrollBody(parent, x + 12f, y + 84f, w - 24f, h - 96f, 16, out _scroll);
        }

        public void Show(object subject, Sprite icon, string title, string subtitle, string body, NumberSheet sheet = null, string pulsed = null, bool round = false)
        {
            // Cleared to null when no sheet is given, so a previous subject's number explanations
            // do not carry over.
            _body.Detail = (sheet != null) ? new Func<string, string>(sheet.Detail) : null;
            _icon.sprite = icon;
            _icon.enabled = icon != null;
            SetRound(round && icon != null && _roundRing != null);
            RectTransform rect = _title.rectTransform;
            // Pulls the words 68 left over the empty icon slot. If the icon box is at 14, the
            // title sits at 82 with an icon and at 14 without one.
            float wordsStart = ((icon != null) ? 0f : -68f);
            float desired = _iconBox.anchoredPosition.x + 68f + wordsStart;
            // Both labels move only when the target differs, so repeated calls with the same icon
            // state leave the layout alone.
            if (!Mathf.Approximately(rect.anchoredPosition.x, desired))
            {
                rect.anchoredPosition = new Vector2(desired, rect.anchoredPosition.y);
                _subtitle.rectTransform.anchoredPosition = new Vector2(rect.anchoredPosition.x, _subtitle.rectTransform.anchoredPosition.y);
            }
            SetText(_title, title);
            SetText(_subtitle, subtitle);

            // A non-null pulsed value sends the same body text through Pulse instead of Set.
            if (pulsed != null)
            {
                _body.Pulse(pulsed, body);
            }
            else
            {
                _body.Set(body);
            }

            // object.Equals treats two nulls as equal, so successive null subjects keep the scroll
            // position.
            if (!object.Equals(subject, _shown))
            {
                _shown = subject;
                _scroll.verticalNormalizedPosition = 1f;
            }
        }

        /// <summary>Round-frame a present icon, or clean-frame it otherwise.</summary>
        private void SetRound(bool round)
        {
            // Skips the work when the frame state is unchanged. The first round request always
            // passes because _round starts false.
            if (round == _round)
            {
                return;
            }
            _round = round;
            _roundBack.enabled = round;
            _roundRing.enabled = round;
            // Shrinks the icon inside the ring when round, and fills the whole box when plain.
            float inset = round ? 3.9815998f : 0f;
            UiKit.Fill(_icon.rectTransform, inset);
        }

        /// <summary>
        /// Null becomes empty text. The label is assigned only when its text actually differs.
        /// </summary>
        private static void SetText(Text label, string text)
        {
            if (text == null)
            {
                text = string.Empty;
            }
            if (label.text != text)
            {
                label.text = text;
            }
        }
    }
}
