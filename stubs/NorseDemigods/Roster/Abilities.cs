// Stand-in for Norse Demigods' abilities (all but the companions and the elemental shield), written from
// DemigodPanel's callers; no ability has a real effect. Each class holds its settings as static
// ConfigEntry fields, bound in the section named after the class, a key per field ("AbilityCooldown" ->
// "Ability Cooldown"); the cost line and the panel's formulas read them by field name.
using System;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    /// <summary>A roster ability: binds its class's settings and gives its icon.</summary>
    public abstract class RosterAbility<TSelf> : DemigodAbility where TSelf : RosterAbility<TSelf>
    {
        protected RosterAbility(Texture2D icon = null) { Icon = icon; }

        /// <summary>Binds the field being initialized, in the section of its class.</summary>
        protected static ConfigEntry<T> Set<T>(T value, [CallerMemberName] string field = null) =>
            Configs.Bind(Words(typeof(TSelf).Name, ""), Words(field, ""), value);

        /// <summary>The eitr a cast costs, infused or not (the attack abilities').</summary>
        public int GetAbilityEitrCost(bool infused) =>
            Math.Max(0, (int)Setting("AbilityEitrCost") - (infused ? (int)Setting("InfusedAbilityEitrCostReduction") : 0));
    }

    // ---- Brokkr ----
    public class AbilityLightningTorpedo : RosterAbility<AbilityLightningTorpedo>
    {
        public static ConfigEntry<int> AbilityEitrCost = Set(20);
        public static ConfigEntry<int> InfusedAbilityEitrCostReduction = Set(10);
        public static ConfigEntry<float> AbilityCooldown = Set(2f);
        public static ConfigEntry<float> BaseDamage = Set(20f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.5f);
    }
    public class AbilityCombustion : RosterAbility<AbilityCombustion>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(5f);
        public AbilityCombustion() : base(Resources.IconAbilityDashRed) { }
    }
    public class AbilityBomb : RosterAbility<AbilityBomb>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(2);
        public static ConfigEntry<float> AbilityCooldown = Set(20f);
        public static ConfigEntry<float> BaseDamage = Set(30f);
        public static ConfigEntry<float> DamagePerLevel = Set(1f);
        public AbilityBomb() : base(Resources.IconAbilityBomb) { }
    }
    public class AbilityStoneShield : RosterAbility<AbilityStoneShield>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(3);
        public static ConfigEntry<float> AbilityCooldown = Set(60f);
        public static ConfigEntry<float> AbilityDuration = Set(20f);
        public static ConfigEntry<float> HealAmountPerSecAtBaseLevel = Set(1f);
        public static ConfigEntry<float> HealAmountPerSecAtMaxLevel = Set(5f);
        public static ConfigEntry<float> BonusMovementSpeed = Set(-10f);
        public AbilityStoneShield() : base(Resources.IconAbilityHolyShield) { }
    }
    public class AbilityNanoCube : RosterAbility<AbilityNanoCube>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(4);
        public static ConfigEntry<float> AbilityCooldown = Set(90f);
        public static ConfigEntry<float> AbilityDuration = Set(15f);
        public static ConfigEntry<float> BaseDamage = Set(10f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.3f);
        public static ConfigEntry<float> HealAmountAtBaseLevel = Set(10f);
        public static ConfigEntry<float> HealAmountAtMaxLevel = Set(50f);
        public AbilityNanoCube() : base(Resources.IconAbilityNanoCube) { }
    }

    // ---- Eir ----
    public class AbilityHolyStrike : RosterAbility<AbilityHolyStrike>
    {
        public static ConfigEntry<int> AbilityEitrCost = Set(15);
        public static ConfigEntry<int> InfusedAbilityEitrCostReduction = Set(5);
        public static ConfigEntry<float> AbilityCooldown = Set(2f);
        public static ConfigEntry<float> BaseDamage = Set(20f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.5f);
    }
    public class AbilityStagger : RosterAbility<AbilityStagger>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(5f);
        public static ConfigEntry<float> WeaponDamageModifier = Set(100f);
        public static ConfigEntry<float> InfusedDamageFraction = Set(25f);
        public AbilityStagger() : base(Resources.IconAbilityStagger) { }
        public class AbilityProperty { public enum Theme { BLUE, BROWN } public Theme AbilityTheme; }
    }
    public class AbilityHolySun : RosterAbility<AbilityHolySun>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(2);
        public static ConfigEntry<float> AbilityCooldown = Set(30f);
        public static ConfigEntry<float> AbilityDuration = Set(10f);
        public static ConfigEntry<float> BaseDamage = Set(5f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.2f);
        public static ConfigEntry<float> AoeDamageRadius = Set(5f);
        public static ConfigEntry<float> InfusedAoeDamageRadius = Set(8f);
        public AbilityHolySun() : base(Resources.IconAbilityHolySun) { }
    }
    public class AbilityHolyHeal : RosterAbility<AbilityHolyHeal>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(3);
        public static ConfigEntry<float> AbilityCooldown = Set(45f);
        public static ConfigEntry<float> HealAmountAtBaseLevel = Set(20f);
        public static ConfigEntry<float> HealAmountAtMaxLevel = Set(100f);
        public AbilityHolyHeal() : base(Resources.IconAbilityHolyHeal) { }
    }
    public class AbilityHolyConjuration : RosterAbility<AbilityHolyConjuration>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(4);
        public static ConfigEntry<float> AbilityCooldown = Set(120f);
        public static ConfigEntry<float> AbilityDuration = Set(30f);
        public AbilityHolyConjuration() : base(Resources.IconAbilityHolyConjuration) { }
    }

    // ---- Fenrir ----
    public class AbilityIceshards : RosterAbility<AbilityIceshards>
    {
        public static ConfigEntry<int> AbilityEitrCost = Set(10);
        public static ConfigEntry<int> InfusedAbilityEitrCostReduction = Set(5);
        public static ConfigEntry<float> AbilityCooldown = Set(1f);
        public static ConfigEntry<float> BaseDamage = Set(10f);
        public static ConfigEntry<float> BaseDamagePerLevel = Set(0.3f);
    }
    public class AbilitySlash : RosterAbility<AbilitySlash>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(4f);
        public static ConfigEntry<float> DamageModifierToEnemies = Set(100f);
        public static ConfigEntry<float> InfusedLifeSteal = Set(10f);
        public static ConfigEntry<float> InfusedLifeStealCap = Set(20f);
        public class AbilityProperty { public enum Theme { FIRE, FROST, LIGHTNING } public Theme AbilityTheme; }
    }
    public class AbilityEnraged : RosterAbility<AbilityEnraged>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(2);
        public static ConfigEntry<float> AbilityCooldown = Set(60f);
        public static ConfigEntry<float> AbilityDuration = Set(20f);
        public static ConfigEntry<float> InfusedAbilityDuration = Set(30f);
        public static ConfigEntry<float> AoeDamageFactor = Set(50f);
        public static ConfigEntry<float> BonusSpiritDamage = Set(10f);
        public static ConfigEntry<float> InfusedAuraDamagePerLevel = Set(0.2f);
    }
    public class AbilityFrostNova : RosterAbility<AbilityFrostNova>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(3);
        public static ConfigEntry<float> AbilityCooldown = Set(30f);
        public static ConfigEntry<float> BaseDamage = Set(25f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.8f);
        public AbilityFrostNova() : base(Resources.IconAbilityFrostNova) { }
    }
    public class AbilityHealOverTime : RosterAbility<AbilityHealOverTime>
    {
        public static ConfigEntry<float> EnergyDrainTimePeriod = Set(1f);
        public static ConfigEntry<int> AbilityEnergyRequired = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(10f);
        public static ConfigEntry<float> HealAmountPerSecAtBaseLevel = Set(2f);
        public static ConfigEntry<float> HealAmountPerSecAtMaxLevel = Set(8f);
        public class AbilityProperty { public enum Theme { BLOOD, FROST, NATURE } public Theme AbilityTheme; }
    }

    // ---- Freyja ----
    public class AbilityPoisonJavelin : RosterAbility<AbilityPoisonJavelin>
    {
        public static ConfigEntry<int> AbilityEitrCost = Set(15);
        public static ConfigEntry<int> InfusedAbilityEitrCostReduction = Set(5);
        public static ConfigEntry<float> AbilityCooldown = Set(2f);
        public static ConfigEntry<float> BaseDamage = Set(15f);
        public static ConfigEntry<float> BaseDamagePerLevel = Set(0.5f);
    }
    public class AbilityDash : RosterAbility<AbilityDash>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(8f);
        public static ConfigEntry<float> TeleportRangeAtBaseLevel = Set(10f);
        public static ConfigEntry<float> TeleportRangeAtMaxLevel = Set(30f);
        public static ConfigEntry<float> HitEnemiesBaseDamage = Set(10f);
        public static ConfigEntry<float> HitEnemiesDamagePerLevel = Set(0.5f);
        public class AbilityProperty { public enum Theme { LIGHTNING, NATURE } public Theme AbilityTheme; }
    }
    public class AbilityPoisonCloud : RosterAbility<AbilityPoisonCloud>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(3);
        public static ConfigEntry<float> AbilityCooldown = Set(45f);
        public static ConfigEntry<float> AbilityDuration = Set(10f);
        public static ConfigEntry<float> BaseDamage = Set(5f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.2f);
        public static ConfigEntry<float> DeathsquitoBaseDamage = Set(10f);
        public static ConfigEntry<float> DeathsquitoDamagePerLevel = Set(0.3f);
        public static ConfigEntry<int> DeathsquitoSpawnCount = Set(2);
        public static ConfigEntry<int> InfusedDeathsquitoSpawnCount = Set(4);
        public AbilityPoisonCloud() : base(Resources.IconAbilityPoisonCloud) { }
    }
    public class AbilityNatureWisp : RosterAbility<AbilityNatureWisp>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(3);
        public static ConfigEntry<float> AbilityCooldown = Set(90f);
        public static ConfigEntry<float> AbilityDuration = Set(60f);
        public static ConfigEntry<float> CultivatingSpeedBase = Set(10f);
        public static ConfigEntry<float> CultivatingSpeedPerLevel = Set(0.5f);
        public static ConfigEntry<float> GatheringTimeAtBaseLevel = Set(10f);
        public static ConfigEntry<float> GatheringTimeAtMaxLevel = Set(3f);
        public AbilityNatureWisp() : base(Resources.IconAbilityNatureWisp) { }
    }

    // ---- Hel ----
    public class AbilityAcidBolt : RosterAbility<AbilityAcidBolt>
    {
        public static ConfigEntry<int> AbilityEitrCost = Set(15);
        public static ConfigEntry<int> InfusedAbilityEitrCostReduction = Set(5);
        public static ConfigEntry<float> AbilityCooldown = Set(2f);
        public static ConfigEntry<float> BaseDamage = Set(15f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.5f);
        public static ConfigEntry<float> DamagePoisonFraction = Set(50f);
    }
    public class AbilityMeteor : RosterAbility<AbilityMeteor>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(2);
        public static ConfigEntry<int> AbilityEitrCost = Set(30);
        public static ConfigEntry<int> InfusedAbilityEitrCostReduction = Set(10);
        public static ConfigEntry<float> AbilityCooldown = Set(20f);
        public static ConfigEntry<float> BaseDamage = Set(40f);
        public static ConfigEntry<float> DamagePerLevel = Set(1f);
        public AbilityMeteor() : base(Resources.IconAbilityMeteor) { }
    }
    public class AbilityDecayAura : RosterAbility<AbilityDecayAura>
    {
        public static ConfigEntry<float> EnergyDrainTimePeriod = Set(2f);
        public static ConfigEntry<int> AbilityEnergyRequired = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(10f);
        public static ConfigEntry<float> AoeDamageBase = Set(5f);
        public static ConfigEntry<float> AoeDamagePerLevel = Set(0.2f);
        public static ConfigEntry<float> HealingCap = Set(50f);
        public static ConfigEntry<float> HealingToDamageRatio = Set(25f);
    }
    public class AbilitySacrifice : RosterAbility<AbilitySacrifice>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(2);
        public static ConfigEntry<float> AbilityCooldown = Set(30f);
        public static ConfigEntry<float> HealthPointsPerMinion = Set(25f);
        public static ConfigEntry<float> InfusedDamagePerLevel = Set(1f);
        public AbilitySacrifice() : base(Resources.IconAbilitySacrifice) { }
    }

    // ---- Hraesvelgr ----
    public class AbilityCleave : RosterAbility<AbilityCleave>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(4f);
        public static ConfigEntry<float> DamageModifier = Set(120f);
        public static ConfigEntry<float> InfusedDamagePerLevel = Set(0.5f);
        public AbilityCleave() : base(Resources.IconAbilityCleave) { }
    }
    public class AbilityWhirlwind : RosterAbility<AbilityWhirlwind>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(6f);
        public static ConfigEntry<float> DamageModifier = Set(80f);
        public static ConfigEntry<float> InfusedDamagePerLevel = Set(0.5f);
        public AbilityWhirlwind() : base(Resources.IconAbilityWhirlwind) { }
    }
    public class AbilitySoar : RosterAbility<AbilitySoar>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(10f);
        public static ConfigEntry<float> AbilityDuration = Set(5f);
        public AbilitySoar() : base(Resources.IconAbilitySoar) { }
    }
    public class AbilityTelekinesis : RosterAbility<AbilityTelekinesis>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(2);
        public static ConfigEntry<float> AbilityCooldown = Set(20f);
        public static ConfigEntry<float> AbilityDuration = Set(5f);
        public AbilityTelekinesis() : base(Resources.IconAbilityTelekinesis) { }
    }
    public class AbilityVortex : RosterAbility<AbilityVortex>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(3);
        public static ConfigEntry<float> AbilityCooldown = Set(45f);
        public static ConfigEntry<float> AbilityDuration = Set(6f);
        public static ConfigEntry<float> ExplosionBaseDamage = Set(20f);
        public static ConfigEntry<float> ExplosionDamagePerLevel = Set(0.5f);
        public AbilityVortex() : base(Resources.IconAbilityVortex) { }
    }
    public class AbilityEnergyWisp : RosterAbility<AbilityEnergyWisp>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(4);
        public static ConfigEntry<float> AbilityCooldown = Set(120f);
        public static ConfigEntry<float> AbilityDuration = Set(60f);
        public static ConfigEntry<float> BaseDamage = Set(5f);
        public static ConfigEntry<float> BaseDamagePerLevel = Set(0.2f);
        public static ConfigEntry<float> HealAmountPerSecAtBaseLevel = Set(1f);
        public static ConfigEntry<float> HealAmountPerSecAtMaxLevel = Set(4f);
        public AbilityEnergyWisp() : base(Resources.IconAbilityEnergyWisp) { }
    }
    public class AbilityWindShield : RosterAbility<AbilityWindShield>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(3);
        public static ConfigEntry<float> AbilityCooldown = Set(60f);
        public static ConfigEntry<float> AbilityDuration = Set(20f);
        public static ConfigEntry<float> HealAmountAtBaseLevel = Set(20f);
        public static ConfigEntry<float> HealAmountAtMaxLevel = Set(80f);
        public AbilityWindShield() : base(Resources.IconAbilityWindShield) { }
    }

    // ---- Kvasir ----
    public class AbilityBloodSlash : RosterAbility<AbilityBloodSlash>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(4f);
        public static ConfigEntry<float> BaseDamage = Set(15f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.5f);
        public static ConfigEntry<float> InfusedSpiritDamage = Set(10f);
        public AbilityBloodSlash() : base(Resources.IconAbilitySharpSlash) { }
    }
    public class AbilityWarp : RosterAbility<AbilityWarp>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(10f);
        public static ConfigEntry<float> TeleportRangeAtBaseLevel = Set(10f);
        public static ConfigEntry<float> TeleportRangeAtMaxLevel = Set(25f);
        public AbilityWarp() : base(Resources.IconAbilityWarp) { }
    }
    public class AbilityDarkAura : RosterAbility<AbilityDarkAura>
    {
        public static ConfigEntry<float> EnergyDrainTimePeriod = Set(2f);
        public static ConfigEntry<int> AbilityEnergyRequired = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(10f);
        public static ConfigEntry<float> BonusMovementSpeed = Set(15f);
        public AbilityDarkAura() : base(Resources.IconAbilityDarkAura) { }
    }
    public class AbilityCharm : RosterAbility<AbilityCharm>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(3);
        public static ConfigEntry<float> AbilityCooldown = Set(60f);
        public static ConfigEntry<float> CharmDurationAtBaseLevel = Set(30f);
        public static ConfigEntry<float> CharmDurationAtMaxLevel = Set(300f);
        public static ConfigEntry<float> HealthLimitPerLevel = Set(10f);
        public static ConfigEntry<float> TameChance = Set(25f);
        public static ConfigEntry<float> TameChanceWhenTaming = Set(25f);
        public AbilityCharm() : base(Resources.IconAbilityCharm) { }

        /// <summary>Infused, charming costs no energy.</summary>
        public override int EnergyCost => Infused ? 0 : base.EnergyCost;
    }

    // ---- Njord ----
    public class AbilityLightningBolt : RosterAbility<AbilityLightningBolt>
    {
        public static ConfigEntry<int> AbilityEitrCost = Set(15);
        public static ConfigEntry<int> InfusedAbilityEitrCostReduction = Set(5);
        public static ConfigEntry<float> AbilityCooldown = Set(2f);
        public static ConfigEntry<float> BaseDamage = Set(20f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.5f);
    }
    public class AbilityCrush : RosterAbility<AbilityCrush>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(6f);
        public static ConfigEntry<float> InfusedDamagePerLevel = Set(0.5f);
        public class AbilityProperty { public enum Theme { FIRE, LIGHTNING } public Theme AbilityTheme; }
    }
    public class AbilityWaterSphere : RosterAbility<AbilityWaterSphere>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(2);
        public static ConfigEntry<float> AbilityCooldown = Set(20f);
        public static ConfigEntry<float> AbilityDuration = Set(15f);
        public static ConfigEntry<float> BaseDamage = Set(10f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.3f);
        public static ConfigEntry<int> SphereCount = Set(3);
        public static ConfigEntry<int> InfusedSphereCount = Set(5);
        public AbilityWaterSphere() : base(Resources.IconWaterSphere) { }
    }
    public class AbilityTornado : RosterAbility<AbilityTornado>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(3);
        public static ConfigEntry<float> AbilityCooldown = Set(45f);
        public static ConfigEntry<float> AbilityDuration = Set(10f);
        public static ConfigEntry<float> BaseDamage = Set(10f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.3f);
        public AbilityTornado() : base(Resources.IconAbilityTornado) { }
    }
    public class AbilityRestoration : RosterAbility<AbilityRestoration>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(4);
        public static ConfigEntry<float> AbilityCooldown = Set(120f);
        public static ConfigEntry<float> InfusedAbilityCooldown = Set(60f);
        public static ConfigEntry<float> AbilityDuration = Set(10f);
        public static ConfigEntry<float> HealthRestoredPerSecondBase = Set(2f);
        public static ConfigEntry<float> HealthRestoredPerSecondPerLevel = Set(0.1f);
        public static ConfigEntry<float> EnergyBlastDamageBase = Set(20f);
        public static ConfigEntry<float> EnergyBlastDamagePerLevel = Set(0.5f);
        public static ConfigEntry<float> EnergyBlastBonusDamagePerPoint = Set(2f);
        public class AbilityProperty { public enum Theme { LIGHTNING, ARCANE, WATER } public Theme AbilityTheme; }
    }

    // ---- Surtr ----
    public class AbilityFireball : RosterAbility<AbilityFireball>
    {
        public static ConfigEntry<int> AbilityEitrCost = Set(15);
        public static ConfigEntry<int> InfusedAbilityEitrCostReduction = Set(5);
        public static ConfigEntry<float> AbilityCooldown = Set(2f);
        public static ConfigEntry<float> BaseDamage = Set(20f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.5f);
    }
    public class AbilityBurningGround : RosterAbility<AbilityBurningGround>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(2);
        public static ConfigEntry<float> AbilityCooldown = Set(30f);
        public static ConfigEntry<float> AbilityDuration = Set(10f);
        public static ConfigEntry<float> BaseDamage = Set(5f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.2f);
        public static ConfigEntry<float> InfusedDamagePerLevel = Set(0.5f);
        public AbilityBurningGround() : base(Resources.IconAbilityBurningGround) { }
    }
    public class AbilityDrainBlood : RosterAbility<AbilityDrainBlood>
    {
        public static ConfigEntry<float> EnergyDrainTimePeriod = Set(1f);
        public static ConfigEntry<int> AbilityEnergyRequired = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(10f);
        public static ConfigEntry<float> HealthPointsPerEnergyPoint = Set(10f);
        public static ConfigEntry<float> MinHealthBeforeAbilityStops = Set(20f);
        public AbilityDrainBlood() : base(Resources.IconAbilitySacrifice) { }
    }

    // ---- Thor ----
    public class AbilityLightningStrike : RosterAbility<AbilityLightningStrike>
    {
        public static ConfigEntry<int> AbilityEitrCost = Set(10);
        public static ConfigEntry<int> InfusedAbilityEitrCostReduction = Set(5);
        public static ConfigEntry<float> AbilityCooldown = Set(1f);
        public static ConfigEntry<float> BaseDamage = Set(15f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.5f);
    }
    public class AbilityLightningAura : RosterAbility<AbilityLightningAura>
    {
        public static ConfigEntry<float> EnergyDrainTimePeriod = Set(2f);
        public static ConfigEntry<int> AbilityEnergyRequired = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(10f);
        public static ConfigEntry<float> BonusMovementSpeed = Set(10f);
        public static ConfigEntry<float> BonusAttackSpeedH1 = Set(10f);
        public static ConfigEntry<float> BonusAttackSpeedH2 = Set(5f);
    }
    public class AbilityLightningStorm : RosterAbility<AbilityLightningStorm>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(4);
        public static ConfigEntry<float> AbilityCooldown = Set(90f);
        public static ConfigEntry<float> AbilityDuration = Set(10f);
        public static ConfigEntry<float> LightningStrikeDamageBase = Set(10f);
        public static ConfigEntry<float> LightningStrikeDamagePerLevel = Set(0.5f);
        public static ConfigEntry<float> LightningStrikesPerSecond = Set(2f);
        public AbilityLightningStorm() : base(Resources.IconAbilityLightningStorm) { }
    }

    // ---- Ullr ----
    public class AbilityInfusedArrow : RosterAbility<AbilityInfusedArrow>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(5f);
        public static ConfigEntry<float> BonusBaseDamage = Set(10f);
        public static ConfigEntry<float> BonusDamagePerLevel = Set(0.5f);
        public static ConfigEntry<float> AoeDamageFactor = Set(50f);
        public static ConfigEntry<float> InfusedAoeDamageFactor = Set(75f);
        public AbilityInfusedArrow() : base(Resources.IconAbilityInfusedArrow) { }
    }
    public class AbilityBlast : RosterAbility<AbilityBlast>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(2);
        public static ConfigEntry<float> AbilityCooldown = Set(15f);
        public static ConfigEntry<float> BaseDamage = Set(25f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.8f);
        public AbilityBlast() : base(Resources.IconAbilityBlast) { }
    }
    public class AbilitySenseCreatures : RosterAbility<AbilitySenseCreatures>
    {
        public static ConfigEntry<float> EnergyDrainTimePeriod = Set(3f);
        public static ConfigEntry<int> AbilityEnergyRequired = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(10f);
        public AbilitySenseCreatures() : base(Resources.IconAbilitySenseCreatures) { }
    }

    // ---- Saiyan ----
    public class AbilityArcaneBolt : RosterAbility<AbilityArcaneBolt>
    {
        public static ConfigEntry<int> AbilityEitrCost = Set(15);
        public static ConfigEntry<int> InfusedAbilityEitrCostReduction = Set(5);
        public static ConfigEntry<float> AbilityCooldown = Set(2f);
        public static ConfigEntry<float> BaseDamage = Set(20f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.5f);
    }
    public class AbilityBlink : RosterAbility<AbilityBlink>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(1);
        public static ConfigEntry<float> AbilityCooldown = Set(8f);
        public static ConfigEntry<float> BaseDamage = Set(10f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.3f);
        public AbilityBlink() : base(Resources.IconAbilityDashPurple) { }
    }
    public class AbilitySharpMist : RosterAbility<AbilitySharpMist>
    {
        public static ConfigEntry<int> AbilityEnergyCost = Set(3);
        public static ConfigEntry<float> AbilityCooldown = Set(45f);
        public static ConfigEntry<float> AbilityDuration = Set(10f);
        public static ConfigEntry<float> BaseDamage = Set(5f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.2f);
        public class AbilityProperty { public enum Theme { ARCANE, LIGHTNING, NATURE } public Theme AbilityTheme; }
    }

    // ---- every god, while teleporting is enabled ----
    public class AbilityTeleport : RosterAbility<AbilityTeleport>
    {
        public static ConfigEntry<bool> EnableTeleport = Set(true);
        public static ConfigEntry<int> AbilityEnergyCost = Set(2);
        public static ConfigEntry<float> AbilityCooldown = Set(300f);
        public AbilityTeleport() : base(Resources.IconAbilityTeleport) { }
    }
}
