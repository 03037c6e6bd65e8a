// Stand-in for Norse Demigods' companion abilities (wolf, minions and ghost, necks, stone golem, surtlings)
// and the elemental shield, written from DemigodPanel's callers. Execute makes the companions as live
// Characters whose health follows the settings at the owner's level; they neither move nor fight.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    /// <summary>Making and clearing companions.</summary>
    internal static class Companions
    {
        /// <summary>base..max over levels 0..100, bent by the coefficient, floored to a multiple of 5.</summary>
        internal static float Health(Player owner, float atBase, float atMax, float coefficient = 1f)
        {
            float level = owner != null ? Helper.DemigodLevel(owner) : 0f;
            float health = Mathf.Pow(level / 100f, coefficient) * (atMax - atBase) + atBase;
            return Mathf.Max(5f, Mathf.Floor(health / 5f) * 5f);
        }

        internal static Character Spawn(string prefab, float health)
        {
            // new GameObject(prefab) only makes an empty object that carries the prefab's name,
            // and a bare Character is added to it. Unlike spawning a creature in Valheim, no
            // prefab of that name is looked up or instantiated, so the companion gets no model, AI
            // or network object from it.
            Character c = new GameObject(prefab).AddComponent<Character>();
            c.m_name = "$enemy_" + prefab.ToLowerInvariant();
            c.SetMaxHealth(health);
            return c;
        }

        internal static bool Alive(Character c) => c != null && !c.IsDead();

        internal static int CountAlive(List<Character> list)
        {
            list.RemoveAll(c => c == null);
            int alive = 0;
            foreach (Character c in list) if (!c.IsDead()) alive++;
            return alive;
        }

        internal static void Clear(List<Character> list)
        {
            foreach (Character c in list) Dismiss(c);
            list.Clear();
        }

        internal static void Dismiss(Character c)
        {
            if (c != null) Object.Destroy(c.gameObject);
        }

        /// <summary>A status effect named name on the owner, lasting ttl seconds (0: until removed); the live copy.</summary>
        internal static StatusEffect Effect(Player owner, string name, string display, Texture2D icon, float ttl)
        {
            if (owner == null) return null;
            var se = ScriptableObject.CreateInstance<StatusEffect>();
            se.name = name;
            se.m_name = display;
            se.m_ttl = ttl;
            se.m_icon = Helper.Sprite(icon);
            return owner.GetSEMan().AddStatusEffect(se, true);
        }
    }

    public class AbilityWolf : RosterAbility<AbilityWolf>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(4);
        public static ConfigEntry<float> AbilityCooldown = Set(120f);
        public static ConfigEntry<float> InfusedAbilityCooldown = Set(60f);
        public static ConfigEntry<float> HealthAtBaseLevel = Set(100f);
        public static ConfigEntry<float> HealthAtMaxLevel = Set(800f);
        public static ConfigEntry<float> HealthCoefficient = Set(1f);
        public static ConfigEntry<float> DamageAtBaseLevel = Set(10f);
        public static ConfigEntry<float> DamageAtMaxLevel = Set(80f);
        public static ConfigEntry<float> DamageCoefficient = Set(1f);
        public static ConfigEntry<float> BonusHealthPerStar = Set(50f);
        public static ConfigEntry<float> HealthRegEveryFiveSeconds = Set(2f);
        public static ConfigEntry<float> HealthRegFractionInCombat = Set(25f);
        public static ConfigEntry<float> InfusedDamageReflected = Set(10f);
        public static ConfigEntry<float> FedDamageBonus = Set(20f);

        public class AbilityProperty { public enum Theme { FROST, NATURE } public Theme AbilityTheme; public string WolfPrefab; }
        public class WolfDataProperties { public string Name; }

        public Character WolfCharacter;
        public Tameable WolfTameable;
        public StatusEffect WolfAbilityStatusEffect;
        public WolfDataProperties DataProperties;
        public bool Fed;   // host: the wolf has been fed

        public AbilityWolf() : base(Resources.IconAbilityWolf) { }

        private string Prefab => (AbilityParameters.Properties as AbilityProperty)?.WolfPrefab ?? "Wolf_Friendly";

        /// <summary>Active while the wolf lives.</summary>
        public override bool IsActive => base.IsActive || Companions.Alive(WolfCharacter);

        /// <summary>1, or more while the wolf is fed (unless asked for the unfed factor).</summary>
        public float GetDamageFactor(bool unfed) => Fed && !unfed ? 1f + FedDamageBonus.Value / 100f : 1f;

        /// <summary>Calls a new wolf, tamed, in place of the old one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Execute()
        {
            Companions.Dismiss(WolfCharacter);
            WolfCharacter = Companions.Spawn(Prefab, Companions.Health(Owner, HealthAtBaseLevel.Value, HealthAtMaxLevel.Value, HealthCoefficient.Value));
            WolfTameable = WolfCharacter.gameObject.AddComponent<Tameable>();
            DataProperties = new WolfDataProperties { Name = Prefab.Split('_')[0] };
            Fed = false;
            WolfAbilityStatusEffect = Companions.Effect(Owner, "SE_Wolf", DataProperties.Name, Icon, 0f);
        }

        public override void Revoke()
        {
            base.Revoke();
            Companions.Dismiss(WolfCharacter);
            WolfCharacter = null;
            WolfTameable = null;
            if (Owner != null) Owner.GetSEMan().RemoveStatusEffect("SE_Wolf".GetStableHashCode());
            WolfAbilityStatusEffect = null;
        }
    }

    public class AbilityMinions : RosterAbility<AbilityMinions>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(4);
        public static ConfigEntry<float> AbilityCooldown = Set(120f);
        public static ConfigEntry<float> InfusedAbilityCooldown = Set(60f);
        public static ConfigEntry<int> MaxSkeletons = Set(3);
        public static ConfigEntry<float> HealthAtBaseLevel = Set(50f);
        public static ConfigEntry<float> HealthAtMaxLevel = Set(400f);
        public static ConfigEntry<float> HealthCoefficient = Set(1f);
        public static ConfigEntry<float> HealthRegenerationPerSecond = Set(1f);
        public static ConfigEntry<float> DamageAtBaseLevel = Set(5f);
        public static ConfigEntry<float> DamageAtMaxLevel = Set(50f);
        public static ConfigEntry<float> DamageCoefficient = Set(1f);
        public static ConfigEntry<float> GhostDamageModifier = Set(150f);

        private readonly List<Character> _skeletons = new List<Character>();
        /// <summary>Hel's ghost, called besides the skeletons once her abilities are infused.</summary>
        public Character ghostCharacter;

        public AbilityMinions() : base(Resources.IconAbilityMinions) { }

        public int GetActiveSkeletons() => Companions.CountAlive(_skeletons);
        public int GetMaxSkeletons() => MaxSkeletons.Value;

        /// <summary>Raises skeletons up to the maximum (and the ghost when infused).</summary>
        public override void Execute()
        {
            float health = Companions.Health(Owner, HealthAtBaseLevel.Value, HealthAtMaxLevel.Value, HealthCoefficient.Value);
            _skeletons.RemoveAll(c => !Companions.Alive(c));
            while (_skeletons.Count < GetMaxSkeletons()) _skeletons.Add(Companions.Spawn("Skeleton_Friendly", health));
            if (Infused && !Companions.Alive(ghostCharacter)) ghostCharacter = Companions.Spawn("Ghost_Friendly", health);
        }

        public override void Revoke()
        {
            base.Revoke();
            Companions.Clear(_skeletons);
            Companions.Dismiss(ghostCharacter);
            ghostCharacter = null;
        }
    }

    public class AbilityNeck : RosterAbility<AbilityNeck>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(4);
        public static ConfigEntry<float> AbilityCooldown = Set(120f);
        public static ConfigEntry<float> InfusedAbilityCooldown = Set(60f);
        public static ConfigEntry<int> MaxNecks = Set(2);
        public static ConfigEntry<float> HealthAtBaseLevel = Set(50f);
        public static ConfigEntry<float> HealthAtMaxLevel = Set(300f);
        public static ConfigEntry<float> HealthRegenerationPerSecond = Set(1f);
        public static ConfigEntry<float> DamageAtBaseLevel = Set(5f);
        public static ConfigEntry<float> DamageAtMaxLevel = Set(40f);
        public static ConfigEntry<float> DamageCoefficient = Set(1f);

        private const string Following = "Following";
        private readonly List<Character> _necks = new List<Character>();

        public AbilityNeck() : base(Resources.IconAbilityNeck) { }

        public bool AnyAliveNecks() => GetActiveNecks() > 0;
        public int GetActiveNecks() => Companions.CountAlive(_necks);
        public int GetMaxNecks() => MaxNecks.Value;
        /// <summary>What the necks are doing: they follow their master (no combat here).</summary>
        public string GetCurrentActivityText() => AnyAliveNecks() ? Following : null;

        public override void Execute()
        {
            float health = Companions.Health(Owner, HealthAtBaseLevel.Value, HealthAtMaxLevel.Value);
            _necks.RemoveAll(c => !Companions.Alive(c));
            while (_necks.Count < GetMaxNecks()) _necks.Add(Companions.Spawn("Neck_Friendly", health));
        }

        public override void Revoke() { base.Revoke(); Companions.Clear(_necks); }
    }

    public class AbilityElementalGolem : RosterAbility<AbilityElementalGolem>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(4);
        public static ConfigEntry<float> AbilityCooldown = Set(120f);
        public static ConfigEntry<float> InfusedAbilityCooldown = Set(60f);
        public static ConfigEntry<float> HealthAtBaseLevel = Set(200f);
        public static ConfigEntry<float> HealthAtMaxLevel = Set(1500f);
        public static ConfigEntry<float> HealthCoefficient = Set(1f);
        public static ConfigEntry<float> HealthRegenerationPerSecond = Set(2f);
        public static ConfigEntry<float> DamageAtBaseLevel = Set(15f);
        public static ConfigEntry<float> DamageAtMaxLevel = Set(120f);
        public static ConfigEntry<float> DamageCoefficient = Set(1f);

        public Character StoneGolemCharacter;

        public AbilityElementalGolem() : base(Resources.IconAbilityStoneGolem) { }

        public override void Execute()
        {
            Companions.Dismiss(StoneGolemCharacter);
            StoneGolemCharacter = Companions.Spawn("StoneGolem_Friendly",
                Companions.Health(Owner, HealthAtBaseLevel.Value, HealthAtMaxLevel.Value, HealthCoefficient.Value));
        }

        public override void Revoke() { base.Revoke(); Companions.Dismiss(StoneGolemCharacter); StoneGolemCharacter = null; }
    }

    public class AbilitySurtling : RosterAbility<AbilitySurtling>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(4);
        public static ConfigEntry<float> AbilityCooldown = Set(120f);
        public static ConfigEntry<float> InfusedAbilityCooldown = Set(60f);
        public static ConfigEntry<int> SurtlingCount = Set(3);
        public static ConfigEntry<float> HealthAtBaseLevel = Set(40f);
        public static ConfigEntry<float> HealthAtMaxLevel = Set(300f);
        public static ConfigEntry<float> HealthCoefficient = Set(1f);
        public static ConfigEntry<float> HealthRegenerationPerSecond = Set(1f);
        public static ConfigEntry<float> DamageAtBaseLevel = Set(5f);
        public static ConfigEntry<float> DamageAtMaxLevel = Set(40f);
        public static ConfigEntry<float> DamageCoefficient = Set(1f);

        private readonly List<Character> _surtlings = new List<Character>();

        public AbilitySurtling() : base(Resources.IconAbilitySurtling) { }

        public IEnumerable<Character> SurtlingCharacters => _surtlings;

        /// <summary>A fresh pack of surtlings in place of the old one.</summary>
        public override void Execute()
        {
            Companions.Clear(_surtlings);
            float health = Companions.Health(Owner, HealthAtBaseLevel.Value, HealthAtMaxLevel.Value, HealthCoefficient.Value);
            for (int i = 0; i < SurtlingCount.Value; i++) _surtlings.Add(Companions.Spawn("Surtling_Friendly", health));
        }

        public override void Revoke() { base.Revoke(); Companions.Clear(_surtlings); }
    }

    public class AbilityElementalShield : RosterAbility<AbilityElementalShield>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(3);
        public static ConfigEntry<float> AbilityCooldown = Set(60f);
        public static ConfigEntry<float> AbilityDuration = Set(20f);
        public static ConfigEntry<float> ReducedBaseDamage = Set(5f);
        public static ConfigEntry<float> ReducedDamagePerLevel = Set(0.2f);
        public static ConfigEntry<float> InfusedReflectedDamagePerLevel = Set(0.5f);
        public static ConfigEntry<float> BonusMovementSpeed = Set(5f);
        public static ConfigEntry<float> HealthRegeneration = Set(2f);

        public class AbilityProperty { public enum Theme { FIRE, HOLY, ARCANE } public Theme AbilityTheme; }

        private const string EffectName = "SE_ElementalShield";

        public AbilityElementalShield() : base(Resources.IconAbilityHolyShield) { }

        /// <summary>Puts the shield's status effect on the owner for Duration.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Execute() => Companions.Effect(Owner, EffectName, DisplayName, Icon, Duration);

        /// <summary>The shield's live status effect on the owner.</summary>
        public bool TryGetElementalShieldStatusEffect(out StatusEffect effect)
        {
            effect = Owner != null ? Owner.GetSEMan().GetStatusEffect(EffectName.GetStableHashCode()) : null;
            return effect != null;
        }

        public override void Revoke()
        {
            base.Revoke();
            if (Owner != null) Owner.GetSEMan().RemoveStatusEffect(EffectName.GetStableHashCode());
        }
    }
}
