// Stand-in for Norse Demigods' icon resources, written from DemigodPanel's callers; blank textures named
// after the icons (no art).
using UnityEngine;

namespace NorseDemigods
{
    public static class Resources
    {
        public static Texture2D IconValkyrie = Icon(nameof(IconValkyrie));
        public static Texture2D IconSkillDemigod = Icon(nameof(IconSkillDemigod));
        public static Texture2D IconAbilityBlast = Icon(nameof(IconAbilityBlast));
        public static Texture2D IconAbilityDashPurple = Icon(nameof(IconAbilityDashPurple));
        public static Texture2D IconAbilitySharpSlash = Icon(nameof(IconAbilitySharpSlash));
        public static Texture2D IconAbilityBomb = Icon(nameof(IconAbilityBomb));
        public static Texture2D IconAbilityBurningGround = Icon(nameof(IconAbilityBurningGround));
        public static Texture2D IconAbilityCharm = Icon(nameof(IconAbilityCharm));
        public static Texture2D IconAbilityCleave = Icon(nameof(IconAbilityCleave));
        public static Texture2D IconAbilityDashRed = Icon(nameof(IconAbilityDashRed));
        public static Texture2D IconAbilityCrushRed = Icon(nameof(IconAbilityCrushRed));
        public static Texture2D IconAbilityCrushBlue = Icon(nameof(IconAbilityCrushBlue));
        public static Texture2D IconAbilityDarkAura = Icon(nameof(IconAbilityDarkAura));
        public static Texture2D IconAbilityDashGreen = Icon(nameof(IconAbilityDashGreen));
        public static Texture2D IconAbilityDashBlue = Icon(nameof(IconAbilityDashBlue));
        public static Texture2D IconAbilitySacrifice = Icon(nameof(IconAbilitySacrifice));
        public static Texture2D IconAbilityStoneGolem = Icon(nameof(IconAbilityStoneGolem));
        public static Texture2D IconAbilityHolyShield = Icon(nameof(IconAbilityHolyShield));
        public static Texture2D IconAbilityEnergyWisp = Icon(nameof(IconAbilityEnergyWisp));
        public static Texture2D IconAbilityFrostNova = Icon(nameof(IconAbilityFrostNova));
        public static Texture2D IconAbilityHolyConjuration = Icon(nameof(IconAbilityHolyConjuration));
        public static Texture2D IconAbilityHolyHeal = Icon(nameof(IconAbilityHolyHeal));
        public static Texture2D IconAbilityHolySun = Icon(nameof(IconAbilityHolySun));
        public static Texture2D IconAbilityInfusedArrow = Icon(nameof(IconAbilityInfusedArrow));
        public static Texture2D IconAbilityLightningStorm = Icon(nameof(IconAbilityLightningStorm));
        public static Texture2D IconAbilityMeteor = Icon(nameof(IconAbilityMeteor));
        public static Texture2D IconAbilityMinions = Icon(nameof(IconAbilityMinions));
        public static Texture2D IconAbilityNanoCube = Icon(nameof(IconAbilityNanoCube));
        public static Texture2D IconAbilityNatureWisp = Icon(nameof(IconAbilityNatureWisp));
        public static Texture2D IconAbilityNeck = Icon(nameof(IconAbilityNeck));
        public static Texture2D IconAbilityPoisonCloud = Icon(nameof(IconAbilityPoisonCloud));
        public static Texture2D IconAbilityRestorationPurple = Icon(nameof(IconAbilityRestorationPurple));
        public static Texture2D IconAbilityRestorationBlue = Icon(nameof(IconAbilityRestorationBlue));
        public static Texture2D IconAbilitySenseCreatures = Icon(nameof(IconAbilitySenseCreatures));
        public static Texture2D IconAbilitySharpMistPurple = Icon(nameof(IconAbilitySharpMistPurple));
        public static Texture2D IconAbilitySharpMistGreen = Icon(nameof(IconAbilitySharpMistGreen));
        public static Texture2D IconAbilitySharpMistBlue = Icon(nameof(IconAbilitySharpMistBlue));
        public static Texture2D IconAbilitySlashRed = Icon(nameof(IconAbilitySlashRed));
        public static Texture2D IconAbilitySlashBlue = Icon(nameof(IconAbilitySlashBlue));
        public static Texture2D IconAbilitySoar = Icon(nameof(IconAbilitySoar));
        public static Texture2D IconAbilityStagger = Icon(nameof(IconAbilityStagger));
        public static Texture2D IconAbilitySurtling = Icon(nameof(IconAbilitySurtling));
        public static Texture2D IconAbilityTelekinesis = Icon(nameof(IconAbilityTelekinesis));
        public static Texture2D IconAbilityTeleport = Icon(nameof(IconAbilityTeleport));
        public static Texture2D IconAbilityTornado = Icon(nameof(IconAbilityTornado));
        public static Texture2D IconAbilityVortex = Icon(nameof(IconAbilityVortex));
        public static Texture2D IconAbilityWarp = Icon(nameof(IconAbilityWarp));
        public static Texture2D IconWaterSphere = Icon(nameof(IconWaterSphere));
        public static Texture2D IconAbilityWhirlwind = Icon(nameof(IconAbilityWhirlwind));
        public static Texture2D IconAbilityWindShield = Icon(nameof(IconAbilityWindShield));
        public static Texture2D IconAbilityWolf = Icon(nameof(IconAbilityWolf));

        private static Texture2D Icon(string name) => new Texture2D(64, 64) { name = name };
    }
}
