// Stand-in for Norse Demigods' Helper reads, written from DemigodPanel's callers.
using NorseDemigods.Attributes;
using UnityEngine;

namespace NorseDemigods
{
    public static class Helper
    {
        public static bool TryGetDemigod<T>(Player player, out T demigod) where T : Demigod
        {
            demigod = player != null && Demigod.Gods.TryGetValue(player, out Demigod god) ? god as T : null;
            return demigod != null;
        }

        public static bool TryGetDemigodStatusEffect<T>(Player player, out T effect) where T : SE_Demigod
        {
            effect = player != null ? player.GetSEMan().GetStatusEffect(SE_Demigod.EffectName.GetStableHashCode()) as T : null;
            return effect != null;
        }

        public static bool TryGetDemigodAbility<T>(Player player, out T ability) where T : DemigodAbility
        {
            ability = null;
            if (!TryGetDemigod(player, out Demigod god)) return false;
            foreach (DemigodAbility a in god.Abilities.Values)
                if (a is T found) { ability = found; return true; }
            return false;
        }

        public static bool TryGetDemigodAttribute<T>(Player player, out T attribute) where T : DemigodAttribute
        {
            attribute = null;
            if (!TryGetDemigod(player, out Demigod god)) return false;
            attribute = (god.DynamicAttributes.TryGetValue(typeof(T), out DemigodAttribute a) ? a
                : god.DefaultAttributes.TryGetValue(typeof(T), out a) ? a : null) as T;
            return attribute != null;
        }

        /// <summary>True once the god's infusion is eaten (Kvasir: the configured enemy killed).</summary>
        public static bool AreAbilitiesInfused(Player player) =>
            TryGetDemigod(player, out Demigod god) && god.DynamicAttributes.ContainsKey(typeof(AttributeInfusedAbilities));

        /// <summary>Worn helmet, chest and legs that slow the wearer down.</summary>
        public static int PlayerWearingHeavyArmorCount(Player player)
        {
            int count = 0;
            foreach (ItemDrop.ItemData item in new[] { player.m_helmetItem, player.m_chestItem, player.m_legItem })
                if (item != null && item.m_shared.m_movementModifier < -0.045f) count++;
            return count;
        }

        // ---- shared by the core ----

        /// <summary>The demigod skill level after status-effect modifiers, floored; 0 without the skill.</summary>
        internal static float DemigodLevel(Player player)
        {
            Skills.Skill skill = DemigodSkill(player);
            if (skill == null) return 0f;
            float level = skill.m_level;
            player.GetSEMan().ModifySkillLevel(NorseDemigods.Instance.SkillDemigod, ref level);
            return Mathf.Floor(level);
        }

        internal static Skills.Skill DemigodSkill(Player player) =>
            player != null && player.m_skills != null
            && player.m_skills.m_skillData.TryGetValue(NorseDemigods.Instance.SkillDemigod, out Skills.Skill skill) ? skill : null;

        /// <summary>One step every 100/(max-base) levels above the base.</summary>
        internal static int EnergyFromLevel(float level)
        {
            int baseEnergy = Configs.EnergyAtBaseLevel.Value;
            int span = Configs.EnergyAtMaxLevel.Value - baseEnergy;
            return span <= 0 ? baseEnergy : Mathf.FloorToInt(level / (100f / span)) + baseEnergy;
        }

        internal static Sprite Sprite(Texture2D texture) =>
            texture == null ? null : UnityEngine.Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}
