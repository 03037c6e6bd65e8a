using System.Collections.Generic;
using NorseDemigods;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DemigodPanel.Ui
{
    /// <summary>
    /// Custom ability bar above the hotbar: one slot per ability the god has, special attacks in
    /// smaller slots after a wider gap. Each slot shows the icon, a blue tint when energy or eitr
    /// fall short, a dimmed icon when the weapon doesn't fit, a glow while the ability is active,
    /// the key label and, on big slots, the energy cost. Cooldowns are read from the ability's
    /// status effect, which is hidden from the status list while the bar shows it.
    /// </summary>
    internal sealed class AbilityBar
    {
        private const float BigSize = 64f;
        private const float SmallSize = 42f;
        private const float Gap = 8f;
        private const float TickSeconds = 0.1f;

        private static readonly string[] Seconds = BuildSeconds();
        private static readonly Color ShortTint = new Color(0.08f, 0.16f, 0.42f, 0.7f);
        private static readonly Color DimIcon = new Color(0.45f, 0.45f, 0.45f, 0.9f);

        private sealed class Slot
        {
            public DemigodAbility Ability;
            public int CooldownHash;
            public bool Small;
            public Image Icon;
            public Image Tint;
            public Image Sweep;
            public Image ActiveFrame;
            public TMP_Text CooldownText;
            public TMP_Text CostText;
            public Image CostBadge;
            public float CooldownEnd;
            public float CooldownTotal;
            public int SweepSteps;
            public int ShownStep;
            public int ShownSeconds = -1;
            public bool Dim;
            public bool Short;
            public Logic.EitrUse Eitr;
            public int EnergyNeeded;
        }

        private readonly List<Slot> _slots = new List<Slot>();
        private bool _costsInfused;
        private float _costsUnarmed = -1f;
        private RectTransform _root;
        private float _tick;
        private Demigod _builtFor;
        private bool _anyCooldown;

        public bool HasGod { get { return _builtFor != null; } }
        public int Version { get; private set; }

        /// <summary>
        /// The bar's own rect while it is visible at all; null when it isn't there to ask about.
        /// </summary>
        public RectTransform Root
        {
            // activeInHierarchy also counts the bar as hidden when the HUD root above it is
            // inactive.
            get { return _root != null && _root.gameObject.activeInHierarchy ? _root : null; }
        }

        public int SlotCount { get { return _slots.Count; } }

        /// <summary>The bar's own rect, while it is there to ask about.</summary>
        public RectTransform Bounds { get { return Root; } }

        /// <summary>
        /// One of the slot boxes, so something can be drawn over exactly that ability.
        /// The index is the order the slots were built in.
        /// </summary>
        public RectTransform SlotRect(int i)
        {
            // The icon's parent is the slot box built in BuildSlot.
            return (RectTransform)_slots[i].Icon.transform.parent;
        }

        /// <summary>
        /// The ability a slot stands for. Null past the end.
        /// </summary>
        public DemigodAbility SlotAbility(int i)
        {
            // Out-of-range indices give null here, unlike SlotRect, which throws.
            return i < 0 || i >= _slots.Count ? null : _slots[i].Ability;
        }

        /// <summary>
        /// Whether the visible bar has a slot for this ability, checked by its type so two
        /// instances of the same ability count as the same.
        /// </summary>
        public bool Shows(DemigodAbility ability)
        {
            if (ability == null || Root == null) { return false; }
            System.Type type = ability.GetType();
            foreach (Slot slot in _slots)
            {
                // Compares exact runtime types, so a subclass does not count as its base ability.
                if (slot.Ability != null && slot.Ability.GetType() == type) { return true; }
            }
            return false;
        }

        public void Place(Vector2 offset)
        {
            if (_root != null && _root.anchoredPosition != offset) { _root.anchoredPosition = offset; }
        }

        public void Rebuild(Demigod god)
        {
            long tick = Diagnostics.Perf.Begin();
            long mem = Diagnostics.Perf.BeginMem();
            RebuildInner(god);
            Diagnostics.Perf.End(Diagnostics.Perf.Scope.BarRebuild, tick, mem);
        }

        private void RebuildInner(Demigod god)
        {
            // Destroy first hands the hidden cooldowns back and bumps Version, so a rebuild always
            // starts from an empty bar, even when no god is given.
            Destroy();
            _builtFor = god;
            Hud hud = Hud.instance;
            if (god == null || hud == null || hud.m_rootObject == null) { return; }

            GameObject barObject = new GameObject("DemigodAbilityBar",
                typeof(RectTransform), typeof(Canvas));
            _root = barObject.transform as RectTransform;
            _root.SetParent(hud.m_rootObject.transform, false);
            _root.anchorMin = _root.anchorMax = new Vector2(0.5f, 0f);
            _root.pivot = new Vector2(0.5f, 0.5f);

            List<DemigodAbility> ordered = Nd.AbilityView.Sorted(god.Abilities != null ? god.Abilities.Values : null);
            float x = 0f;
            bool sawSpecial = false;
            foreach (DemigodAbility ability in ordered)
            {
                bool special = Nd.AbilityView.Kind(ability) != Nd.AbilityKind.Slot;
                // Special attacks hide when they are switched off; a hidden slot is one never built.
                if (special && !Plugin.ShowSpecialAttacks.Value) { continue; }
                // The first special attack adds an extra double gap, so with the normal gap after
                // the previous slot the break between the groups is three gaps wide.
                if (special && !sawSpecial) { x += Gap * 2f; sawSpecial = true; }
                float size = special ? SmallSize : BigSize;
                _slots.Add(BuildSlot(ability, x, size, special));
                x += size + Gap;
            }
            // Drops the trailing gap; with no slots the width is zero, not -8.
            float width = Mathf.Max(0f, x - Gap);
            // The extra 22 units of height leave room for the key labels, since the boxes are
            // shifted down by 22.
            _root.sizeDelta = new Vector2(width, BigSize + 22f);
            // Slots were laid out from zero; centre the row on the bar.
            foreach (Slot slot in _slots)
            {
                RectTransform box = (RectTransform)slot.Icon.transform.parent;
                box.anchoredPosition += new Vector2(-width * 0.5f, 0f);
            }

            _costsInfused = Nd.NdBridge.AbilitiesInfused(Player.m_localPlayer);
            RefreshCosts(Player.m_localPlayer);
            ApplyLayout();
            // Runs one tick straight away so tints, the glow and cooldowns show on the first frame
            // rather than up to 0.1 s later.
            Tick(Player.m_localPlayer);
        }

        /// <summary>
        /// Reads each slot's eitr use and energy need again and shows the energy need on the cost
        /// badge of the big slots, hiding the badge when there is nothing to pay.
        /// </summary>
        private void RefreshCosts(Player player)
        {
            _costsUnarmed = player != null ? Nd.NdBridge.SkillLevel(player, Skills.SkillType.Unarmed) : 0f;
            foreach (Slot slot in _slots)
            {
                slot.Eitr = Nd.AbilityView.Eitr(slot.Ability, player, _costsInfused);
                slot.EnergyNeeded = Nd.AbilityView.EnergyNeeded(slot.Ability, _costsInfused);
                if (slot.CostText != null)
                {
                    string amount = slot.EnergyNeeded > 0 ? slot.EnergyNeeded.ToString() : string.Empty;
                    if (slot.CostText.text != amount) { slot.CostText.text = amount; }
                    if (slot.CostBadge != null && slot.CostBadge.enabled != amount.Length > 0)
                    {
                        slot.CostBadge.enabled = amount.Length > 0;
                    }
                }
            }
        }

        public void Destroy()
        {
            // Hand the hidden cooldowns back to the status list before the slots go.
            ShowCooldownsInStatusList();
            // Destroying the root also removes every slot's children, so the slot list only needs
            // clearing.
            if (_root != null) { UnityEngine.Object.Destroy(_root.gameObject); }
            _root = null;
            _slots.Clear();
            ++Version;
            _builtFor = null;
            _anyCooldown = false;
        }

        public void ApplyLayout()
        {
            if (_root == null) { return; }
            float scale = Plugin.BarScale.Value;
            _root.localScale = new Vector3(scale, scale, 1f);
            _root.anchoredPosition = UiKit.OnScreen(_root, Plugin.BarOffset.Value);
        }

        public void SetVisible(bool visible)
        {
            if (_root != null && _root.gameObject.activeSelf != visible)
            {
                _root.gameObject.SetActive(visible);
                if (!visible) { ShowCooldownsInStatusList(); }
            }
        }

        private void ShowCooldownsInStatusList()
        {
            Player player = Player.m_localPlayer;
            // No slots means there is nothing hidden to restore; the player check covers teardown
            // after the player is gone.
            if (player == null || _slots.Count == 0) { return; }
            SEMan semanager = player.GetSEMan();
            foreach (Slot slot in _slots)
            {
                StatusEffect status = semanager.GetStatusEffect(slot.CooldownHash);
                if (status != null && status.m_hidden) { status.m_hidden = false; }
            }
        }

        public void Update(Player player, float dt)
        {
            // Nothing is ticked while the bar is hidden. The cooldowns stay visible in the status
            // list meanwhile, because hiding the bar unhides them.
            if (_root == null || !_root.gameObject.activeInHierarchy) { return; }
            // Tick is throttled to every 0.1 s, and a large dt still fires only one tick.
            _tick -= dt;
            if (_tick <= 0f)
            {
                _tick = TickSeconds;
                long tick = Diagnostics.Perf.Begin();
                long mem = Diagnostics.Perf.BeginMem();
                Tick(player);
                Diagnostics.Perf.End(Diagnostics.Perf.Scope.BarTick, tick, mem);
            }
            if (_anyCooldown)
            {
                long tick = Diagnostics.Perf.Begin();
                long mem = Diagnostics.Perf.BeginMem();
                Sweep();
                Diagnostics.Perf.End(Diagnostics.Perf.Scope.BarSweep, tick, mem);
            }
        }

        private void Tick(Player player)
        {
            SE_Demigod status = Nd.NdBridge.StatusOf(player);
            if (player == null || status == null) { return; }
            int energy = status.Energy;
            float eitr = player.m_eitr;
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            Skills.SkillType skill = weapon != null ? weapon.m_shared.m_skillType : Skills.SkillType.Unarmed;
            SEMan semanager = player.GetSEMan();
            _anyCooldown = false;
            bool costsInfused = Nd.NdBridge.AbilitiesInfused(player);
            float unarmed = Nd.NdBridge.SkillLevel(player, Skills.SkillType.Unarmed);
            // Costs depend on infusion and the unarmed skill level. They are only read again when
            // one of these changes, and _costsUnarmed starts at -1 so the first tick always
            // differs.
            if (costsInfused != _costsInfused || unarmed != _costsUnarmed)
            {
                _costsInfused = costsInfused;
                RefreshCosts(player);
            }
            foreach (Slot slot in _slots)
            {
                DemigodAbility ability = slot.Ability;
                StatusEffect cooldown = semanager.GetStatusEffect(slot.CooldownHash);
                // The bar draws this cooldown itself, so the status list must not show it twice.
                // Destroy and SetVisible(false) undo this through ShowCooldownsInStatusList.
                if (cooldown != null && !cooldown.m_hidden) { cooldown.m_hidden = true; }
                if (cooldown != null && cooldown.m_ttl > 0f)
                {
                    // The end time is stored as an absolute time so Sweep can count down every
                    // frame between the 0.1-second ticks without asking the status effect again.
                    slot.CooldownEnd = Time.time + cooldown.GetRemaningTime();
                    slot.CooldownTotal = cooldown.m_ttl;
                    _anyCooldown = true;
                }
                else if (slot.CooldownEnd > 0f)
                {
                    slot.CooldownEnd = 0f;
                    SetSweep(slot, 0f, -1);
                }
                long probe = Diagnostics.Perf.Begin();
                long mem = Diagnostics.Perf.BeginMem();
                bool dim = !Nd.AbilityView.WeaponFits(ability, skill);
                // A slot is short when energy is below its need, or when it uses eitr and the
                // current eitr can't pay.
                bool shortUse = energy < slot.EnergyNeeded || slot.Eitr.Any && !slot.Eitr.Affordable(eitr);
                Diagnostics.Perf.End(Diagnostics.Perf.Scope.BarTint, probe, mem);
                if (dim != slot.Dim)
                {
                    slot.Dim = dim;
                    slot.Icon.color = dim ? DimIcon : Color.white;
                }
                if (shortUse != slot.Short)
                {
                    slot.Short = shortUse;
                    slot.Tint.enabled = shortUse;
                }
                // On while the ability's effect stands, off when it's gone.
                if (slot.ActiveFrame.enabled != ability.IsActive)
                {
                    slot.ActiveFrame.enabled = ability.IsActive;
                }
            }
        }

        private void Sweep()
        {
            float now = Time.time;
            bool still = false;
            foreach (Slot slot in _slots)
            {
                // A CooldownEnd of 0 or less marks a slot with no running cooldown.
                if (slot.CooldownEnd <= 0f) { continue; }
                float remaining = slot.CooldownEnd - now;
                if (remaining <= 0f)
                {
                    slot.CooldownEnd = 0f;
                    SetSweep(slot, 0f, -1);
                    continue;
                }
                still = true;
                // A zero total would divide by zero, so that case shows no fill and only the
                // seconds. The seconds round up, so 0.2 s left still reads 1.
                SetSweep(slot, slot.CooldownTotal > 0f ? remaining / slot.CooldownTotal : 0f,
                    Mathf.CeilToInt(remaining));
            }
            // Once every slot has finished, Update stops calling Sweep until Tick finds a new
            // cooldown.
            _anyCooldown = still;
        }

        /// <summary>
        /// Moves the cooldown mask only by whole steps and changes the seconds text only when the
        /// shown number changes; numbers up to 99 come from a prebuilt table.
        /// </summary>
        private static void SetSweep(Slot slot, float fill, int seconds)
        {
            // Quantises the fill to whole steps so the mask only redraws when a step changes. With
            // 60 steps, a fill of 0.51 gives ceil(30.6) = 31 and a shown amount of 31/60. Any
            // positive fill shows at least one step, so the mask never vanishes before the
            // cooldown ends.
            int step = fill <= 0f ? 0 : Mathf.CeilToInt(Mathf.Clamp01(fill) * slot.SweepSteps);
            if (step != slot.ShownStep)
            {
                slot.ShownStep = step;
                slot.Sweep.fillAmount = (float)step / slot.SweepSteps;
            }
            if (seconds != slot.ShownSeconds)
            {
                slot.ShownSeconds = seconds;
                slot.CooldownText.text = seconds < 0
                    ? string.Empty
                    : seconds < Seconds.Length ? Seconds[seconds] : "99+";
            }
        }

        private static string[] BuildSeconds()
        {
            string[] table = new string[100];
            for (int i = 0; i < table.Length; ++i) { table[i] = i.ToString(); }
            return table;
        }

        private Slot BuildSlot(DemigodAbility ability, float x, float size, bool small)
        {
            RectTransform box = UiKit.Box(_root, ability.GetType().Name, x, 0, size, size);
            box.anchorMin = box.anchorMax = new Vector2(0.5f, 0.5f);
            box.pivot = new Vector2(0f, 0f);
            box.anchoredPosition = new Vector2(x, -22f);

            // The disc sits inside the ring's edge; background and glow reach a little past the box.
            float rim = size * SlotArt.IconInset;
            // Negative inset: the background and the glow reach one sixteenth of the size past
            // each edge, so 4 units on a 64 slot.
            float outset = -size * 0.125f * 0.5f;
            UiKit.Fill(UiKit.Image(box, "Bg", SlotArt.Back, Color.white).rectTransform, outset);
            Image icon = UiKit.Image(box, "Icon",
                Nd.AbilityView.Icon(ability, null), Color.white);
            icon.preserveAspect = true;
            UiKit.Fill(icon.rectTransform, rim);
            // Blue fill over an ability that can't be paid for right now.
            Image tint = UiKit.Image(box, "NotEnough", SlotArt.Disc, ShortTint);
            UiKit.Fill(tint.rectTransform, rim);
            tint.enabled = false;
            // The cooldown on top of everything: a black radial fill from twelve, with the seconds
            // in the middle.
            RectTransform live = UiKit.Box(box, "Live", 0, 0, size, size);
            UiKit.Fill(live, 0f);
            // A nested Canvas keeps the changing sweep and seconds from forcing the slot's static
            // images to rebuild.
            live.gameObject.AddComponent<Canvas>();
            Image sweep = UiKit.Image(live, "Cooldown", SlotArt.Disc, new Color(0f, 0f, 0f, 0.65f));
            sweep.type = Image.Type.Filled;
            sweep.fillMethod = Image.FillMethod.Radial360;
            sweep.fillOrigin = (int)Image.Origin360.Top;
            // Counter-clockwise from twelve, so the dark part shrinks back toward the top as the
            // cooldown runs out.
            sweep.fillClockwise = false;
            sweep.fillAmount = 0f;
            UiKit.Fill(sweep.rectTransform, rim);
            UiKit.Fill(UiKit.Image(live, "Ring", SlotArt.Ring, Color.white).rectTransform, 0f);
            // A glow around the slot while the ability's effect is on.
            Image active = UiKit.Image(live, "Active", SlotArt.Glow, Color.white);
            UiKit.Fill(active.rectTransform, outset);
            active.enabled = false;
            TMP_Text seconds = UiKit.Tmp(live, "Seconds", string.Empty,
                small ? 17f : 24f, Color.white, TextAlignmentOptions.Center, 0f, 0f, size, size);
            // The key label shrinks to fit; the size above is its ceiling.
            TMP_Text keyLabel = UiKit.Tmp(box, "Key", Nd.AbilityView.KeyLabelOf(ability),
                small ? 11f : 13f, UiKit.Gold, TextAlignmentOptions.Top, -12f, size + 1f, size + 24f, 16f);
            keyLabel.enableAutoSizing = true;
            keyLabel.fontSizeMin = 7f;
            keyLabel.fontSizeMax = small ? 11f : 13f;
            // The energy cost on a badge in the top right corner, big slots only, fed by RefreshCosts.
            TMP_Text costLabel = null;
            Image costBadge = null;
            if (!small)
            {
                float badge = Mathf.Round(size * 0.34f);
                costBadge = UiKit.Image(live, "CostBadge", SlotArt.Badge, Color.white);
                RectTransform corner = costBadge.rectTransform;
                corner.anchorMin = corner.anchorMax = corner.pivot = Vector2.one;
                // Anchored to the top-right corner and pushed 2 units outward, so the badge
                // slightly overhangs the ring.
                corner.anchoredPosition = new Vector2(2f, 2f);
                corner.sizeDelta = new Vector2(badge, badge);
                costBadge.enabled = false;
                costLabel = UiKit.Tmp(corner, "Cost", string.Empty,
                    14f, UiKit.Ice, TextAlignmentOptions.Center, 0, 0, badge, badge);
            }

            return new Slot
            {
                Ability = ability,
                CooldownHash = Nd.AbilityView.CooldownHash(ability),
                Small = small,
                Icon = icon,
                Tint = tint,
                Sweep = sweep,
                SweepSteps = Mathf.Max(24, Mathf.CeilToInt(Mathf.PI * (size - 2f * rim))),
                ActiveFrame = active,
                CooldownText = seconds,
                CostText = costLabel,
                CostBadge = costBadge,
            };
        }
    }
}
