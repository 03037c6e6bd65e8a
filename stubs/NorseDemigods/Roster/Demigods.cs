// Stand-in for Norse Demigods' roster: one Demigod subclass per god and the god list (DemigodDefaults) with
// each god's abilities and traits in the order its kit lists them, written from DemigodPanel's callers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using NorseDemigods.Abilities;
using NorseDemigods.Attributes;
using NorseDemigods.Demigods;
using static NorseDemigods.DemigodAbility.AbilityType;
using SkillType = Skills.SkillType;

namespace NorseDemigods.Demigods
{
    public class DemigodBrokkr : Demigod { }
    public class DemigodEir : Demigod { }
    public class DemigodFenrir : Demigod
    {
        public static ConfigEntry<float> SkillDemigodXpInflictedDmg = Configs.Bind("Demigod Fenrir", "Skill Demigod Xp Inflicted Dmg", 0.5f);
        public static ConfigEntry<float> SkillDemigodXpPunch = Configs.Bind("Demigod Fenrir", "Skill Demigod Xp Punch", 1f);
        public static ConfigEntry<float> WolfHitExperienceMultiplier = Configs.Bind("Demigod Fenrir", "Wolf Hit Experience Multiplier", 50f);
    }
    public class DemigodFreyja : Demigod { }
    public class DemigodHel : Demigod { }
    public class DemigodHraesvelgr : Demigod
    {
        public static ConfigEntry<float> SkillDemigodXpGliding = Configs.Bind("Demigod Hraesvelgr", "Skill Demigod Xp Gliding", 1f);
    }
    public class DemigodKvasir : Demigod
    {
        /// <summary>The enemy (its name token) whose kill infuses Kvasir's abilities.</summary>
        public static ConfigEntry<string> EnemyTokenToInfuseAbilities = Configs.Bind("Demigod Kvasir", "Enemy Token To Infuse Abilities", "$enemy_troll");
    }
    public class DemigodNjord : Demigod { }
    public class DemigodSurtr : Demigod { }
    public class DemigodThor : Demigod { }
    public class DemigodUllr : Demigod { }
    public class DemigodSaiyan : Demigod { }
}

