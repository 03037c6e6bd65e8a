using System;
using System.Collections.Generic;

namespace DemigodPanel.Logic
{
    /// <summary>
    /// Which reader reads a NorseDemigods modifier. An unlisted id stays <see cref="None"/> rather than
    /// being guessed.
    /// </summary>
    [Flags]
    public enum ModKind : ushort
    {
        /// <summary>
        /// The zero value is what Of returns for null and unlisted ids, and what an override uses
        /// to take an id off the generated map.
        /// </summary>
        None = 0,
        /// <summary>
        /// Each kind is a distinct bit so kinds can be combined, but every entry in both maps holds
        /// exactly one.
        /// </summary>
        Damage = 1 << 0,
        DamageSum = 1 << 1,
        Resist = 1 << 2,
        Knockback = 1 << 3,
        Backstab = 1 << 4,
        Effect = 1 << 5,
        Attribute = 1 << 6,
        Category = 1 << 7,
        Global = 1 << 8,
        Absorb = 1 << 9,
        SpellDamage = 1 << 10,
    }

    /// <summary>
    /// Unit a modifier value prints in.
    /// </summary>
    public enum Unit
    {
        /// <summary>
        /// The order here is not relied on by the parser; ParseUnit maps each suffix by name.
        /// </summary>
        Number,
        Plus,
        Percent,
        PlusPercent,
        Seconds,
        Meters,
        Hp,
        HpPerSecond,
        Times,
    }

    /// <summary>
    /// The NorseDemigods modifier-id → reader map (generated once).
    /// </summary>
    public static class ModifierTable
    {
        /// <summary>
        /// The version the generated map was taken from; ids added or renamed after it fall through
        /// to None.
        /// </summary>
        public const string NdVersion = "1.8.0";

        /// <summary>
        /// Looks an id up in the corrections first, then the generated map. Null and unknown ids
        /// give None rather than a guess, so callers must treat None as "no reader", never as an
        /// error.
        /// </summary>
        public static ModKind Of(string id)
        {
            // Dictionary lookup throws on a null key, so null is turned away before either
            // TryGetValue.
            if (id == null) return ModKind.None;
            // An override set to None still returns here, which is how an id is removed from the
            // generated map without editing it.
            if (Overrides.TryGetValue(id, out ModKind k)) return k;
            // Only reached when no override exists; k was overwritten by the failed lookup above,
            // so it is reused safely.
            if (FromNd.TryGetValue(id, out k)) return k;
            // Both maps missed: the id is unknown to this table.
            return ModKind.None;
        }

        /// <summary>The generated key → kind map.</summary>
        public static IReadOnlyDictionary<string, ModKind> Generated => FromNd;

        // Corrections over the generated map. Of() checks them before the generated map, which loses
        // on conflict.
        public static readonly IReadOnlyDictionary<string, ModKind> Overrides = new Dictionary<string, ModKind>
        {
            { "AbilityElementalGolem.DamageAtBaseLevel", ModKind.Backstab },
            { "AbilityElementalGolem.DamageAtMaxLevel", ModKind.Backstab },
            { "AbilityElementalGolem.HealthAtBaseLevel", ModKind.Effect },
            { "AbilityElementalGolem.HealthAtMaxLevel", ModKind.Effect },
            { "AbilityElementalGolem.HealthRegenerationPerSecond", ModKind.Resist },
            { "AbilitySurtling.DamageAtBaseLevel", ModKind.Backstab },
            { "AbilitySurtling.DamageAtMaxLevel", ModKind.Backstab },
            { "AbilitySurtling.HealthAtBaseLevel", ModKind.Effect },
            { "AbilitySurtling.HealthAtMaxLevel", ModKind.Effect },
            { "AbilitySurtling.HealthRegenerationPerSecond", ModKind.Resist },
            { "AbilityMinions.HealthRegenerationPerSecond", ModKind.Resist },
            { "AbilityPoisonCloud.DeathsquitoBaseDamage", ModKind.Backstab },
            { "AbilityPoisonCloud.DeathsquitoDamagePerLevel", ModKind.Backstab },
            { "AbilityNeck.HealthAtBaseLevel", ModKind.Effect },
            { "AbilityNeck.HealthAtMaxLevel", ModKind.Effect },
            { "AbilityNeck.HealthRegenerationPerSecond", ModKind.Resist },
            { "AbilityWolf.DamageAtBaseLevel", ModKind.Backstab },
            { "AbilityWolf.DamageAtMaxLevel", ModKind.Backstab },
            { "AbilityWolf.HealthCoefficient", ModKind.None },
            { "AbilityWolf.BonusHealthPerStar", ModKind.None },
            { "AbilityWolf.HealthRegFractionInCombat", ModKind.None },
            { "AttributeTitanArms.PunchDamagePerLevelMultiplier", ModKind.None },
            { "AttributeGourmand.HealthRegenerationModifier", ModKind.SpellDamage },
            { "AttributeSneaky.BackstabBonusModifier", ModKind.Absorb },
        };

