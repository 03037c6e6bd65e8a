// Stand-in for Norse Demigods' attributes (the gods' traits and the infusions), written from DemigodPanel's
// callers; no trait has a real effect. Each class holds its settings as static ConfigEntry fields, bound
// in the section named after the class, a key per field; the panel's formulas read them by field name.
using System.Runtime.CompilerServices;
using BepInEx.Configuration;

namespace NorseDemigods.Attributes
{
    /// <summary>A roster attribute: binds its class's settings.</summary>
    public abstract class RosterAttribute<TSelf> : DemigodAttribute where TSelf : RosterAttribute<TSelf>
    {
        protected static ConfigEntry<T> Set<T>(T value, [CallerMemberName] string field = null) =>
            Configs.Bind(DemigodAbility.Words(typeof(TSelf).Name, ""), DemigodAbility.Words(field, ""), value);
    }

    // ---- the gods' traits, each named once, in the order the gods first list them ----
    public class AttributeThunderForger : RosterAttribute<AttributeThunderForger>
    {
        public static ConfigEntry<float> BonusDamageMeleeWeapons = Set(10f);
        public static ConfigEntry<float> BonusDamageSpecializedWeapons = Set(15f);
        public static ConfigEntry<float> AoeDamageFactor = Set(50f);
        public static ConfigEntry<float> BonusAttackSpeedTwoHanded = Set(10f);
        public static ConfigEntry<float> ReloadSpeedModifierCrossbows = Set(80f);
    }
    public class AttributeTitanStrength : RosterAttribute<AttributeTitanStrength>
    {
        public static ConfigEntry<float> BonusCarryWeightPerLevel = Set(2f);
        public static ConfigEntry<float> StaminaDrainModifierFromAttacking = Set(80f);
    }
    public class AttributeBlacksmith : DemigodAttribute { }
    public class AttributeGourmand : RosterAttribute<AttributeGourmand>
    {
        public static ConfigEntry<float> HealthRegenerationModifier = Set(20f);
    }
    public class AttributeSturdyLegs : RosterAttribute<AttributeSturdyLegs>
    {
        public static ConfigEntry<float> BonusMovementSpeed = Set(5f);
        public static ConfigEntry<float> BonusJumpForce = Set(5f);
    }
    public class AttributeHolyBody : RosterAttribute<AttributeHolyBody>
    {
        public static ConfigEntry<float> BonusDamageMeleeWeapons = Set(10f);
        public static ConfigEntry<float> BonusDamageSpecializedWeapons = Set(15f);
        public static ConfigEntry<float> BonusDamageArrows = Set(10f);
        public static ConfigEntry<float> AoeDamageFactor = Set(50f);
    }
    public class AttributeEagleStrength : RosterAttribute<AttributeEagleStrength>
    {
        public static ConfigEntry<float> BonusCarryWeightPerLevel = Set(1f);
    }
    public class AttributeValkyrie : RosterAttribute<AttributeValkyrie>
    {
        public static ConfigEntry<float> BonusBlockArmorShieldBase = Set(5f);
        public static ConfigEntry<float> BonusBlockArmorShieldPerLevel = Set(0.2f);
        public static ConfigEntry<float> ThrowSpearBonusDamage = Set(20f);
    }
    public class AttributePurity : RosterAttribute<AttributePurity>
    {
        public static ConfigEntry<float> BonusDamageSpirit = Set(10f);
    }
    public class AttributeHareLegs : RosterAttribute<AttributeHareLegs>
    {
        public static ConfigEntry<float> BonusMovementSpeed = Set(5f);
        public static ConfigEntry<float> BonusJumpForce = Set(10f);
    }
    public class AttributeDeerEndurance : RosterAttribute<AttributeDeerEndurance>
    {
        public static ConfigEntry<float> StaminaRegenerationAtBaseLevel = Set(100f);
        public static ConfigEntry<float> StaminaRegenerationAtMaxLevel = Set(150f);
    }
    public class AttributeTitanArms : RosterAttribute<AttributeTitanArms>
    {
        public static ConfigEntry<float> PunchDamageBase = Set(10f);
        public static ConfigEntry<float> PunchDamagePerLevelAdder = Set(0.5f);
        public static ConfigEntry<float> PunchDamagePerLevelMultiplier = Set(0.005f);
        public static ConfigEntry<float> PunchSpeedMultiplier = Set(100f);
        public static ConfigEntry<float> PunchSpeedPenaltyOnHeavyArmor = Set(10f);
        public static ConfigEntry<float> PunchToolTierBase = Set(0f);
        public static ConfigEntry<float> PunchToolTierDivisor = Set(25f);
        public static ConfigEntry<bool> ReplacePunchingWithClawing = Set(true);
        public static ConfigEntry<bool> DisplayNaturalClawsWhenUnarmed = Set(true);
        public static ConfigEntry<float> SlashDamageModifier = Set(100f);
        public static ConfigEntry<float> SlashSpeedMultiplier = Set(100f);
        public static ConfigEntry<float> SlashSpeedPenaltyOnHeavyArmor = Set(10f);
        public static ConfigEntry<float> BlockArmorPerLevel = Set(0.5f);

