// Stand-in for Norse Demigods' HUD: its runestone menu (god picker) and its meter boxes, written from
// DemigodPanel's callers; bare RectTransforms and Buttons, no art; a meter box reads as a line of text.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Managers;
using NorseDemigods.Abilities;
using NorseDemigods.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NorseDemigods
{
    public static class CustomUI
    {
        public static Player Owner;

        public static RectTransform EnergyMeterRect, MinionMeterRect, NeckMeterRect, WolfMeterRect;
        public static ConfigEntry<Vector2> EnergyMeterPosition, PetHealthMeterPosition;

        // The picker: the page is an index into Demigod.DemigodDefaults (hidden gods skipped when paging).
        private static int RunestoneMenuPage;
        private static GameObject RunestoneMenuPanel, RunestoneMenuConfirmationDialogPanel;

        internal static void Init()
        {
            EnergyMeterPosition = Configs.Bind("Meters", "Energy Meter Position", new Vector2(-400f, 60f));
            PetHealthMeterPosition = Configs.Bind("Meters", "Pet Health Meter Position", new Vector2(-400f, 110f));
            EnergyMeterPosition.SettingChanged += (s, e) => PlaceMeters();
            PetHealthMeterPosition.SettingChanged += (s, e) => PlaceMeters();
        }

        /// <summary>Prepares the menu for that player: its panels under the HUD (or the scene root).</summary>
        public static void Setup(Player player)
        {
            Owner = player;
            Transform root = Hud.instance != null && Hud.instance.m_rootObject != null ? Hud.instance.m_rootObject.transform : null;
            if (RunestoneMenuPanel == null)
            {
                RunestoneMenuPanel = UiParts.Box("RunestoneMenu", root);
                UiParts.Button(RunestoneMenuPanel, "Previous", () => Turn(-1));
                UiParts.Button(RunestoneMenuPanel, "Next", () => Turn(1));
                UiParts.Button(RunestoneMenuPanel, "Choose", RunestoneMenuChooseDemigod);
                UiParts.Button(RunestoneMenuPanel, "Close", RunestoneMenuClose);
                RunestoneMenuPanel.SetActive(false);
            }
            if (RunestoneMenuConfirmationDialogPanel == null)
            {
                RunestoneMenuConfirmationDialogPanel = UiParts.Box("RunestoneMenuConfirmation", RunestoneMenuPanel.transform);
                UiParts.Button(RunestoneMenuConfirmationDialogPanel, "Confirm", RunestoneMenuConfirmChoice);
                UiParts.Button(RunestoneMenuConfirmationDialogPanel, "Cancel", () => RunestoneMenuConfirmationDialogPanel.SetActive(false));
                RunestoneMenuConfirmationDialogPanel.SetActive(false);
            }
        }

        /// <summary>Opens the picker for the player, on their current god's page (using the runestone).</summary>
        public static void RunestoneMenuOpen(Player player)
        {
            if (Owner != player || RunestoneMenuPanel == null) Setup(player);
            RunestoneMenuPage = Helper.TryGetDemigod(player, out Demigod god) ? Demigod.DemigodDefaults.FindIndex(d => d.Type == god.GetType()) : 0;
            RunestoneMenuPage = System.Math.Max(0, RunestoneMenuPage);
            Turn(0);
            if (!RunestoneMenuPanel.activeSelf) { RunestoneMenuPanel.SetActive(true); GUIManager.BlockInput(true); }
        }

        public static void RunestoneMenuClose()
        {
            if (RunestoneMenuConfirmationDialogPanel != null) RunestoneMenuConfirmationDialogPanel.SetActive(false);
            if (RunestoneMenuPanel != null && RunestoneMenuPanel.activeSelf) { RunestoneMenuPanel.SetActive(false); GUIManager.BlockInput(false); }
        }

        /// <summary>host: the god on the current page, as the menu shows it.</summary>
        public static string RunestoneMenuGod =>
            RunestoneMenuPage >= 0 && RunestoneMenuPage < Demigod.DemigodDefaults.Count ? Demigod.DemigodDefaults[RunestoneMenuPage].Name : null;

        // Steps to the next visible god that way; 0 keeps the page if its god is visible.
        private static void Turn(int step)
        {
            List<DemigodDefaults> gods = Demigod.DemigodDefaults;
            int dir = step < 0 ? -1 : 1;
            int page = step == 0 ? RunestoneMenuPage : RunestoneMenuPage + dir;
            for (int i = 0; i < gods.Count; i++, page += dir)
            {
                int p = (page % gods.Count + gods.Count) % gods.Count;
                if (!gods[p].Hidden) { RunestoneMenuPage = p; return; }
            }
        }

        /// <summary>"Choose": takes the page's god when the owner has none, else asks to confirm the switch.</summary>
        private static void RunestoneMenuChooseDemigod()
        {
            if (Owner == null) return;
            if (Helper.TryGetDemigod(Owner, out Demigod _)) RunestoneMenuConfirmationDialogPanel.SetActive(true);
            else Become(Page());
        }

        /// <summary>"Confirm": the switch to the page's god.</summary>
        private static void RunestoneMenuConfirmChoice() => Become(Page());

        private static DemigodDefaults Page() =>
            RunestoneMenuPage >= 0 && RunestoneMenuPage < Demigod.DemigodDefaults.Count ? Demigod.DemigodDefaults[RunestoneMenuPage] : null;

        /// <summary>Makes Owner that god, at once: revoke, give, status effect, skill, level loss, runestone.</summary>
        private static void Become(DemigodDefaults defaults)
        {
            Player player = Owner;
            if (player == null || defaults == null) return;
            if (Configs.IsDisabled(defaults.Name))
            {
                player.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$demigod_disabled"));
                return;
            }
            Helper.TryGetDemigod(player, out Demigod old);
            if (old != null && old.GetType() == defaults.Type) return;

            Skills.Skill skill = Progress.EnsureSkill(player);
            float level = Helper.DemigodLevel(player);
            if (old != null) Demigod.RevokeDemigod(player);

            Demigod god = Demigod.Create(defaults, player);
            if (old != null)   // the every-god items stay eaten; the old god's infusion goes
                foreach (var pair in old.DynamicAttributes)
                    if (pair.Key != typeof(Attributes.AttributeInfusedAbilities)) { pair.Value.Demigod = god; god.DynamicAttributes[pair.Key] = pair.Value; }

            if (old != null) Progress.LoseLevels(skill, level, Configs.LevelsLostWhenSwitchingDemigod.Value);
            // The god's effect carries the god's name: the old god's goes, and energy starts again from empty.
            if (Helper.TryGetDemigodStatusEffect(player, out SE_Demigod was)) player.GetSEMan().RemoveStatusEffect(was);
            if (!Helper.TryGetDemigodStatusEffect(player, out SE_Demigod energy))
            {
                var se = ScriptableObject.CreateInstance<SE_Demigod>();
                se.name = SE_Demigod.EffectName;
                se.m_name = "$demigod_" + defaults.Name.ToLowerInvariant() + "_name";
                se.m_icon = Helper.Sprite(Resources.IconValkyrie);
                player.GetSEMan().AddStatusEffect(se);
                Helper.TryGetDemigodStatusEffect(player, out energy);
            }
            if (energy != null) energy.Energy = old == null ? SE_Demigod.GetMaxEnergy(player) : 0;

            Demigod.GiveDemigodDefaultAbilities(god);

            if (Configs.RunestoneConsumable.Value)
            {
                Inventory inventory = player.GetInventory();
                foreach (ItemDrop.ItemData item in inventory.GetAllItems())
                    if (item.m_shared.m_name == NdItems.RunestoneToken) { inventory.RemoveItem(item, 1); break; }
            }
            RunestoneMenuClose();
        }

        // Shown while the god is handed over: the tutorial text on screen, and the raven's "NorseDemigods" hint
        // (a text of its own, added the first time).
        internal static void ShowTutorial(Player player)
        {
            player.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$tutorial_message"));
            if (Tutorial.instance == null) return;
            if (!Tutorial.instance.m_texts.Exists(t => t.m_name == NorseDemigods.Guid))
                Tutorial.instance.m_texts.Add(new Tutorial.TutorialText { m_name = NorseDemigods.Guid,
                                                                         m_text = NorseDemigods.Localization.TryTranslate("$tutorial_hugin") });
            Tutorial.instance.ShowText(NorseDemigods.Guid, false);
        }

        /// <summary>ND's meter boxes under the HUD: energy, and one per companion kind.</summary>
        public static void BuildMeters()
        {
            Transform root = Hud.instance != null && Hud.instance.m_rootObject != null ? Hud.instance.m_rootObject.transform : null;
            if (root == null) return;
            if (EnergyMeterRect == null) EnergyMeterRect = UiParts.Box("DemigodEnergyMeter", root).GetComponent<RectTransform>();
            if (MinionMeterRect == null) MinionMeterRect = UiParts.Box("DemigodMinionMeter", root).GetComponent<RectTransform>();
            if (NeckMeterRect == null) NeckMeterRect = UiParts.Box("DemigodNeckMeter", root).GetComponent<RectTransform>();
            if (WolfMeterRect == null) WolfMeterRect = UiParts.Box("DemigodWolfMeter", root).GetComponent<RectTransform>();
            PlaceMeters();
            UpdateMeters(Player.m_localPlayer);
        }

        private static void PlaceMeters()
        {
            if (EnergyMeterRect != null) EnergyMeterRect.anchoredPosition = EnergyMeterPosition.Value;
            foreach (RectTransform pet in new[] { MinionMeterRect, NeckMeterRect, WolfMeterRect })
                if (pet != null) pet.anchoredPosition = PetHealthMeterPosition.Value;
        }

        /// <summary>Per frame: the energy box while the player is a demigod, a pet box while that companion lives; each with its reading.</summary>
        internal static void UpdateMeters(Player player)
        {
            Show(EnergyMeterRect, Helper.TryGetDemigodStatusEffect(player, out SE_Demigod energy),
                () => "Energy: " + energy.Energy + " / " + SE_Demigod.GetMaxEnergy(player));
            Show(MinionMeterRect, Helper.TryGetDemigodAbility(player, out AbilityMinions minions)
                                  && (minions.GetActiveSkeletons() > 0 || minions.ghostCharacter != null),
                () => "Skeletons: " + minions.GetActiveSkeletons() + " / " + minions.GetMaxSkeletons());
            Show(NeckMeterRect, Helper.TryGetDemigodAbility(player, out AbilityNeck necks) && necks.AnyAliveNecks(),
                () => "Necks: " + necks.GetActiveNecks() + " / " + necks.GetMaxNecks());
            Show(WolfMeterRect, Helper.TryGetDemigodAbility(player, out AbilityWolf wolf) && wolf.IsActive && wolf.WolfCharacter != null,
                () => "Wolf: " + Mathf.CeilToInt(wolf.WolfCharacter.GetHealthPercentage() * 100f) + "%");
        }

        private static void Show(RectTransform rt, bool on, Func<string> reading)
        {
            if (rt == null) return;
            if (rt.gameObject.activeSelf != on) rt.gameObject.SetActive(on);
            if (on) (rt.GetComponent<TextMeshProUGUI>() ?? rt.gameObject.AddComponent<TextMeshProUGUI>()).text = reading();
        }
    }
}

namespace NorseDemigods.Gui
{
    /// <summary>Bare UI parts for ND's menu and meters.</summary>
    internal static class UiParts
    {
        internal static GameObject Box(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        // host: the example clicks these through Button.onClick.Invoke().
        internal static Button Button(GameObject parent, string name, UnityEngine.Events.UnityAction action)
        {
            var button = Box(name, parent.transform).AddComponent<Button>();
            button.onClick.AddListener(action);
            return button;
        }
    }
}