namespace NorseDemigods
{
    public static partial class DemigodRoster
    {
        /// <summary>The gods in the Pantheon's order; Saiyan is hidden.</summary>
        static partial void AddGods(List<DemigodDefaults> gods)
        {
            BindSettings();

            gods.Add(new DemigodDefaults
            {
                Name = "Brokkr", Type = typeof(DemigodBrokkr),
                InfusionItem = "InfusedIron", InfusionItemName = "Infused Iron", InfusionRecipe = { { "Iron", 20 }, { "Coal", 10 } },
                Overview = "§ Metal that has known the forge's heart\n§ Steeped at a cauldron",
                DefaultAbilities =
                {
                    A<AbilityLightningTorpedo>(BLOCK_QUICK_ACTIVE, null, SkillType.Unarmed),
                    A<AbilityCombustion>(AIR_ACTIVE),
                    A<AbilityBomb>(QUICK_ACTIVE),
                    A<AbilityStoneShield>(DEMIGOD_SPECIAL),
                    A<AbilityElementalGolem>(QUICK_COMBO),
                    A<AbilityNanoCube>(DEMIGOD_SPECIAL_COMBO),
                },
                DefaultAttributes = { new AttributeThunderForger(), new AttributeTitanStrength(), new AttributeBlacksmith(), new AttributeGourmand(), new AttributeSturdyLegs() },
            });

            gods.Add(new DemigodDefaults
            {
                Name = "Eir", Type = typeof(DemigodEir),
                InfusionItem = "InfusedHoney", InfusionItemName = "Infused Honey", InfusionRecipe = { { "Honey", 10 }, { "Dandelion", 5 } },
                Overview = "§ The bees' sweet gold\n§ Blessed with a healer's flower",
                DefaultAbilities =
                {
                    A<AbilityHolyStrike>(BLOCK_QUICK_ACTIVE, null, SkillType.Unarmed),
                    A<AbilityStagger>(BLOCK_SPECIAL, new AbilityStagger.AbilityProperty { AbilityTheme = AbilityStagger.AbilityProperty.Theme.BROWN }, SkillType.Spears),
                    A<AbilityHolySun>(QUICK_ACTIVE),
                    A<AbilityElementalShield>(DEMIGOD_SPECIAL, new AbilityElementalShield.AbilityProperty { AbilityTheme = AbilityElementalShield.AbilityProperty.Theme.HOLY }),
                    A<AbilityHolyHeal>(QUICK_COMBO),
                    A<AbilityHolyConjuration>(DEMIGOD_SPECIAL_COMBO),
                },
                DefaultAttributes = { new AttributeHolyBody(), new AttributeEagleStrength(), new AttributeValkyrie(), new AttributePurity(), new AttributeHareLegs(), new AttributeDeerEndurance() },
            });

            gods.Add(new DemigodDefaults
            {
                Name = "Fenrir", Type = typeof(DemigodFenrir),
                InfusionItem = "InfusedClaws", InfusionItemName = "Infused Claws", InfusionRecipe = { { "WolfClaw", 10 }, { "WolfFang", 5 } },
                Overview = "§ What the pack hunts with\n§ Bound by the mountain's fangs",
                DefaultAbilities =
                {
                    A<AbilityIceshards>(BLOCK_SPECIAL, null, SkillType.Unarmed),
                    A<AbilitySlash>(BLOCK_QUICK_ACTIVE, new AbilitySlash.AbilityProperty { AbilityTheme = AbilitySlash.AbilityProperty.Theme.FROST }, SkillType.Unarmed),
                    A<AbilityEnraged>(QUICK_ACTIVE),
                    A<AbilityFrostNova>(DEMIGOD_SPECIAL),
                    A<AbilityWolf>(QUICK_COMBO, new AbilityWolf.AbilityProperty { AbilityTheme = AbilityWolf.AbilityProperty.Theme.FROST, WolfPrefab = "Ulv_Friendly" }),
                    A<AbilityHealOverTime>(DEMIGOD_SPECIAL_COMBO, new AbilityHealOverTime.AbilityProperty { AbilityTheme = AbilityHealOverTime.AbilityProperty.Theme.FROST }),
                },
                DefaultAttributes =
                {
                    new AttributeTitanArms { AbilityProperties = new AttributeTitanArms.Properties { AttributeTheme = AttributeTitanArms.Properties.Theme.FROST } },
                    new AttributeFrostBody(), new AttributeBoilingBlood(), new AttributeWolfSpeed(), new AttributeHareLegs(), new AttributeDeerEndurance(),
                },
            });

            gods.Add(new DemigodDefaults
            {
                Name = "Freyja", Type = typeof(DemigodFreyja),
                InfusionItem = "InfusedAncientSeed", InfusionItemName = "Infused Ancient Seed", InfusionRecipe = { { "AncientSeed", 5 }, { "Thistle", 10 } },
                Overview = "§ A seed older than the forest\n§ Woken with the swamp's thorny weed",
                DefaultAbilities =
                {
                    A<AbilityPoisonJavelin>(BLOCK_QUICK_ACTIVE, null, SkillType.Unarmed),
                    A<AbilityStagger>(BLOCK_SPECIAL, new AbilityStagger.AbilityProperty { AbilityTheme = AbilityStagger.AbilityProperty.Theme.BROWN }, SkillType.Spears),
                    A<AbilityDash>(QUICK_ACTIVE, new AbilityDash.AbilityProperty { AbilityTheme = AbilityDash.AbilityProperty.Theme.NATURE }),
                    A<AbilityPoisonCloud>(DEMIGOD_SPECIAL),
                    A<AbilityNatureWisp>(QUICK_COMBO),
                    A<AbilityHealOverTime>(DEMIGOD_SPECIAL_COMBO, new AbilityHealOverTime.AbilityProperty { AbilityTheme = AbilityHealOverTime.AbilityProperty.Theme.NATURE }),
                },
                DefaultAttributes = { new AttributeThornBody(), new AttributeEagleStrength(), new AttributeValkyrie(), new AttributeWolfSpeed(), new AttributeHareLegs(), new AttributeDeerEndurance() },
            });

            gods.Add(new DemigodDefaults
            {
                Name = "Hel", Type = typeof(DemigodHel),
                InfusionItem = "InfusedBones", InfusionItemName = "Infused Bones", InfusionRecipe = { { "BoneFragments", 20 }, { "Ectoplasm", 5 } },
                Overview = "§ What the dead leave behind\n§ Bound with a ghost's residue",
                DefaultAbilities =
                {
                    A<AbilityAcidBolt>(BLOCK_QUICK_ACTIVE, null, SkillType.Unarmed),
                    A<AbilityMeteor>(QUICK_ACTIVE),
                    A<AbilityDecayAura>(DEMIGOD_SPECIAL),
                    A<AbilityMinions>(QUICK_COMBO),
                    A<AbilitySacrifice>(DEMIGOD_SPECIAL_COMBO),
                },
                DefaultAttributes = { new AttributeCelestialBody(), new AttributePhantomShroud(), new AttributeCursedHands(), new AttributeSoulReaper(), new AttributeChildOfDarkness(), new AttributeFoxLegs() },
            });

            gods.Add(new DemigodDefaults
            {
                Name = "Hraesvelgr", Type = typeof(DemigodHraesvelgr),
                InfusionItem = "InfusedDragonTear", InfusionItemName = "Infused Dragon Tear", InfusionRecipe = { { "DragonTear", 2 }, { "Feathers", 10 } },
                Overview = "§ A tear shed high in the mountains\n§ Carried on feathers",
                DefaultAbilities =
                {
                    A<AbilityCleave>(BLOCK_QUICK_ACTIVE, null, SkillType.Swords, SkillType.Polearms),
                    A<AbilityWhirlwind>(BLOCK_SPECIAL, null, SkillType.Swords, SkillType.Polearms),
                    A<AbilitySoar>(AIR_ACTIVE),
                    A<AbilityTelekinesis>(QUICK_ACTIVE),
                    A<AbilityVortex>(DEMIGOD_SPECIAL),
                    A<AbilityEnergyWisp>(QUICK_COMBO),
                    A<AbilityWindShield>(DEMIGOD_SPECIAL_COMBO),
                },
                DefaultAttributes =
                {
                    new AttributeEagleStrength(), new AttributeEaglePrecision(), new AttributeEagleAgility(), new AttributeEagleEndurance(),
                    new AttributeEagleSense(), new AttributeWindAura(), new AttributeGlide(), new AttributeHareLegs(),
                },
            });

            gods.Add(new DemigodDefaults
            {
                Name = "Kvasir", Type = typeof(DemigodKvasir),   // infused by a kill, not an item
                Overview = "§ Spill the blood of the one the settings name",
                DefaultAbilities =
                {
                    A<AbilityBloodSlash>(BLOCK_QUICK_ACTIVE, null, SkillType.Knives, SkillType.Unarmed),
                    A<AbilityWarp>(QUICK_ACTIVE),
                    A<AbilityDarkAura>(DEMIGOD_SPECIAL),
                    A<AbilityCharm>(QUICK_COMBO),
                    A<AbilityHealOverTime>(DEMIGOD_SPECIAL_COMBO, new AbilityHealOverTime.AbilityProperty { AbilityTheme = AbilityHealOverTime.AbilityProperty.Theme.BLOOD }),
                },
                DefaultAttributes =
                {
                    new AttributeBloodyArcher(), new AttributePiercingInstincts(), new AttributeRegenerativeFlesh(), new AttributeThirsty(),
                    new AttributeCorruption(), new AttributeHareLegs(), new AttributeDeerEndurance(),
                },
            });

            gods.Add(new DemigodDefaults
            {
                Name = "Njord", Type = typeof(DemigodNjord),
                InfusionItem = "InfusedCrystal", InfusionItemName = "Infused Crystal", InfusionRecipe = { { "Crystal", 5 }, { "SerpentScale", 5 } },
                Overview = "§ Clear stone from the frozen heights\n§ Armoured with the sea serpent's scales",
                DefaultAbilities =
                {
                    A<AbilityLightningBolt>(BLOCK_QUICK_ACTIVE, null, SkillType.Unarmed),
                    A<AbilityCrush>(AIR_ACTIVE, new AbilityCrush.AbilityProperty { AbilityTheme = AbilityCrush.AbilityProperty.Theme.LIGHTNING }),
                    A<AbilityWaterSphere>(QUICK_ACTIVE),
                    A<AbilityTornado>(DEMIGOD_SPECIAL),
                    A<AbilityNeck>(QUICK_COMBO),
                    A<AbilityRestoration>(DEMIGOD_SPECIAL_COMBO, new AbilityRestoration.AbilityProperty { AbilityTheme = AbilityRestoration.AbilityProperty.Theme.WATER }),
                },
                DefaultAttributes =
                {
                    new AttributeAquaticBody(), new AttributeWaterShield(), new AttributeBearStrength(), new AttributeRaider(),
                    new AttributeTitanLegs { AbilityProperties = new AttributeTitanLegs.Properties { AttributeTheme = AttributeTitanLegs.Properties.Theme.BLUE } },
                },
            });

            gods.Add(new DemigodDefaults
            {
                Name = "Surtr", Type = typeof(DemigodSurtr),
                InfusionItem = "InfusedSurtling", InfusionItemName = "Infused Surtling", InfusionRecipe = { { "SurtlingCore", 10 }, { "Coal", 10 } },
                Overview = "§ The burning heart of a fire-imp\n§ Fed with coal",
                DefaultAbilities =
                {
                    A<AbilityFireball>(BLOCK_QUICK_ACTIVE, null, SkillType.Unarmed),
                    A<AbilitySlash>(BLOCK_QUICK_ACTIVE, new AbilitySlash.AbilityProperty { AbilityTheme = AbilitySlash.AbilityProperty.Theme.FIRE }, SkillType.Axes, SkillType.Swords),
                    A<AbilityCrush>(AIR_ACTIVE, new AbilityCrush.AbilityProperty { AbilityTheme = AbilityCrush.AbilityProperty.Theme.FIRE }),
                    A<AbilityBurningGround>(QUICK_ACTIVE),
                    A<AbilityElementalShield>(DEMIGOD_SPECIAL, new AbilityElementalShield.AbilityProperty { AbilityTheme = AbilityElementalShield.AbilityProperty.Theme.FIRE }),
                    A<AbilitySurtling>(QUICK_COMBO),
                    A<AbilityDrainBlood>(DEMIGOD_SPECIAL_COMBO),
                },
                DefaultAttributes =
                {
                    new AttributeFlameBody(), new AttributeColdBlood(), new AttributeBearStrength(),
                    new AttributeTitanLegs { AbilityProperties = new AttributeTitanLegs.Properties { AttributeTheme = AttributeTitanLegs.Properties.Theme.BROWN } },
                },
            });

            gods.Add(new DemigodDefaults
            {
                Name = "Thor", Type = typeof(DemigodThor),
                InfusionItem = "InfusedHammer", InfusionItemName = "Infused Hammer", InfusionRecipe = { { "Iron", 10 }, { "HardAntler", 1 } },
                Overview = "§ A hammer's weight in iron\n§ Charged by the stag's antler",
                DefaultAbilities =
                {
                    A<AbilityLightningStrike>(BLOCK_QUICK_ACTIVE, null, SkillType.Unarmed),
                    A<AbilityDash>(QUICK_ACTIVE, new AbilityDash.AbilityProperty { AbilityTheme = AbilityDash.AbilityProperty.Theme.LIGHTNING }),
                    A<AbilityLightningAura>(DEMIGOD_SPECIAL),
                    A<AbilityLightningStorm>(QUICK_COMBO),
                    A<AbilityRestoration>(DEMIGOD_SPECIAL_COMBO, new AbilityRestoration.AbilityProperty { AbilityTheme = AbilityRestoration.AbilityProperty.Theme.LIGHTNING }),
                },
                DefaultAttributes =
                {
                    new AttributeStaticBody(), new AttributeBearStrength(),
                    new AttributeTitanLegs { AbilityProperties = new AttributeTitanLegs.Properties { AttributeTheme = AttributeTitanLegs.Properties.Theme.BLUE } },
                },
            });

            gods.Add(new DemigodDefaults
            {
                Name = "Ullr", Type = typeof(DemigodUllr),
                InfusionItem = "InfusedFeathers", InfusionItemName = "Infused Feathers", InfusionRecipe = { { "Feathers", 20 }, { "Resin", 10 } },
                Overview = "§ What the birds shed in flight\n§ Glued with the pine's tears",
                DefaultAbilities =
                {
                    A<AbilityInfusedArrow>(BLOCK_QUICK_ACTIVE, null, SkillType.Bows, SkillType.Crossbows),
                    A<AbilityBlast>(QUICK_ACTIVE),
                    A<AbilitySenseCreatures>(DEMIGOD_SPECIAL),
                    A<AbilityWolf>(QUICK_COMBO, new AbilityWolf.AbilityProperty { AbilityTheme = AbilityWolf.AbilityProperty.Theme.FROST, WolfPrefab = "Wolf_Friendly" }),
                    A<AbilityHealOverTime>(DEMIGOD_SPECIAL_COMBO, new AbilityHealOverTime.AbilityProperty { AbilityTheme = AbilityHealOverTime.AbilityProperty.Theme.FROST }),
                },
                DefaultAttributes =
                {
                    new AttributeHunter(), new AttributeSneaky(), new AttributeLumberjack(), new AttributeWolfFur(),
                    new AttributeWolfSpeed(), new AttributeHareLegs(), new AttributeDeerEndurance(),
                },
            });

            gods.Add(new DemigodDefaults
            {
                Name = "Saiyan", Hidden = true, Type = typeof(DemigodSaiyan),
                DefaultAbilities =
                {
                    A<AbilityArcaneBolt>(BLOCK_QUICK_ACTIVE, null, SkillType.Unarmed),
                    A<AbilityBlink>(QUICK_ACTIVE),
                    A<AbilityElementalShield>(DEMIGOD_SPECIAL, new AbilityElementalShield.AbilityProperty { AbilityTheme = AbilityElementalShield.AbilityProperty.Theme.ARCANE }),
                    A<AbilitySharpMist>(QUICK_COMBO, new AbilitySharpMist.AbilityProperty { AbilityTheme = AbilitySharpMist.AbilityProperty.Theme.ARCANE }),
                    A<AbilityRestoration>(DEMIGOD_SPECIAL_COMBO, new AbilityRestoration.AbilityProperty { AbilityTheme = AbilityRestoration.AbilityProperty.Theme.ARCANE }),
                },
                DefaultAttributes =
                {
                    new AttributeTitanArms { AbilityProperties = new AttributeTitanArms.Properties { AttributeTheme = AttributeTitanArms.Properties.Theme.ARCANE } },
                    new AttributeSaiyanBody(), new AttributeSaiyanStrength(), new AttributeWolfSpeed(), new AttributeHareLegs(), new AttributeDeerEndurance(),
                },
            });
        }

        /// <summary>A god's default ability: its input, its theme (or other properties) and the weapons it keys on.</summary>
        private static T A<T>(DemigodAbility.AbilityType input, object properties = null, params SkillType[] skills) where T : DemigodAbility, new() =>
            new T
            {
                AbilityParameters = new DemigodAbility.AbilityParametersStruct
                {
                    AbilityType = input, Properties = properties, SkillTypes = skills.Length > 0 ? skills : null,
                },
            };

        /// <summary>Binds every roster setting now (each class binds its own on first use otherwise).</summary>
        private static void BindSettings()
        {
            foreach (Type type in typeof(DemigodRoster).Assembly.GetTypes())
                if (!type.ContainsGenericParameters && (type.Namespace == "NorseDemigods.Abilities"
                    || type.Namespace == "NorseDemigods.Attributes" || type.Namespace == "NorseDemigods.Demigods"))
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }
    }
}
