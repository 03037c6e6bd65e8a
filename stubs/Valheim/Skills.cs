// Stand-in for Valheim's Skills, StatusEffect, SEMan and HitData, written from DemigodPanel's callers;
// skills level up, status effects run out, and damage modifiers combine, with nothing drawn.
using System.Collections.Generic;
using UnityEngine;

public class Skills
{
    // The game's numbering; 0 means "no skill". A mod's own skill is any other number.
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8,
        ElementalMagic = 9, BloodMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Crossbows = 14
    }

    public class SkillDef
    {
        public SkillType m_skill = SkillType.Swords;
        public Sprite m_icon;
        public float m_increseStep = 1f;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillDef info) { m_info = info; }

        /// <summary>XP for the next level: (whole level + 1)^1.5 / 2 + 1/2.</summary>
        public float GetNextLevelRequirement() => Mathf.Pow(Mathf.Floor(m_level + 1f), 1.5f) * 0.5f + 0.5f;

        /// <summary>Adds XP; true when that made a level (the progress starts over).</summary>
        public bool Raise(float factor)
        {
            if (m_level >= 100f) return false;
            m_accumulator += m_info.m_increseStep * factor * Game.m_skillGainRate;
            if (m_accumulator < GetNextLevelRequirement()) return false;
            m_level = Mathf.Clamp(m_level + 1f, 0f, 100f);
            m_accumulator = 0f;
            return true;
        }
    }

    public List<SkillDef> m_skills = new List<SkillDef>();
    public Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public Skills()
    {
        for (SkillType t = SkillType.Swords; t <= SkillType.Crossbows; t++)
            m_skills.Add(new SkillDef { m_skill = t, m_icon = Vanilla.Icon("skill_" + t) });
    }

    public SkillDef GetSkillDef(SkillType type) => m_skills.Find(d => d.m_skill == type);

    /// <summary>The player's skill of that type, started at level 0 on first use; null for an unknown type.</summary>
    public Skill GetSkill(SkillType type)
    {
        if (m_skillData.TryGetValue(type, out Skill skill)) return skill;
        SkillDef def = GetSkillDef(type);
        if (def == null) return null;
        return m_skillData[type] = new Skill(def);
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public Sprite m_icon;
    public bool m_hidden;
    public float m_ttl;                  // 0 = lasts until removed
    public float m_time;
    // What it does while on: damage modifiers and a bonus to one skill's level.
    public List<HitData.DamageModPair> m_mods = new List<HitData.DamageModPair>();
    public Skills.SkillType m_skillLevel;
    public float m_skillLevelModifier;

    /// <summary>Status effects are known by their object name's hash.</summary>
    public int NameHash() => name.GetStableHashCode();

    public float GetRemaningTime() => m_ttl - m_time;

    public virtual void Setup(Character character) { }
    public virtual void UpdateStatusEffect(float dt) { m_time += dt; }
    public virtual bool IsDone() => m_ttl > 0f && m_time >= m_ttl;
    public virtual void ResetTime() { m_time = 0f; }

    public virtual void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
        if (m_skillLevel != Skills.SkillType.None && m_skillLevel == skill) level += m_skillLevelModifier;
    }

    public virtual void ModifyDamageMods(ref HitData.DamageModifiers modifiers) => modifiers.Apply(m_mods);

    /// <summary>A live copy for one character, under the same name.</summary>
    public StatusEffect Clone()
    {
        StatusEffect copy = Instantiate(this);
        copy.name = name;
        return copy;
    }
}

