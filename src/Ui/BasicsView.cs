/*
 * Builds a scrollable rules panel with one row per topic, each an icon beside a rich text body,
 * and keeps those texts current. Rows are built once in the constructor and the panel starts
 * hidden, so Refresh does nothing until Show(true) has made it visible. Refresh redraws only when
 * the floored level, trophy count, floored unarmed skill or configuration version changed since
 * the last draw, or when forced. Bodies come from localized templates rendered through one shared
 * NumberSheet, except the cap topic, whose ladder is assembled here. Icons are fetched from
 * ObjectDB on demand.
 */
using System;
using System.Text;
using DemigodPanel.Logic;
using NorseDemigods;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DemigodPanel.Ui
{
    /// <summary>
    /// Gameplay rules in a tab: one row per topic with an icon, a header and a body whose numbers
    /// come from the current configuration and the player's state, plus the whole caps ladder.
    /// </summary>
    internal sealed class BasicsView
    {
        /// <summary>
        /// Order here is row order; each name keys the body text, the header text (with an "_h"
        /// suffix) and the icon choice in IconOf, where "unarmed" falls to the default case.
        /// </summary>
        private static readonly string[] Topics = {
            "falls", "heavy", "cap", "energy", "switch", "burst", "unarmed" };
        private readonly GameObject _root;
        /// <summary>
        /// Both arrays run parallel to Topics, one entry per row.
        /// </summary>
        private readonly Image[] _icons = new Image[Topics.Length];
        private readonly TextMeshProUGUI[] _bodies = new TextMeshProUGUI[Topics.Length];
        /// <summary>
        /// One sheet renders every topic and also feeds the hover detail of each row's links.
        /// </summary>
        private readonly NumberSheet _sheet = new NumberSheet();
        private int _shownLevel = -1;
        /// <summary>
        /// A trophy count can never be -1, so the first unforced Refresh always draws.
        /// </summary>
        private int _shownTrophies = -1;
        private int _shownConfig = -1;
        private int _shownUnarmed = -1;

        public bool IsShown { get { return _root != null && _root.activeSelf; } }

        public BasicsView(Transform parent, float x, float y, float w, float h)
        {
            RectTransform root = UiKit.Box(parent, "DemigodBasics", x, y, w, h);
            _root = root.gameObject;

            // The panel's own paper background.
            UiKit.Inset(root, "Bg", 0f, 0f, w, h);
            // The panel carries its own heading.
            UiKit.Text(root, Loc.T("$dgp_basics_title"), 22, UiKit.Orange, TextAnchor.UpperLeft,
                16f, 12f, w - 32f, 30f, true, false, false);

            // A ScrollRect with drag scrolling's wheel off, our own wheel step, and a mask so
            // nothing crosses the edge.
            RectTransform viewport = UiKit.Box(root, "Scroll", 8f, 48f, w - 16f, h - 56f);
            viewport.gameObject.AddComponent<RectMask2D>();
            Image viewportBg = viewport.gameObject.AddComponent<Image>();
            viewportBg.sprite = UiKit.White;
            viewportBg.color = new Color(0f, 0f, 0f, 0f);
            ScrollRect scroll = viewport.gameObject.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 0f;
            WheelStep wheel = viewport.gameObject.AddComponent<WheelStep>();
            wheel.Scroll = scroll;
            wheel.Step = 90f;

            // Starts 10 high; the fitter below grows it to the rows' preferred height so the
            // scroll range matches the text.
            RectTransform content = UiKit.Box(viewport, "Content", 0f, 0f, w - 30f, 10f);
            ContentSizeFitter fitter = content.gameObject.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            VerticalLayoutGroup rows = content.gameObject.AddComponent<VerticalLayoutGroup>();
            rows.childControlHeight = rows.childControlWidth = true;
            rows.childForceExpandHeight = false;
            rows.spacing = 14f;
            rows.padding = new RectOffset(4, 4, 4, 10);
            scroll.content = content;
            scroll.viewport = viewport;

            // Rows get w - 38 of width; for w = 600 that is 562, of which the text takes 516.
            for (int i = 0; i < Topics.Length; ++i) { BuildRow(content, i, w - 38f); }
            _root.SetActive(false);
        }

        private void BuildRow(RectTransform content, int i, float width)
        {
            GameObject row = new GameObject("Topic_" + Topics[i], typeof(RectTransform));
            row.transform.SetParent(content, false);
            HorizontalLayoutGroup line = row.AddComponent<HorizontalLayoutGroup>();
            line.childControlWidth = line.childControlHeight = true;
            line.childForceExpandWidth = line.childForceExpandHeight = false;
            line.spacing = 12f;

            GameObject iconObject = new GameObject("Icon",
                typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            iconObject.transform.SetParent(row.transform, false);
            LayoutElement iconSize = iconObject.GetComponent<LayoutElement>();
            // A fixed 34 square, so every row's text starts at the same x whatever the sprite's
            // shape.
            iconSize.minWidth = iconSize.preferredWidth = iconSize.minHeight = iconSize.preferredHeight = 34f;
            _icons[i] = iconObject.GetComponent<Image>();
            _icons[i].preserveAspect = true;
            _icons[i].raycastTarget = false;

            GameObject textObject = new GameObject("Text", typeof(RectTransform), typeof(LayoutElement));
            // Built inactive, so the text is set up before it joins the canvas.
            textObject.SetActive(false);
            textObject.transform.SetParent(row.transform, false);
            // The 46 taken off is the 34 icon plus the row's 12 spacing.
            textObject.GetComponent<LayoutElement>().preferredWidth = width - 46f;
            TextMeshProUGUI body = textObject.AddComponent<TextMeshProUGUI>();
            if (UiFonts.Body != null) { body.font = UiFonts.Body; }
            body.fontSize = 16f;
            body.color = Color.white;
            body.richText = true;
            body.textWrappingMode = TextWrappingModes.Normal;
            body.lineSpacing = 8f;
            body.raycastTarget = true;

            // Link hovers in the body show details drawn from the same sheet that rendered it.
            LinkHover link = textObject.AddComponent<LinkHover>();
            link.Text = body;
            link.Detail = _sheet.Detail;
            textObject.SetActive(true);
            _bodies[i] = body;
        }

        public void Show(bool show)
        {
            if (_root.activeSelf != show) { _root.SetActive(show); }
            // Opening always forces a redraw, so values changed by anything outside the four
            // cached keys still show up.
            if (show) { Refresh(true); }
        }

        public void Refresh(bool force = false)
        {
            Player player = Player.m_localPlayer;
            // While hidden the cached keys stay as they were, so the forced refresh on the next
            // Show catches up.
            if (!IsShown || player == null) { return; }
            int level = Mathf.FloorToInt(Nd.NdBridge.Level(player));
            int trophies = player.m_trophies.Count;
            int unarmed = Mathf.FloorToInt(Nd.NdBridge.SkillLevel(player, Skills.SkillType.Unarmed));
            // Keys are floored, so unarmed skill going from 14.2 to 14.9 draws nothing and
            // reaching 15 redraws.
            if (!force && level == _shownLevel && trophies == _shownTrophies && unarmed == _shownUnarmed
                && _shownConfig == Nd.NdEvents.ConfigVersion)
            {
                return;
            }
            _shownUnarmed = unarmed;
            _shownLevel = level;
            _shownTrophies = trophies;
            _shownConfig = Nd.NdEvents.ConfigVersion;
            long tick = Diagnostics.Perf.Begin();
            long mem = Diagnostics.Perf.BeginMem();
            RefreshTexts(player, level);
            Diagnostics.Perf.End(Diagnostics.Perf.Scope.Basics, tick, mem);
        }

        private void RefreshTexts(Player player, int level)
        {
            _sheet.SetPlayer(player, false);
            _sheet.Begin();
            for (int i = 0; i < Topics.Length; ++i)
            {
                // The cap row skips the template renderer; CapLadder puts the same intro text
                // first itself.
                string body = Topics[i] == "cap" ? CapLadder(player, level)
                    : _sheet.Render(Loc.T("$dgp_basics_" + Topics[i]));
                _bodies[i].text = NumberStyle.Tint(
                    Texts.Header(Loc.T("$dgp_basics_" + Topics[i] + "_h"))
                    + "\n" + body);
                // Only rows without a sprite look again, so a lookup that came back null is
                // retried on each redraw until it succeeds.
                if (_icons[i].sprite == null)
                {
                    _icons[i].sprite = IconOf(Topics[i], player);
                    _icons[i].enabled = _icons[i].sprite != null;
                }
            }
        }

        private static string CapLadder(Player player, int level)
        {
            StringBuilder text = new StringBuilder(512);
            text.Append(Loc.T("$dgp_basics_cap")).Append('\n');
            CapState cap = Nd.NdBridge.Cap(player, level);
            // With no cap now and no next tier, the intro is followed by a single "no cap" line
            // instead of the ladder.
            if (cap.Cap <= 0 && cap.NextTier < 0) { return text.Append(Loc.T("$dgp_growth_nocap")).ToString(); }

            int tiers = Nd.NdBridge.CapTierCount;
            // Each tier gets one line: tier 0 is labelled as none, a cap of 0 or below reads as
            // "no cap", the current tier and the next one are bold with a suffix in their own
            // colours, and the rest are muted.
            for (int tier = 0; tier < tiers; ++tier)
            {
                int caps = Nd.NdBridge.CapOfTier(tier);
                string label = tier == 0 ? Loc.T("$dgp_cap_tier_none") : Nd.NdBridge.TrophyName(tier);
                string value = caps > 0 ? caps.ToString() : Loc.T("$dgp_no_cap");
                bool current = tier == cap.Tier;
                bool upcoming = tier == cap.NextTier;
                string colour = current ? NumberStyle.Fixed : upcoming ? NumberStyle.Scaling : NumberStyle.Muted;
                text.Append("<color=#").Append(colour).Append('>')
                    .Append(current || upcoming ? "<b>" : string.Empty)
                    .Append(label).Append(": ").Append(value)
                    .Append(current ? "  " + Loc.T("$dgp_basics_cap_now") : upcoming ? "  " + Loc.T("$dgp_basics_cap_next") : string.Empty)
                    .Append(current || upcoming ? "</b>" : string.Empty)
                    .Append("</color>\n");
            }
            // Each tier line ends in a newline; trimming removes the one after the last tier.
            return text.ToString().TrimEnd('\n');
        }

        private static Sprite IconOf(string topic, Player player)
        {
            switch (topic)
            {
                case "falls":
                    return StatusIcon("SlowFall");
                case "heavy":
                    return ItemIcon("ArmorIronChest");
                case "cap":
                    return ItemIcon("TrophyEikthyr");
                case "energy":
                    return StatusIcon("Lightning");
                case "switch":
                    // A missing runestone prefab falls back to the shared fallback icon, so this
                    // row always has a sprite.
                    return ItemIcon("DemigodRunestone") ?? Nd.AbilityView.Fallback();
                case "burst":
                    return StatusIcon("Burning");
                // Covers "unarmed": the icon is taken from the player's own Unarmed skill
                // definition, or null if there is none.
                default:
                    if (player.m_skills != null)
                    {
                        foreach (Skills.SkillDef skill in player.m_skills.m_skills)
                        {
                            if (skill.m_skill == Skills.SkillType.Unarmed) { return skill.m_icon; }
                        }
                    }
                    return null;
            }
        }

        private static Sprite StatusIcon(string name)
        {
            // Status effects are looked up by the stable hash of their name; before ObjectDB
            // exists this yields null and the row retries later.
            StatusEffect status = ObjectDB.instance != null
                ? ObjectDB.instance.GetStatusEffect(name.GetStableHashCode()) : null;
            return status != null ? status.m_icon : null;
        }

        private static Sprite ItemIcon(string prefab)
        {
            GameObject item = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            // Null at any step, from missing ObjectDB to a prefab without ItemDrop, gives a null
            // icon rather than an error.
            ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
            return drop != null ? drop.m_itemData.GetIcon() : null;
        }
    }
}