        // Generated once from NorseDemigods 1.8.0.
        private static readonly Dictionary<string, ModKind> FromNd = new Dictionary<string, ModKind>
        {
            { "AbilityAcidBolt.BaseDamage", ModKind.DamageSum },
            { "AbilityAcidBolt.DamagePerLevel", ModKind.DamageSum },
            { "AbilityAcidBolt.DamagePoisonFraction", ModKind.Damage },
            { "AbilityArcaneBolt.BaseDamage", ModKind.DamageSum },
            { "AbilityArcaneBolt.DamagePerLevel", ModKind.DamageSum },
            { "AbilityBlast.BaseDamage", ModKind.DamageSum },
            { "AbilityBlast.DamagePerLevel", ModKind.DamageSum },
            { "AbilityBlink.BaseDamage", ModKind.DamageSum },
            { "AbilityBlink.DamagePerLevel", ModKind.DamageSum },
            { "AbilityBloodSlash.BaseDamage", ModKind.DamageSum },
            { "AbilityBloodSlash.DamagePerLevel", ModKind.DamageSum },
            { "AbilityBloodSlash.InfusedSpiritDamage", ModKind.Damage },
            { "AbilityBomb.BaseDamage", ModKind.DamageSum },
            { "AbilityBomb.DamagePerLevel", ModKind.DamageSum },
            { "AbilityBurningGround.BaseDamage", ModKind.DamageSum },
            { "AbilityBurningGround.DamagePerLevel", ModKind.DamageSum },
            { "AbilityBurningGround.InfusedDamagePerLevel", ModKind.DamageSum },
            { "AbilityCleave.DamageModifier", ModKind.Damage },
            { "AbilityCleave.InfusedDamagePerLevel", ModKind.DamageSum },
            { "AbilityCrush.InfusedDamagePerLevel", ModKind.DamageSum },
            { "AbilityDarkAura.BonusMovementSpeed", ModKind.Global },
            { "AbilityDash.HitEnemiesBaseDamage", ModKind.DamageSum },
            { "AbilityDash.HitEnemiesDamagePerLevel", ModKind.DamageSum },
            { "AbilityDecayAura.AoeDamageBase", ModKind.DamageSum },
            { "AbilityDecayAura.AoeDamagePerLevel", ModKind.DamageSum },
            { "AbilityDecayAura.HealingCap", ModKind.Resist },
            { "AbilityDecayAura.HealingToDamageRatio", ModKind.Resist },
            { "AbilityElementalShield.BonusMovementSpeed", ModKind.Global },
            { "AbilityElementalShield.HealthRegeneration", ModKind.Knockback },
            { "AbilityElementalShield.InfusedReflectedDamagePerLevel", ModKind.DamageSum },
            { "AbilityEnergyWisp.BaseDamage", ModKind.DamageSum },
            { "AbilityEnergyWisp.BaseDamagePerLevel", ModKind.DamageSum },
            { "AbilityEnergyWisp.HealAmountPerSecAtBaseLevel", ModKind.Knockback },
            { "AbilityEnergyWisp.HealAmountPerSecAtMaxLevel", ModKind.Knockback },
            { "AbilityEnraged.AoeDamageFactor", ModKind.Damage },
            { "AbilityEnraged.BonusSpiritDamage", ModKind.Damage },
            { "AbilityEnraged.InfusedAuraDamagePerLevel", ModKind.DamageSum },
            { "AbilityFireball.BaseDamage", ModKind.DamageSum },
            { "AbilityFireball.DamagePerLevel", ModKind.DamageSum },
            { "AbilityFrostNova.BaseDamage", ModKind.DamageSum },
            { "AbilityFrostNova.DamagePerLevel", ModKind.DamageSum },
            { "AbilityHealOverTime.HealAmountPerSecAtBaseLevel", ModKind.Knockback },
            { "AbilityHealOverTime.HealAmountPerSecAtMaxLevel", ModKind.Knockback },
            { "AbilityHolyHeal.HealAmountAtBaseLevel", ModKind.Knockback },
            { "AbilityHolyHeal.HealAmountAtMaxLevel", ModKind.Knockback },
            { "AbilityHolyStrike.BaseDamage", ModKind.DamageSum },
            { "AbilityHolyStrike.DamagePerLevel", ModKind.DamageSum },
            { "AbilityHolySun.BaseDamage", ModKind.DamageSum },
            { "AbilityHolySun.DamagePerLevel", ModKind.DamageSum },
            { "AbilityIceshards.BaseDamage", ModKind.DamageSum },
            { "AbilityIceshards.BaseDamagePerLevel", ModKind.DamageSum },
            { "AbilityInfusedArrow.AoeDamageFactor", ModKind.Damage },
            { "AbilityInfusedArrow.BonusBaseDamage", ModKind.DamageSum },
            { "AbilityInfusedArrow.BonusDamagePerLevel", ModKind.DamageSum },
            { "AbilityInfusedArrow.InfusedAoeDamageFactor", ModKind.Damage },
            { "AbilityLightningAura.BonusAttackSpeedH1", ModKind.Attribute },
            { "AbilityLightningAura.BonusAttackSpeedH2", ModKind.Attribute },
            { "AbilityLightningAura.BonusMovementSpeed", ModKind.Global },
            { "AbilityLightningBolt.BaseDamage", ModKind.DamageSum },
            { "AbilityLightningBolt.DamagePerLevel", ModKind.DamageSum },
            { "AbilityLightningStorm.LightningStrikeDamageBase", ModKind.DamageSum },
            { "AbilityLightningStorm.LightningStrikeDamagePerLevel", ModKind.DamageSum },
            { "AbilityLightningStrike.BaseDamage", ModKind.DamageSum },
            { "AbilityLightningStrike.DamagePerLevel", ModKind.DamageSum },
            { "AbilityLightningTorpedo.BaseDamage", ModKind.DamageSum },
            { "AbilityLightningTorpedo.DamagePerLevel", ModKind.DamageSum },
            { "AbilityMeteor.BaseDamage", ModKind.DamageSum },
            { "AbilityMeteor.DamagePerLevel", ModKind.DamageSum },
            { "AbilityMinions.DamageAtBaseLevel", ModKind.Backstab },
            { "AbilityMinions.DamageAtMaxLevel", ModKind.Backstab },
            { "AbilityMinions.HealthAtBaseLevel", ModKind.Effect },
            { "AbilityMinions.HealthAtMaxLevel", ModKind.Effect },
            { "AbilityNanoCube.BaseDamage", ModKind.DamageSum },
            { "AbilityNanoCube.DamagePerLevel", ModKind.DamageSum },
            { "AbilityNanoCube.HealAmountAtBaseLevel", ModKind.Knockback },
            { "AbilityNanoCube.HealAmountAtMaxLevel", ModKind.Knockback },
            { "AbilityPoisonCloud.BaseDamage", ModKind.DamageSum },
            { "AbilityPoisonCloud.DamagePerLevel", ModKind.DamageSum },
            { "AbilityPoisonJavelin.BaseDamage", ModKind.DamageSum },
            { "AbilityPoisonJavelin.BaseDamagePerLevel", ModKind.DamageSum },
            { "AbilityRestoration.EnergyBlastBonusDamagePerPoint", ModKind.DamageSum },
            { "AbilityRestoration.EnergyBlastDamageBase", ModKind.DamageSum },
            { "AbilityRestoration.EnergyBlastDamagePerLevel", ModKind.DamageSum },
            { "AbilityRestoration.HealthRestoredPerSecondBase", ModKind.Knockback },
            { "AbilityRestoration.HealthRestoredPerSecondPerLevel", ModKind.Knockback },
            { "AbilitySacrifice.HealthPointsPerMinion", ModKind.Knockback },
            { "AbilitySacrifice.InfusedDamagePerLevel", ModKind.DamageSum },
            { "AbilitySharpMist.BaseDamage", ModKind.DamageSum },
            { "AbilitySharpMist.DamagePerLevel", ModKind.DamageSum },
            { "AbilitySlash.DamageModifierToEnemies", ModKind.Damage },
            { "AbilitySlash.InfusedLifeSteal", ModKind.Resist },
            { "AbilitySlash.InfusedLifeStealCap", ModKind.Resist },
            { "AbilityStagger.InfusedDamageFraction", ModKind.Damage },
            { "AbilityStagger.WeaponDamageModifier", ModKind.Damage },
            { "AbilityStoneShield.BonusMovementSpeed", ModKind.Global },
            { "AbilityStoneShield.HealAmountPerSecAtBaseLevel", ModKind.Knockback },
            { "AbilityStoneShield.HealAmountPerSecAtMaxLevel", ModKind.Knockback },
            { "AbilityTornado.BaseDamage", ModKind.DamageSum },
            { "AbilityTornado.DamagePerLevel", ModKind.DamageSum },
            { "AbilityVortex.ExplosionBaseDamage", ModKind.DamageSum },
            { "AbilityVortex.ExplosionDamagePerLevel", ModKind.DamageSum },
            { "AbilityWaterSphere.BaseDamage", ModKind.DamageSum },
            { "AbilityWaterSphere.DamagePerLevel", ModKind.DamageSum },
            { "AbilityWhirlwind.DamageModifier", ModKind.Damage },
            { "AbilityWhirlwind.InfusedDamagePerLevel", ModKind.DamageSum },
            { "AbilityWindShield.HealAmountAtBaseLevel", ModKind.Knockback },
            { "AbilityWindShield.HealAmountAtMaxLevel", ModKind.Knockback },
            { "AbilityWolf.BonusHealthPerStar", ModKind.Effect },
            { "AbilityWolf.HealthAtBaseLevel", ModKind.Effect },
            { "AbilityWolf.HealthAtMaxLevel", ModKind.Effect },
            { "AbilityWolf.HealthCoefficient", ModKind.Effect },
            { "AbilityWolf.HealthRegEveryFiveSeconds", ModKind.Resist },
            { "AbilityWolf.HealthRegFractionInCombat", ModKind.Resist },
            { "AbilityWolf.InfusedDamageReflected", ModKind.Damage },
            { "AttributeAquaticBody.AoeDamageFactor", ModKind.Damage },
            { "AttributeAquaticBody.BonusDamageArrows", ModKind.Damage },
            { "AttributeAquaticBody.BonusDamageMeleeWeapons", ModKind.Damage },
            { "AttributeAquaticBody.BonusDamageSpecializedWeapons", ModKind.Damage },
            { "AttributeBearStrength.BonusMeleeDamageOnFullEnergy", ModKind.Damage },
            { "AttributeBloodyArcher.BonusDamageArrows", ModKind.Damage },
            { "AttributeBloodyArcher.BonusDamagePerEitr", ModKind.DamageSum },
            { "AttributeBoilingBlood.HealthRegenerationWhileSitting", ModKind.Resist },
            { "AttributeCelestialBody.AoeDamageFactor", ModKind.Damage },
            { "AttributeCelestialBody.BonusDamageMeleeWeapons", ModKind.Damage },
            { "AttributeCelestialBody.BonusDamageSpecializedWeapons", ModKind.Damage },
            { "AttributeCelestialBody.HealingCap", ModKind.Resist },
            { "AttributeCelestialBody.HealingToDamageRatio", ModKind.Resist },
            { "AttributeColdBlood.HealthRegenerationCap", ModKind.Resist },
            { "AttributeColdBlood.HealthRegenerationFromFireDmg", ModKind.Resist },
            { "AttributeEagleAgility.BonusAttackSpeedPolearms", ModKind.Attribute },
            { "AttributeEagleAgility.BonusAttackSpeedSwordsH1", ModKind.Attribute },
            { "AttributeEagleAgility.BonusAttackSpeedSwordsH2", ModKind.Attribute },
            { "AttributeEagleAgility.BonusMovementSpeed", ModKind.Global },
            { "AttributeEaglePrecision.AoeDamageFactor", ModKind.Damage },
            { "AttributeEaglePrecision.BonusDamageArrows", ModKind.Damage },
            { "AttributeEaglePrecision.BonusDamageMeleeWeapons", ModKind.Damage },
            { "AttributeFlameBody.AoeDamageFactor", ModKind.Damage },
            { "AttributeFlameBody.BonusDamageArrows", ModKind.Damage },
            { "AttributeFlameBody.BonusDamageMeleeWeapons", ModKind.Damage },
            { "AttributeFlameBody.BonusDamageSpecializedWeapons", ModKind.Damage },
            { "AttributeFoxLegs.BonusJumpForce", ModKind.Category },
            { "AttributeFoxLegs.BonusMovementSpeed", ModKind.Global },
            { "AttributeFrostBody.BonusFrostDamageArrows", ModKind.Damage },
            { "AttributeFrostBody.BonusFrostDamageShards", ModKind.Damage },
            { "AttributeGourmand.HealthRegenerationModifier", ModKind.Resist },
            { "AttributeHareLegs.BonusJumpForce", ModKind.Category },
            { "AttributeHareLegs.BonusMovementSpeed", ModKind.Global },
            { "AttributeHolyBody.AoeDamageFactor", ModKind.Damage },
            { "AttributeHolyBody.BonusDamageArrows", ModKind.Damage },
            { "AttributeHolyBody.BonusDamageMeleeWeapons", ModKind.Damage },
            { "AttributeHolyBody.BonusDamageSpecializedWeapons", ModKind.Damage },
            { "AttributeHunter.BonusDamageArrows", ModKind.Damage },
            { "AttributeHunter.BonusDamageSpears", ModKind.Damage },
            { "AttributeInfusedHardAntlers.AttackSpeedIncreasePerLevel", ModKind.Attribute },
            { "AttributeLumberjack.BonusAttackSpeedAxes", ModKind.Attribute },
            { "AttributePhantomShroud.BonusMovementSpeed", ModKind.Global },
            { "AttributePiercingInstincts.BonusDamageClaws", ModKind.Damage },
            { "AttributePiercingInstincts.BonusDamageKnives", ModKind.Damage },
            { "AttributePurity.BonusDamageSpirit", ModKind.Damage },
            { "AttributeRaider.BonusAttackSpeedPolearms", ModKind.Attribute },
            { "AttributeRaider.BonusAttackSpeedTwoHandedClubs", ModKind.Attribute },
            { "AttributeRegenerativeFlesh.SlashDamageHealingCap", ModKind.Resist },
            { "AttributeSaiyanBody.AoeDamageFactor", ModKind.Damage },
            { "AttributeSaiyanBody.BaseHealthRegen", ModKind.Knockback },
            { "AttributeSaiyanBody.BaseHealthRegenPerLevel", ModKind.Knockback },
            { "AttributeSneaky.BackstabBonusModifier", ModKind.Damage },
            { "AttributeSneaky.BonusDamageKnives", ModKind.Damage },
            { "AttributeSoulReaper.BaseDamage", ModKind.DamageSum },
            { "AttributeSoulReaper.DamagePerLevel", ModKind.DamageSum },
            { "AttributeStaticBody.AoeDamageFactor", ModKind.Damage },
            { "AttributeStaticBody.BonusDamageArrows", ModKind.Damage },
            { "AttributeStaticBody.BonusDamageAxes", ModKind.Damage },
            { "AttributeStaticBody.BonusDamageClubsH1", ModKind.Damage },
            { "AttributeStaticBody.BonusDamageClubsH2", ModKind.Damage },
            { "AttributeStaticBody.BonusDamageHimminafl", ModKind.Damage },
            { "AttributeStaticBody.BonusDamageMeleeWeapons", ModKind.Damage },
            { "AttributeStaticBody.DamageReflectedPerLevel", ModKind.DamageSum },
            { "AttributeSturdyLegs.BonusJumpForce", ModKind.Category },
            { "AttributeSturdyLegs.BonusMovementSpeed", ModKind.Global },
            { "AttributeThirsty.HealthRegenerationOnKill", ModKind.Resist },
            { "AttributeThornBody.AoeDamageFactor", ModKind.Damage },
            { "AttributeThornBody.BonusDamageArrows", ModKind.Damage },
            { "AttributeThornBody.BonusDamageMeleeWeapons", ModKind.Damage },
            { "AttributeThornBody.BonusDamageSpecializedWeapons", ModKind.Damage },
            { "AttributeThunderForger.AoeDamageFactor", ModKind.Damage },
            { "AttributeThunderForger.BonusAttackSpeedTwoHanded", ModKind.Attribute },
            { "AttributeThunderForger.BonusDamageMeleeWeapons", ModKind.Damage },
            { "AttributeThunderForger.BonusDamageSpecializedWeapons", ModKind.Damage },
            { "AttributeTitanArms.PunchDamageBase", ModKind.DamageSum },
            { "AttributeTitanArms.PunchDamagePerLevelAdder", ModKind.DamageSum },
            { "AttributeTitanArms.PunchDamagePerLevelMultiplier", ModKind.DamageSum },
            { "AttributeTitanLegs.BonusJumpForce", ModKind.Category },
            { "AttributeTitanLegs.BonusMovementSpeed", ModKind.Global },
            { "AttributeTitanLegs.LandingImpactDamageBase", ModKind.DamageSum },
            { "AttributeTitanLegs.LandingImpactDamagePerLevel", ModKind.DamageSum },
            { "AttributeValkyrie.ThrowSpearBonusDamage", ModKind.Damage },
            { "AttributeWaterShield.BonusAttackSpeedPickaxes", ModKind.Attribute },
            { "AttributeWaterShield.BonusMovementSpeed", ModKind.Global },
            { "AttributeWaterShield.HealthRegeneration", ModKind.Knockback },
            { "AttributeWindAura.BonusAttackSpeedTools", ModKind.Attribute },
            { "AttributeWindAura.BonusMovementSpeed", ModKind.Global },
            { "AttributeWolfSpeed.BonusMovementSpeed", ModKind.Global }
        };
    }
}
