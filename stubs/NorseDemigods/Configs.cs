// Stand-in for Norse Demigods' core settings, written from DemigodPanel's callers. The roster's
// settings are the rest of this partial class (Roster/ConfigsRoster.cs).
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods
{
    /// <summary>One tier of the demigod skill cap: the trophy that unlocks it.</summary>
    public class SkillDemigodCapSetting
    {
        public string TrophyName;
        public string BossName;
    }

    public static partial class Configs
    {
        /// <summary>Binds an entry on the plug-in's config file (every ND setting lives there).</summary>
        public static ConfigEntry<T> Bind<T>(string section, string key, T value, string description = null,
                                             AcceptableValueBase acceptable = null) =>
            NorseDemigods.Instance.Config.Bind(section, key, value, new ConfigDescription(description ?? key, acceptable));

        public static ConfigEntry<KeyboardShortcut> HotkeyAbilityA = Bind("(Hotkeys)", "Ability A", new KeyboardShortcut(KeyCode.Z));
        public static ConfigEntry<KeyboardShortcut> HotkeyAbilityB = Bind("(Hotkeys)", "Ability B", new KeyboardShortcut(KeyCode.X));
        public static ConfigEntry<KeyboardShortcut> HotkeyAbilityC = Bind("(Hotkeys)", "Ability C", new KeyboardShortcut(KeyCode.None));
        public static ConfigEntry<KeyboardShortcut> HotkeyAbilityD = Bind("(Hotkeys)", "Ability D", new KeyboardShortcut(KeyCode.None));
        public static ConfigEntry<KeyboardShortcut> HotkeyAbilityTeleport = Bind("(Hotkeys)", "Teleport", new KeyboardShortcut(KeyCode.P));

        public static ConfigEntry<int> EnergyAtBaseLevel = Bind("Energy", "Energy At Base Level", 10);
        public static ConfigEntry<int> EnergyAtMaxLevel = Bind("Energy", "Energy At Max Level", 30);
        public static ConfigEntry<float> EnergyRegenerationPeriod = Bind("Energy", "Energy Regeneration Period", 5f,
            "Seconds per regenerated energy point; 0 turns regeneration off");
        public static ConfigEntry<int> InfusedMegingjordIncreasedEnergy = Bind("Energy", "Infused Megingjord Increased Energy", 5);

        public static ConfigEntry<float> SkillDemigodExperienceModifier = Bind("Experience", "Experience Modifier", 100f,
            "Percent of the demigod skill experience gained");
        public static ConfigEntry<bool> EnableSkillDemigodCap = Bind("Experience", "Enable Skill Cap", true);

        public static readonly SkillDemigodCapSetting[] SkillDemigodCapSettings =
        {
            new SkillDemigodCapSetting { TrophyName = null, BossName = "None" },
            new SkillDemigodCapSetting { TrophyName = "TrophyEikthyr", BossName = "Eikthyr" },
            new SkillDemigodCapSetting { TrophyName = "TrophyTheElder", BossName = "The Elder" },
            new SkillDemigodCapSetting { TrophyName = "TrophyBonemass", BossName = "Bonemass" },
            new SkillDemigodCapSetting { TrophyName = "TrophyDragonQueen", BossName = "Moder" },
            new SkillDemigodCapSetting { TrophyName = "TrophyGoblinKing", BossName = "Yagluth" },
            new SkillDemigodCapSetting { TrophyName = "TrophySeekerQueen", BossName = "The Queen" },
            new SkillDemigodCapSetting { TrophyName = "TrophyFader", BossName = "Fader" },
        };

        /// <summary>Cap per tier; 0 = uncapped.</summary>
        public static readonly List<ConfigEntry<int>> SkillDemigodCap = BindCaps(10, 20, 35, 50, 65, 80, 90, 0);

        public static ConfigEntry<int> LevelsLostWhenSwitchingDemigod = Bind("Switching", "Levels Lost When Switching Demigod", 10);
        public static ConfigEntry<bool> RunestoneConsumable = Bind("Switching", "Runestone Consumable", true);
        public static ConfigEntry<string> DisabledDemigods = Bind("Switching", "Disabled Demigods", "",
            "Comma-separated names of the demigods that can't be chosen");

        /// <summary>The names in DisabledDemigods; one list, kept in step with the setting.</summary>
        public static readonly List<string> DisabledDemigodsListNames = new List<string>();

        /// <summary>Forces the bindings (and the roster's) and follows the disabled list.</summary>
        internal static void Init()
        {
            Rebind(NorseDemigods.Instance.Config);
            ReadDisabled();
            DisabledDemigods.SettingChanged += (s, e) => ReadDisabled();
        }

        internal static bool IsDisabled(string god)
        {
            foreach (string name in DisabledDemigodsListNames)
                if (string.Equals(name, god, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        private static void ReadDisabled()
        {
            DisabledDemigodsListNames.Clear();
            foreach (string name in DisabledDemigods.Value.Split(','))
                if (name.Trim().Length > 0) DisabledDemigodsListNames.Add(name.Trim());
        }

        // host: a game started again in the same process (a new plug-in instance, a new config file) finds the
        // static entries bound on the last one's file; each is bound again, under its own name, on this one's.
        private static void Rebind(ConfigFile config)
        {
            MethodInfo bind = typeof(ConfigFile).GetMethod(nameof(ConfigFile.Bind),
                new[] { typeof(ConfigDefinition), Type.MakeGenericMethodParameter(0), typeof(ConfigDescription) });
            ConfigEntryBase Again(ConfigEntryBase e) => e.ConfigFile == config ? e
                : (ConfigEntryBase)bind.MakeGenericMethod(e.SettingType).Invoke(config, new[] { e.Definition, e.DefaultValue, e.Description });
            foreach (Type type in typeof(Configs).Assembly.GetTypes())
            {
                if (type.Namespace == null || !type.Namespace.StartsWith("NorseDemigods") || type.ContainsGenericParameters) continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object value = field.IsLiteral ? null : field.GetValue(null);
                    if (value is ConfigEntryBase entry && !field.IsInitOnly) field.SetValue(null, Again(entry));
                    else if (value is List<ConfigEntry<int>> list)
                        for (int i = 0; i < list.Count; i++) list[i] = (ConfigEntry<int>)Again(list[i]);
                }
            }
        }

        private static List<ConfigEntry<int>> BindCaps(params int[] caps)
        {
            var list = new List<ConfigEntry<int>>();
            for (int i = 0; i < caps.Length; i++)
                list.Add(Bind("Experience", "Skill Cap " + SkillDemigodCapSettings[i].BossName, caps[i]));
            return list;
        }
    }
}