        public class Properties { public enum Theme { FROST, ARCANE } public Theme AttributeTheme; }
        public Properties AbilityProperties;
    }
    public class AttributeFrostBody : RosterAttribute<AttributeFrostBody>
    {
        public static ConfigEntry<float> BonusArmorPerLevel = Set(0.2f);
        public static ConfigEntry<float> BonusFrostDamageArrows = Set(10f);
        public static ConfigEntry<float> BonusFrostDamageShards = Set(10f);
    }
    public class AttributeBoilingBlood : RosterAttribute<AttributeBoilingBlood>
    {
        public static ConfigEntry<float> HealthRegenerationWhileSitting = Set(2f);
    }
    public class AttributeWolfSpeed : RosterAttribute<AttributeWolfSpeed>
    {
        public static ConfigEntry<float> BonusMovementSpeed = Set(10f);
    }
    public class AttributeThornBody : RosterAttribute<AttributeThornBody>
    {
        public static ConfigEntry<float> BonusDamageMeleeWeapons = Set(10f);
        public static ConfigEntry<float> BonusDamageSpecializedWeapons = Set(15f);
        public static ConfigEntry<float> BonusDamageArrows = Set(10f);
        public static ConfigEntry<float> AoeDamageFactor = Set(50f);
    }
    public class AttributeCelestialBody : RosterAttribute<AttributeCelestialBody>
    {
        public static ConfigEntry<float> BonusDamageMeleeWeapons = Set(10f);
        public static ConfigEntry<float> BonusDamageSpecializedWeapons = Set(15f);
        public static ConfigEntry<float> AoeDamageFactor = Set(50f);
        public static ConfigEntry<float> HealingCap = Set(20f);
        public static ConfigEntry<float> HealingToDamageRatio = Set(10f);
    }
    public class AttributePhantomShroud : RosterAttribute<AttributePhantomShroud>
    {
        public static ConfigEntry<float> BonusMovementSpeed = Set(10f);
    }
    public class AttributeCursedHands : DemigodAttribute { }
    public class AttributeSoulReaper : RosterAttribute<AttributeSoulReaper>
    {
        public static ConfigEntry<float> BaseDamage = Set(10f);
        public static ConfigEntry<float> DamagePerLevel = Set(0.3f);
    }
    public class AttributeChildOfDarkness : DemigodAttribute { }
    public class AttributeFoxLegs : RosterAttribute<AttributeFoxLegs>
    {
        public static ConfigEntry<float> BonusMovementSpeed = Set(8f);
        public static ConfigEntry<float> BonusJumpForce = Set(8f);
    }
    public class AttributeEaglePrecision : RosterAttribute<AttributeEaglePrecision>
    {
        public static ConfigEntry<float> BonusDamageMeleeWeapons = Set(10f);
        public static ConfigEntry<float> BonusDamageArrows = Set(10f);
        public static ConfigEntry<float> AoeDamageFactor = Set(50f);
    }
    public class AttributeEagleAgility : RosterAttribute<AttributeEagleAgility>
    {
        public static ConfigEntry<float> BonusMovementSpeed = Set(5f);
        public static ConfigEntry<float> BonusAttackSpeedPolearms = Set(10f);
        public static ConfigEntry<float> BonusAttackSpeedSwordsH1 = Set(10f);
        public static ConfigEntry<float> BonusAttackSpeedSwordsH2 = Set(5f);
    }
    public class AttributeEagleEndurance : RosterAttribute<AttributeEagleEndurance>
    {
        public static ConfigEntry<float> StaminaDrainModifierFromAttacking = Set(80f);
    }
    public class AttributeEagleSense : DemigodAttribute { }
    public class AttributeWindAura : RosterAttribute<AttributeWindAura>
    {
        public static ConfigEntry<float> BonusMovementSpeed = Set(5f);
        public static ConfigEntry<float> BonusAttackSpeedTools = Set(15f);
    }
    public class AttributeGlide : DemigodAttribute { }
    public class AttributeBloodyArcher : RosterAttribute<AttributeBloodyArcher>
    {
        public static ConfigEntry<float> BonusDamageArrows = Set(10f);
        public static ConfigEntry<float> BonusDamagePerEitr = Set(0.1f);
        public static ConfigEntry<float> ReloadSpeedModifierCrossbows = Set(80f);
    }
    public class AttributePiercingInstincts : RosterAttribute<AttributePiercingInstincts>
    {
        public static ConfigEntry<float> BonusDamageKnives = Set(15f);
        public static ConfigEntry<float> BonusDamageClaws = Set(15f);
    }
    public class AttributeRegenerativeFlesh : RosterAttribute<AttributeRegenerativeFlesh>
    {
        public static ConfigEntry<float> BonusArmorPerLevel = Set(0.2f);
        public static ConfigEntry<float> DamageTakenReductionPerLevel = Set(0.1f);
        public static ConfigEntry<float> SlashDamageHealingCap = Set(10f);
    }
    public class AttributeThirsty : RosterAttribute<AttributeThirsty>
    {
        public static ConfigEntry<float> HealthRegenerationOnKill = Set(10f);
    }
    public class AttributeCorruption : DemigodAttribute { }
    public class AttributeAquaticBody : RosterAttribute<AttributeAquaticBody>
    {
        public static ConfigEntry<float> BonusDamageMeleeWeapons = Set(10f);
        public static ConfigEntry<float> BonusDamageSpecializedWeapons = Set(15f);
        public static ConfigEntry<float> BonusDamageArrows = Set(10f);
        public static ConfigEntry<float> AoeDamageFactor = Set(50f);
        public static ConfigEntry<float> StaminaRegenerationWhenWet = Set(150f);
    }
    public class AttributeWaterShield : RosterAttribute<AttributeWaterShield>
    {
        public static ConfigEntry<float> BonusMovementSpeed = Set(5f);
        public static ConfigEntry<float> HealthRegeneration = Set(4f);
        public static ConfigEntry<float> BonusAttackSpeedPickaxes = Set(10f);
    }
    public class AttributeBearStrength : RosterAttribute<AttributeBearStrength>
    {
        public static ConfigEntry<float> BonusCarryWeightPerLevel = Set(2f);
        public static ConfigEntry<float> BonusMeleeDamageOnFullEnergy = Set(10f);
    }
    public class AttributeRaider : RosterAttribute<AttributeRaider>
    {
        public static ConfigEntry<float> BonusAttackSpeedPolearms = Set(10f);
        public static ConfigEntry<float> BonusAttackSpeedTwoHandedClubs = Set(10f);
    }
    public class AttributeTitanLegs : RosterAttribute<AttributeTitanLegs>
    {
        public static ConfigEntry<float> BonusMovementSpeed = Set(5f);
        public static ConfigEntry<float> BonusJumpForce = Set(10f);
        public static ConfigEntry<float> LandingImpactDamageBase = Set(20f);
        public static ConfigEntry<float> LandingImpactDamagePerLevel = Set(1f);
        public static ConfigEntry<float> LandingImpactModifierAtMaxForce = Set(100f);

