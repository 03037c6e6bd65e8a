// Stand-in for Norse Demigods' server-wide roster settings (difficulty and the special modifiers), written
// from DemigodPanel's callers. The abilities', traits' and gods' own settings sit on their classes.
using BepInEx.Configuration;

namespace NorseDemigods
{
    public static partial class Configs
    {
        /// <summary>One of the listed names; the panel reads its position in the list.</summary>
        public static ConfigEntry<string> Difficulty = Bind("Server Modifiers", "Difficulty", "Normal", "How hard the world hits",
            new AcceptableValueList<string>("Normal", "Hard", "Harder", "VeryHard", "Extreme", "Brutal", "Legendary"));

        // Percent, 100 = unchanged.
        public static ConfigEntry<float> SpecialDamageModifier = Bind("Server Modifiers", "Special Damage Modifier", 100f);
        public static ConfigEntry<float> SpecialHealingModifier = Bind("Server Modifiers", "Special Healing Modifier", 100f);
        public static ConfigEntry<float> SpecialAttackSpeedModifier = Bind("Server Modifiers", "Special Attack Speed Modifier", 100f);
        public static ConfigEntry<float> SpecialJumpForceModifier = Bind("Server Modifiers", "Special Jump Force Modifier", 100f);
        public static ConfigEntry<float> SpecialMovementSpeedModifier = Bind("Server Modifiers", "Special Movement Speed Modifier", 100f);
    }
}