public class SEMan
{
    public Character m_character;
    public List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) { m_character = character; }

    /// <summary>
    /// Starts a copy of the effect on the character; one already on keeps running (its time
    /// starts over when resetTime is set) and is returned instead.
    /// </summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false)
    {
        if (statusEffect == null) return null;
        StatusEffect on = GetStatusEffect(statusEffect.NameHash());
        if (on != null)
        {
            if (resetTime) on.ResetTime();
            return on;
        }
        StatusEffect copy = statusEffect.Clone();
        copy.m_time = 0f;
        copy.Setup(m_character);
        m_statusEffects.Add(copy);
        return copy;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false) => RemoveStatusEffect(GetStatusEffect(nameHash), quiet);

    public bool RemoveStatusEffect(StatusEffect se, bool quiet = false)
    {
        if (se == null || !m_statusEffects.Remove(se)) return false;
        Object.Destroy(se);
        return true;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_statusEffects)
            if (se != null && se.NameHash() == nameHash) return se;
        return null;
    }

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;

    public void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifySkillLevel(skill, ref level);
    }

    public void ModifyDamageMods(ref HitData.DamageModifiers modifiers)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifyDamageMods(ref modifiers);
    }

    /// <summary>Runs the clocks; an effect whose time is up is removed.</summary>
    public void Update(float dt)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray())
        {
            se.UpdateStatusEffect(dt);
            if (se.IsDone()) RemoveStatusEffect(se);
        }
    }
}

public class HitData
{
    [System.Flags]
    public enum DamageType
    {
        Blunt = 1, Slash = 2, Pierce = 4, Chop = 8, Pickaxe = 16, Fire = 32, Frost = 64, Lightning = 128,
        Poison = 256, Spirit = 512
    }

    // Normal must stay 0: a fresh DamageModifiers means "no resistances".
    public enum DamageModifier
    {
        Normal = 0, Resistant = 1, Weak = 2, Immune = 3, VeryResistant = 5, VeryWeak = 6,
        SlightlyResistant = 7, SlightlyWeak = 8
    }

    public struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    public struct DamageTypes
    {
        public float m_blunt, m_slash, m_pierce, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public float GetTotalBlockableDamage() =>
            m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
    }

    public struct DamageModifiers
    {
        public DamageModifier m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        /// <summary>
        /// Adds modifiers: a resistance stands when stronger than what is there (weaknesses
        /// included); a weakness only lands on a type that had none.
        /// </summary>
        public void Apply(List<DamageModPair> pairs)
        {
            if (pairs == null) return;
            foreach (DamageModPair p in pairs)
            {
                if ((p.m_type & DamageType.Blunt) != 0) m_blunt = Combine(m_blunt, p.m_modifier);
                if ((p.m_type & DamageType.Slash) != 0) m_slash = Combine(m_slash, p.m_modifier);
                if ((p.m_type & DamageType.Pierce) != 0) m_pierce = Combine(m_pierce, p.m_modifier);
                if ((p.m_type & DamageType.Chop) != 0) m_chop = Combine(m_chop, p.m_modifier);
                if ((p.m_type & DamageType.Pickaxe) != 0) m_pickaxe = Combine(m_pickaxe, p.m_modifier);
                if ((p.m_type & DamageType.Fire) != 0) m_fire = Combine(m_fire, p.m_modifier);
                if ((p.m_type & DamageType.Frost) != 0) m_frost = Combine(m_frost, p.m_modifier);
                if ((p.m_type & DamageType.Lightning) != 0) m_lightning = Combine(m_lightning, p.m_modifier);
                if ((p.m_type & DamageType.Poison) != 0) m_poison = Combine(m_poison, p.m_modifier);
                if ((p.m_type & DamageType.Spirit) != 0) m_spirit = Combine(m_spirit, p.m_modifier);
            }
        }

        private static DamageModifier Combine(DamageModifier have, DamageModifier add) =>
            Rank(add) > 0 ? (Rank(add) > Rank(have) ? add : have) : (have == DamageModifier.Normal ? add : have);

        // By enum value: Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak.
        private static readonly int[] Ranks = { 0, 2, -2, 4, 5, 3, -3, 1, -1 };

        private static int Rank(DamageModifier m) => Ranks[(int)m];
    }
}