        public class Properties { public enum Theme { BLUE, BROWN } public Theme AttributeTheme; }
        public Properties AbilityProperties;
    }
    public class AttributeFlameBody : RosterAttribute<AttributeFlameBody>
    {
        public static ConfigEntry<float> BonusDamageMeleeWeapons = Set(10f);
        public static ConfigEntry<float> BonusDamageSpecializedWeapons = Set(15f);
        public static ConfigEntry<float> BonusDamageArrows = Set(10f);
        public static ConfigEntry<float> AoeDamageFactor = Set(50f);
    }
    public class AttributeColdBlood : RosterAttribute<AttributeColdBlood>
    {
        public static ConfigEntry<float> HealthRegenerationFromFireDmg = Set(25f);
        public static ConfigEntry<float> HealthRegenerationCap = Set(10f);
    }
    public class AttributeStaticBody : RosterAttribute<AttributeStaticBody>
    {
        public static ConfigEntry<float> BonusDamageMeleeWeapons = Set(10f);
        public static ConfigEntry<float> BonusDamageAxes = Set(10f);
        public static ConfigEntry<float> BonusDamageClubsH1 = Set(10f);
        public static ConfigEntry<float> BonusDamageClubsH2 = Set(10f);
        public static ConfigEntry<float> BonusDamageHimminafl = Set(20f);
        public static ConfigEntry<float> BonusDamageArrows = Set(10f);
        public static ConfigEntry<float> AoeDamageFactor = Set(50f);
        public static ConfigEntry<float> DamageReflectedPerLevel = Set(0.2f);
    }
    public class AttributeHunter : RosterAttribute<AttributeHunter>
    {
        public static ConfigEntry<float> BonusDamageArrows = Set(15f);
        public static ConfigEntry<float> BonusDamageSpears = Set(15f);
        public static ConfigEntry<float> ReloadSpeedModifierCrossbows = Set(80f);
    }
    public class AttributeSneaky : RosterAttribute<AttributeSneaky>
    {
        public static ConfigEntry<float> BackstabBonusModifier = Set(50f);
        public static ConfigEntry<float> BonusDamageKnives = Set(15f);
    }
    public class AttributeLumberjack : RosterAttribute<AttributeLumberjack>
    {
        public static ConfigEntry<float> BonusAttackSpeedAxes = Set(15f);
    }
    public class AttributeWolfFur : RosterAttribute<AttributeWolfFur>
    {
        public static ConfigEntry<float> BonusArmorPerLevel = Set(0.2f);
        public static ConfigEntry<float> DamageTakenReductionPerLevel = Set(0.1f);
    }
    public class AttributeSaiyanBody : RosterAttribute<AttributeSaiyanBody>
    {
        public static ConfigEntry<float> BaseHealthRegen = Set(1f);
        public static ConfigEntry<float> BaseHealthRegenPerLevel = Set(0.05f);
        public static ConfigEntry<float> AoeDamageFactor = Set(50f);
    }
    public class AttributeSaiyanStrength : DemigodAttribute { }

    // ---- infusions (added to a god's DynamicAttributes when eaten or earned) ----
    /// <summary>The god's own infusion: its abilities are infused.</summary>
    public class AttributeInfusedAbilities : DemigodAttribute { }
    public class AttributeInfusedLiquidFrost : RosterAttribute<AttributeInfusedLiquidFrost>
    {
        public static ConfigEntry<float> BonusDamage = Set(10f);
        public static ConfigEntry<float> BonusHealing = Set(10f);
    }
    public class AttributeInfusedMorgenHeart : RosterAttribute<AttributeInfusedMorgenHeart>
    {
        public static ConfigEntry<float> BonusDamage = Set(10f);
        public static ConfigEntry<float> BonusHealth = Set(10f);
    }
    /// <summary>Levelled: each eaten antler adds a level, up to MaxLevel.</summary>
    public class AttributeInfusedHardAntlers : RosterAttribute<AttributeInfusedHardAntlers>, ILevelableAttribute
    {
        public static ConfigEntry<float> AttackSpeedIncreasePerLevel = Set(2f);
        public static ConfigEntry<int> MaxLevel = Set(5);

        public int Level = 1;
        public int AttributeLevel => Level;
        public int AttributeMaxLevel => MaxLevel.Value;
    }
}
