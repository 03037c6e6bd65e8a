/*
 * Level arithmetic capped at level 100: the requirement for a level, the level and progress left
 * after a switch, and progress as a fraction from 0 to 1.
 */
using System;

namespace DemigodPanel.Logic
{
    public static class XpMath
    {
        public const float MaxLevel = 100f;

        public static float Requirement(float level)
        {
            // Uses the next whole level: level 3.x gives 4^1.5 × 0.5 + 0.5 = 4.5.
            return (float)Math.Pow(Math.Floor(level + 1f), 1.5) * 0.5f + 0.5f;
        }

        /// <summary>
        /// Drops levelsLost whole levels, floors at 0, and rebuilds progress from increaseStep ×
        /// level × gainRate; enough for the next level grants exactly one level. Example: 10.7
        /// minus 3 gives 7 with requirement 11.81, and with step and rate both 1, progress is 7 /
        /// 11.81 ≈ 0.59.
        /// </summary>
        public static void AfterSwitch(float effectiveLevel, int levelsLost,
            float increaseStep, float gainRate, out float newLevel, out float progress)
        {
            newLevel = (float)Math.Max(Math.Floor(effectiveLevel - levelsLost), 0.0);
            progress = 0f;
            if (newLevel >= MaxLevel)
            {
                return;
            }
            float accumulator = increaseStep * newLevel * gainRate;
            float required = Requirement(newLevel);
            if (accumulator >= required)
            {
                newLevel = (float)Math.Min(newLevel + 1.0, MaxLevel);
                return;
            }
            progress = accumulator / required;
        }

        public static float Percent(float level, float accumulator)
        {
            if (level >= MaxLevel)
            {
                return 0f;
            }
            float p = accumulator / Requirement(level);
            if (p < 0f)
            {
                return 0f;
            }
            return p > 1f ? 1f : p;
        }
    }
}
