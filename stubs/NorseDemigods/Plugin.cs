// Stand-in for the Norse Demigods plug-in itself, written from DemigodPanel's callers: identity, set-up,
// its Harmony patches and the per-frame work (energy, drains, hotkey casts, caps, meters, spawn gift).
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using NorseDemigods.Util;
using UnityEngine;

namespace NorseDemigods
{
    [BepInPlugin(Guid, "Norse Demigods", Version)]
    public class NorseDemigods : BaseUnityPlugin
    {
        public const string Guid = "NorseDemigods";
        public const string Version = "1.8.4";

        public static NorseDemigods Instance;
        public static CustomLocalization Localization = new CustomLocalization();

        public Skills.SkillType SkillDemigod;

        private Harmony _harmony;
        private Player _gifted;

        private void Awake()
        {
            Instance = this;
            Configs.Init();
            CustomUI.Init();
            SkillDemigod = Progress.Register();
            Demigod.BuildDefaults();
            Texts.AddEnglish(Localization);
            ItemManager.OnItemsRegistered += NdItems.Register;
            _harmony = new Harmony(Guid);
            foreach (Type patches in new[] { typeof(UseItemPatch), typeof(DeathPatch) })
            {
                try { _harmony.CreateClassProcessor(patches).Patch(); }
                catch (Exception e) { Logger.LogWarning("Patch " + patches.Name + " not applied: " + e.Message); }
            }
        }

        private void OnDestroy()
        {
            ItemManager.OnItemsRegistered -= NdItems.Register;
            _harmony?.UnpatchSelf();
            if (Instance == this) Instance = null;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            foreach (KeyValuePair<Player, Demigod> pair in new List<KeyValuePair<Player, Demigod>>(Demigod.Gods))
            {
                Player player = pair.Key;
                if (player == null) { Demigod.Gods.Remove(player); continue; }   // destroyed
                Helper.TryGetDemigodStatusEffect(player, out SE_Demigod energy);
                energy?.Regenerate(player, dt);
                foreach (DemigodAbility ability in pair.Value.Abilities.Values) ability.Tick(dt, energy);
                Progress.ApplyCap(player);
            }

            Player me = Player.m_localPlayer;
            if (me == null) return;
            if (_gifted != me) { _gifted = me; CustomUI.Setup(me); NdItems.GiftRunestone(me); }   // a player came up
            if (Hud.instance != null && CustomUI.EnergyMeterRect == null) CustomUI.BuildMeters();
            CustomUI.UpdateMeters(me);
            if (Helper.TryGetDemigod(me, out Demigod god) && !me.IsDead() && me.TakeInput())   // the open menu blocks input
                foreach (DemigodAbility ability in new List<DemigodAbility>(god.Abilities.Values))
                    if (Pressed(Key(ability, ZInput.GetButton("Block")))) ability.TryCast();
        }

        // With Ability C or D unbound, blocking and pressing A or B casts C or D instead of A or B.
        private static KeyboardShortcut Key(DemigodAbility ability, bool blocking)
        {
            bool noC = Configs.HotkeyAbilityC.Value.MainKey == KeyCode.None, noD = Configs.HotkeyAbilityD.Value.MainKey == KeyCode.None;
            switch (ability.AbilityParameters.AbilityType)
            {
                case DemigodAbility.AbilityType.QUICK_ACTIVE: return blocking && noC ? KeyboardShortcut.Empty : ability.Hotkey;
                case DemigodAbility.AbilityType.DEMIGOD_SPECIAL: return blocking && noD ? KeyboardShortcut.Empty : ability.Hotkey;
                case DemigodAbility.AbilityType.QUICK_COMBO: return noC ? (blocking ? Configs.HotkeyAbilityA.Value : KeyboardShortcut.Empty) : ability.Hotkey;
                case DemigodAbility.AbilityType.DEMIGOD_SPECIAL_COMBO: return noD ? (blocking ? Configs.HotkeyAbilityB.Value : KeyboardShortcut.Empty) : ability.Hotkey;
                default: return ability.Hotkey;
            }
        }

        private static bool Pressed(KeyboardShortcut key)
        {
            if (key.MainKey == KeyCode.None || !ZInput.GetKeyDown(key.MainKey)) return false;
            foreach (KeyCode modifier in key.Modifiers) if (!ZInput.GetKey(modifier)) return false;
            return true;
        }

        /// <summary>ND's items when used: the runestone opens its menu, infusions are eaten.</summary>
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UseItem))]
        private static class UseItemPatch
        {
            private static bool Prefix(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item) =>
                item == null || !NdItems.Use(__instance, inventory, item);
        }

        /// <summary>Kills, for Kvasir's infusion.</summary>
        [HarmonyPatch(typeof(Character), "OnDeath")]
        private static class DeathPatch
        {
            private static void Postfix(Character __instance) => NdItems.Killed(__instance);
        }
    }
}
