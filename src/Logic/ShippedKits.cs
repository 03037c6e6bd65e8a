/*
 * Holds a fixed catalogue of gods and the ability and trait entries each one's kit gives, built
 * once into All, and answers two lookups over it. Of finds a god's kit by exact name. TextGod
 * names the kit that has an entry for text, trying the given god's own kit first and then the
 * catalogue in order. InputNames and ThemeNames list the input bindings and theme names the
 * entries draw on. Both lookups take the first match, so the order of All decides ties.
 */
using System.Collections.Generic;

namespace DemigodPanel.Logic
{
    /// <summary>
    /// The kits the shipped NorseDemigods pack gives each god, as of NdVersion.
    /// </summary>
    public static class ShippedKits
    {
        /// <summary>
        /// A const is inlined at compile time into any code that reads it, so that code keeps the
        /// old value until it is rebuilt after a change.
        /// </summary>
        public const string NdVersion = "1.9.4";

        /// <summary>
        /// Scans All and returns the first kit whose God equals the name. Null or an unknown name
        /// gives null. The string comparison is ordinal and case-sensitive, unlike KitText's
        /// tables, so "thor" finds nothing here even though KitText.LevelLines accepts it.
        /// </summary>
        public static Kit Of(string god)
        {
            if (god == null)
            {
                return null;
            }
            // God names in Build are distinct, so the first match is the only one.
            foreach (Kit kit in All)
            {
                if (kit.God == god)
                {
                    return kit;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the god whose kit should supply text for the entry. That is the given god when
        /// its own kit has the entry for text, otherwise the first kit in All that does, otherwise
        /// null. Kit.HasForText decides what counts as having it.
        /// </summary>
        public static string TextGod(string god, KitEntry entry)
        {
            // A null or unknown god makes Of return null, so the search falls straight through to
            // the scan below.
            Kit owner = Of(god);
            if (owner != null && owner.HasForText(entry))
            {
                return owner.God;
            }
            // Several kits list the same ids; AbilityHealOverTime appears in four. When the named
            // god's kit doesn't match, the array order decides the answer, so reordering All can
            // change it.
            foreach (Kit kit in All)
            {
                if (kit.HasForText(entry))
                {
                    return kit.God;
                }
            }
            // No kit has the entry for text.
            return null;
        }

        /// <summary>
        /// Every input the entries in Build bind, namely the four slots and the three
        /// SPECIAL_ATTACK forms, is one of these names.
        /// </summary>
        public static readonly string[] InputNames = { "NONE", "SLOT_1", "SLOT_2", "SLOT_3", "SLOT_4", "TELEPORT", "SPECIAL_ATTACK", "SPECIAL_ATTACK_AIR", "SPECIAL_ATTACK_BLOCKING" };

        /// <summary>
        /// Gives, per id, the theme names that id may take. In Build an entry carries a theme
        /// exactly when its id is a key here, and each theme it carries is listed under that id.
        /// One id can take different themes in different kits: AbilityRestoration is WATER for
        /// Njord, LIGHTNING for Thor and ARCANE for the last kit. Keys use the default ordinal,
        /// case-sensitive comparer.
        /// </summary>
        public static readonly Dictionary<string, string[]> ThemeNames = new Dictionary<string, string[]>
        {
            { "AbilityCrush", new[] { "FIRE", "LIGHTNING" } },
            { "AbilityDash", new[] { "LIGHTNING", "NATURE" } },
            { "AbilityElementalShield", new[] { "FIRE", "HOLY", "ARCANE" } },
            { "AbilityHealOverTime", new[] { "BLOOD", "FROST", "NATURE" } },
            { "AbilityRestoration", new[] { "LIGHTNING", "ARCANE", "WATER" } },
            { "AbilitySharpMist", new[] { "ARCANE", "LIGHTNING", "NATURE" } },
            { "AbilitySlash", new[] { "FIRE", "FROST", "LIGHTNING" } },
            { "AbilityStagger", new[] { "BLUE", "BROWN" } },
            { "AbilityWolf", new[] { "FROST", "NATURE" } },
            { "AttributeTitanArms", new[] { "FROST", "ARCANE" } },
            { "AttributeTitanLegs", new[] { "BLUE", "BROWN" } },
        };

        /// <summary>
        /// Built once during type initialization. It is declared after InputNames and ThemeNames,
        /// and C# runs static field initializers in textual order, so both are already set by the
        /// time Build runs.
        /// </summary>
        public static readonly Kit[] All = Build();

        /// <summary>
        /// Kit takes the god's name, a flag that is false for every god but the last, the abilities
        /// and the traits. KitEntry.Ability takes an id, an input, an int array, a theme and one
        /// more name. KitEntry.Trait takes an id and a theme. All ability ids start with "Ability"
        /// and all trait ids with "Attribute", the forms KitText.PowerOf recognizes.
        /// </summary>
        private static Kit[] Build()
        {
            // Every kit binds each of SLOT_1 to SLOT_4 exactly once and has at least one
            // SPECIAL_ATTACK entry; Surtr has two. The int array is given on exactly the
            // SPECIAL_ATTACK and SPECIAL_ATTACK_BLOCKING entries and is null elsewhere. The last
            // ability argument is set only on the two AbilityWolf entries, with a different name
            // for Fenrir and Ullr. Every god here except the last has a KitText.LevelLines entry,
            // so LevelText returns only that kit's text untouched.
            return new[]
            {
                new Kit("Brokkr", false, new[]
                {
                    KitEntry.Ability("AbilityLightningTorpedo", "SPECIAL_ATTACK", new[] { 11 }, null, null),
                    KitEntry.Ability("AbilityCombustion", "SPECIAL_ATTACK_AIR", null, null, null),
                    KitEntry.Ability("AbilityBomb", "SLOT_1", null, null, null),
                    KitEntry.Ability("AbilityStoneShield", "SLOT_2", null, null, null),
                    KitEntry.Ability("AbilityElementalGolem", "SLOT_3", null, null, null),
                    KitEntry.Ability("AbilityNanoCube", "SLOT_4", null, null, null),
                }, new[]
                {
                    KitEntry.Trait("AttributeThunderForger", null),
                    KitEntry.Trait("AttributeTitanStrength", null),
                    KitEntry.Trait("AttributeBlacksmith", null),
                    KitEntry.Trait("AttributeGourmand", null),
                    KitEntry.Trait("AttributeSturdyLegs", null),
                }),

                new Kit("Eir", false, new[]
                {
                    KitEntry.Ability("AbilityHolyStrike", "SPECIAL_ATTACK", new[] { 11 }, null, null),
                    KitEntry.Ability("AbilityStagger", "SPECIAL_ATTACK_BLOCKING", new[] { 5 }, "BROWN", null),
                    KitEntry.Ability("AbilityHolySun", "SLOT_1", null, null, null),
                    KitEntry.Ability("AbilityElementalShield", "SLOT_2", null, "HOLY", null),
                    KitEntry.Ability("AbilityHolyHeal", "SLOT_3", null, null, null),
                    KitEntry.Ability("AbilityHolyConjuration", "SLOT_4", null, null, null),
                }, new[]
                {
                    KitEntry.Trait("AttributeHolyBody", null),
                    KitEntry.Trait("AttributeEagleStrength", null),
                    KitEntry.Trait("AttributeValkyrie", null),
                    KitEntry.Trait("AttributePurity", null),
                    KitEntry.Trait("AttributeHareLegs", null),
                    KitEntry.Trait("AttributeDeerEndurance", null),
                }),

                new Kit("Fenrir", false, new[]
                {
                    KitEntry.Ability("AbilityIceshards", "SPECIAL_ATTACK_BLOCKING", new[] { 11 }, null, null),
                    KitEntry.Ability("AbilitySlash", "SPECIAL_ATTACK", new[] { 11 }, "FROST", null),
                    KitEntry.Ability("AbilityEnraged", "SLOT_1", null, null, null),
                    KitEntry.Ability("AbilityFrostNova", "SLOT_2", null, null, null),
                    KitEntry.Ability("AbilityWolf", "SLOT_3", null, "FROST", "Ulv_Friendly"),
                    KitEntry.Ability("AbilityHealOverTime", "SLOT_4", null, "FROST", null),
                }, new[]
                {
                    KitEntry.Trait("AttributeTitanArms", "FROST"),
                    KitEntry.Trait("AttributeFrostBody", null),
                    KitEntry.Trait("AttributeBoilingBlood", null),
                    KitEntry.Trait("AttributeWolfSpeed", null),
                    KitEntry.Trait("AttributeHareLegs", null),
                    KitEntry.Trait("AttributeDeerEndurance", null),
                }),

                new Kit("Freyja", false, new[]
                {
                    KitEntry.Ability("AbilityPoisonJavelin", "SPECIAL_ATTACK", new[] { 11 }, null, null),
                    KitEntry.Ability("AbilityStagger", "SPECIAL_ATTACK_BLOCKING", new[] { 5 }, "BROWN", null),
                    KitEntry.Ability("AbilityDash", "SLOT_1", null, "NATURE", null),
                    KitEntry.Ability("AbilityPoisonCloud", "SLOT_2", null, null, null),
                    KitEntry.Ability("AbilityNatureWisp", "SLOT_3", null, null, null),
                    KitEntry.Ability("AbilityHealOverTime", "SLOT_4", null, "NATURE", null),
                }, new[]
                {
                    KitEntry.Trait("AttributeThornBody", null),
                    KitEntry.Trait("AttributeEagleStrength", null),
                    KitEntry.Trait("AttributeValkyrie", null),
                    KitEntry.Trait("AttributeWolfSpeed", null),
                    KitEntry.Trait("AttributeHareLegs", null),
                    KitEntry.Trait("AttributeDeerEndurance", null),
                }),

                new Kit("Hel", false, new[]
                {
                    KitEntry.Ability("AbilityAcidBolt", "SPECIAL_ATTACK", new[] { 11 }, null, null),
                    KitEntry.Ability("AbilityMeteor", "SLOT_1", null, null, null),
                    KitEntry.Ability("AbilityDecayAura", "SLOT_2", null, null, null),
                    KitEntry.Ability("AbilityMinions", "SLOT_3", null, null, null),
                    KitEntry.Ability("AbilitySacrifice", "SLOT_4", null, null, null),
                }, new[]
                {
                    KitEntry.Trait("AttributeCelestialBody", null),
                    KitEntry.Trait("AttributePhantomShroud", null),
                    KitEntry.Trait("AttributeCursedHands", null),
                    KitEntry.Trait("AttributeSoulReaper", null),
                    KitEntry.Trait("AttributeChildOfDarkness", null),
                    KitEntry.Trait("AttributeFoxLegs", null),
                }),

                new Kit("Hraesvelgr", false, new[]
                {
                    KitEntry.Ability("AbilityCleave", "SPECIAL_ATTACK", new[] { 1, 4 }, null, null),
                    KitEntry.Ability("AbilityWhirlwind", "SPECIAL_ATTACK_BLOCKING", new[] { 1, 4 }, null, null),
                    KitEntry.Ability("AbilitySoar", "SPECIAL_ATTACK_AIR", null, null, null),
                    KitEntry.Ability("AbilityTelekinesis", "SLOT_1", null, null, null),
                    KitEntry.Ability("AbilityVortex", "SLOT_2", null, null, null),
                    KitEntry.Ability("AbilityEnergyWisp", "SLOT_3", null, null, null),
                    KitEntry.Ability("AbilityWindShield", "SLOT_4", null, null, null),
                }, new[]
                {
                    KitEntry.Trait("AttributeEagleStrength", null),
                    KitEntry.Trait("AttributeEaglePrecision", null),
                    KitEntry.Trait("AttributeEagleAgility", null),
                    KitEntry.Trait("AttributeEagleEndurance", null),
                    KitEntry.Trait("AttributeEagleSense", null),
                    KitEntry.Trait("AttributeWindAura", null),
                    KitEntry.Trait("AttributeGlide", null),
                    KitEntry.Trait("AttributeHareLegs", null),
                }),

                new Kit("Kvasir", false, new[]
                {
                    KitEntry.Ability("AbilityBloodSlash", "SPECIAL_ATTACK", new[] { 2, 11 }, null, null),
                    KitEntry.Ability("AbilityWarp", "SLOT_1", null, null, null),
                    KitEntry.Ability("AbilityDarkAura", "SLOT_2", null, null, null),
                    KitEntry.Ability("AbilityCharm", "SLOT_3", null, null, null),
                    KitEntry.Ability("AbilityHealOverTime", "SLOT_4", null, "BLOOD", null),
                }, new[]
                {
                    KitEntry.Trait("AttributeBloodyArcher", null),
                    KitEntry.Trait("AttributePiercingInstincts", null),
                    KitEntry.Trait("AttributeRegenerativeFlesh", null),
                    KitEntry.Trait("AttributeThirsty", null),
                    KitEntry.Trait("AttributeCorruption", null),
                    KitEntry.Trait("AttributeHareLegs", null),
                    KitEntry.Trait("AttributeDeerEndurance", null),
                }),

                new Kit("Njord", false, new[]
                {
                    KitEntry.Ability("AbilityLightningBolt", "SPECIAL_ATTACK", new[] { 11 }, null, null),
                    KitEntry.Ability("AbilityCrush", "SPECIAL_ATTACK_AIR", null, "LIGHTNING", null),
                    KitEntry.Ability("AbilityWaterSphere", "SLOT_1", null, null, null),
                    KitEntry.Ability("AbilityTornado", "SLOT_2", null, null, null),
                    KitEntry.Ability("AbilityNeck", "SLOT_3", null, null, null),
                    KitEntry.Ability("AbilityRestoration", "SLOT_4", null, "WATER", null),
                }, new[]
                {
                    KitEntry.Trait("AttributeAquaticBody", null),
                    KitEntry.Trait("AttributeWaterShield", null),
                    KitEntry.Trait("AttributeBearStrength", null),
                    KitEntry.Trait("AttributeRaider", null),
                    KitEntry.Trait("AttributeTitanLegs", "BLUE"),
                }),

                new Kit("Surtr", false, new[]
                {
                    KitEntry.Ability("AbilityFireball", "SPECIAL_ATTACK", new[] { 11 }, null, null),
                    KitEntry.Ability("AbilitySlash", "SPECIAL_ATTACK", new[] { 7, 1 }, "FIRE", null),
                    KitEntry.Ability("AbilityCrush", "SPECIAL_ATTACK_AIR", null, "FIRE", null),
                    KitEntry.Ability("AbilityBurningGround", "SLOT_1", null, null, null),
                    KitEntry.Ability("AbilityElementalShield", "SLOT_2", null, "FIRE", null),
                    KitEntry.Ability("AbilitySurtling", "SLOT_3", null, null, null),
                    KitEntry.Ability("AbilityDrainBlood", "SLOT_4", null, null, null),
                }, new[]
                {
                    KitEntry.Trait("AttributeFlameBody", null),
                    KitEntry.Trait("AttributeColdBlood", null),
                    KitEntry.Trait("AttributeBearStrength", null),
                    KitEntry.Trait("AttributeTitanLegs", "BROWN"),
                }),

                new Kit("Thor", false, new[]
                {
                    KitEntry.Ability("AbilityLightningStrike", "SPECIAL_ATTACK", new[] { 11 }, null, null),
                    KitEntry.Ability("AbilityDash", "SLOT_1", null, "LIGHTNING", null),
                    KitEntry.Ability("AbilityLightningAura", "SLOT_2", null, null, null),
                    KitEntry.Ability("AbilityLightningStorm", "SLOT_3", null, null, null),
                    KitEntry.Ability("AbilityRestoration", "SLOT_4", null, "LIGHTNING", null),
                }, new[]
                {
                    KitEntry.Trait("AttributeStaticBody", null),
                    KitEntry.Trait("AttributeBearStrength", null),
                    KitEntry.Trait("AttributeTitanLegs", "BLUE"),
                }),

                new Kit("Ullr", false, new[]
                {
                    KitEntry.Ability("AbilityInfusedArrow", "SPECIAL_ATTACK", new[] { 8, 14 }, null, null),
                    KitEntry.Ability("AbilityBlast", "SLOT_1", null, null, null),
                    KitEntry.Ability("AbilitySenseCreatures", "SLOT_2", null, null, null),
                    KitEntry.Ability("AbilityWolf", "SLOT_3", null, "FROST", "Wolf_Friendly"),
                    KitEntry.Ability("AbilityHealOverTime", "SLOT_4", null, "FROST", null),
                }, new[]
                {
                    KitEntry.Trait("AttributeHunter", null),
                    KitEntry.Trait("AttributeSneaky", null),
                    KitEntry.Trait("AttributeLumberjack", null),
                    KitEntry.Trait("AttributeWolfFur", null),
                    KitEntry.Trait("AttributeWolfSpeed", null),
                    KitEntry.Trait("AttributeHareLegs", null),
                    KitEntry.Trait("AttributeDeerEndurance", null),
                }),

                new Kit("Saiyan", true, new[]
                {
                    KitEntry.Ability("AbilityArcaneBolt", "SPECIAL_ATTACK", new[] { 11 }, null, null),
                    KitEntry.Ability("AbilityBlink", "SLOT_1", null, null, null),
                    KitEntry.Ability("AbilityElementalShield", "SLOT_2", null, "ARCANE", null),
                    KitEntry.Ability("AbilitySharpMist", "SLOT_3", null, "ARCANE", null),
                    KitEntry.Ability("AbilityRestoration", "SLOT_4", null, "ARCANE", null),
                }, new[]
                {
                    KitEntry.Trait("AttributeTitanArms", "ARCANE"),
                    KitEntry.Trait("AttributeSaiyanBody", null),
                    KitEntry.Trait("AttributeSaiyanStrength", null),
                    KitEntry.Trait("AttributeWolfSpeed", null),
                    KitEntry.Trait("AttributeHareLegs", null),
                    KitEntry.Trait("AttributeDeerEndurance", null),
                }),
            };
        }
    }
}
