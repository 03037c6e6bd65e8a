// Stand-in for Norse Demigods' demigod skill: experience, level, the trophy caps and the switch loss,
// written from DemigodPanel's callers.
using System;
using UnityEngine;

namespace NorseDemigods
{
    public static class Progress
    {
        public const float MaxLevel = 100f;

        internal static Skills.SkillDef SkillDef;

        internal static Skills.SkillType Register()
        {
            var type = (Skills.SkillType)Math.Abs("NorseDemigods.SkillDemigod".GetStableHashCode());
            SkillDef = new Skills.SkillDef { m_skill = type, m_increseStep = 1f,
                                             m_icon = Helper.Sprite(Resources.IconSkillDemigod) };
            return type;
        }

        /// <summary>The player's demigod skill, added at level 0 when missing.</summary>
        internal static Skills.Skill EnsureSkill(Player player)
        {
            if (player.m_skills.GetSkillDef(SkillDef.m_skill) == null) player.m_skills.m_skills.Add(SkillDef);
            return player.m_skills.GetSkill(SkillDef.m_skill);
        }

        /// <summary>host: demigod experience as ND grants it (a vanilla raise), scaled by the experience modifier.</summary>
        public static void RaiseDemigodSkill(Player player, float value)
        {
            if (!Helper.TryGetDemigod(player, out Demigod _)) return;
            Skills.Skill skill = EnsureSkill(player);
            if (AtCap(player, skill)) return;
            skill.Raise(value * Configs.SkillDemigodExperienceModifier.Value / 100f);
            ApplyCap(player);
        }

        /// <summary>The cap of the highest tier whose trophy the player owns; 0 = none.</summary>
        internal static int Cap(Player player)
        {
            if (!Configs.EnableSkillDemigodCap.Value) return 0;
            int tier = 0;
            for (int i = Configs.SkillDemigodCapSettings.Length - 1; i > 0; i--)
            {
                string trophy = Configs.SkillDemigodCapSettings[i].TrophyName;
                if (!string.IsNullOrEmpty(trophy) && player.m_trophies.Contains(trophy)) { tier = i; break; }
            }
            return tier < Configs.SkillDemigodCap.Count ? Configs.SkillDemigodCap[tier].Value : 0;
        }

        private static bool AtCap(Player player, Skills.Skill skill)
        {
            int cap = Cap(player);
            return cap > 0 && skill.m_level >= cap;
        }

        /// <summary>Holds the level at the cap in force.</summary>
        internal static void ApplyCap(Player player)
        {
            Skills.Skill skill = Helper.DemigodSkill(player);
            if (skill == null || !AtCap(player, skill)) return;
            skill.m_level = Cap(player);
            skill.m_accumulator = 0f;
        }

        /// <summary>
        /// A switch drops the whole effective level by `lost` (not below 0) and rebuilds the
        /// accumulator a level that size holds; one that meets the requirement is a level more.
        /// </summary>
        internal static void LoseLevels(Skills.Skill skill, float effectiveLevel, int lost)
        {
            float level = (float)Math.Max(Math.Floor(effectiveLevel - Math.Max(0, lost)), 0.0);
            skill.m_level = level;
            skill.m_accumulator = level >= MaxLevel ? 0f : skill.m_info.m_increseStep * level * Game.m_skillGainRate;
            if (skill.m_accumulator >= skill.GetNextLevelRequirement()) { skill.m_level = Mathf.Min(level + 1f, MaxLevel); skill.m_accumulator = 0f; }
        }
    }
}
