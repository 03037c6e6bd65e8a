/*
 * Pins the arithmetic behind level caps and the XP bar. CapTiers.Evaluate takes parallel trophy
 * and cap lists, an ownership test, the current level and whether caps apply. It reports the owned
 * tier, that tier's cap, the next tier and cap, and whether the level sits at the cap. XpMath
 * gives the XP requirement for a level, the bar's share of it, and the level and progress left
 * after a god switch.
 */
using DemigodPanel.Logic;
using Xunit;

namespace DemigodPanel.Tests
{
    // The Growth page: trophy cap tiers and the XP bar, and the levels a god switch costs.
    public class LogicProgressTests
    {
        /// <summary>
        /// Index 0 is the base tier, with no trophy and cap 0, which the tests treat as no cap.
        /// Each later trophy pairs with the cap at the same index.
        /// </summary>
        private static readonly string[] Trophies = { "", "TrophyA", "TrophyB" };
        private static readonly int[] Caps = { 0, 30, 60 };

        [Fact]
        public void OwnedTierSetsTheCapAndNamesTheNext()
        {
            // Owning only TrophyA gives tier 1 and cap 30. Level 30 counts as capped while 29.9
            // does not, so reaching the cap exactly is enough.
            var s = CapTiers.Evaluate(Trophies, Caps, t => t == "TrophyA", 30f, true);
            Assert.Equal((1, 30, 2, 60, true), (s.Tier, s.Cap, s.NextTier, s.NextCap, s.Capped));
            Assert.False(CapTiers.Evaluate(Trophies, Caps, t => t == "TrophyA", 29.9f, true).Capped);
        }

        [Fact]
        public void HighestOwnedTrophyWinsAndTopTierHasNoNext()
        {
            var s = CapTiers.Evaluate(Trophies, Caps, _ => true, 10f, true);
            // Owning every trophy picks the highest. The top tier reports next tier -1 and next
            // cap 0.
            Assert.Equal((2, 60, -1, 0, false), (s.Tier, s.Cap, s.NextTier, s.NextCap, s.Capped));
        }

        [Fact]
        public void NoTrophyWithAnUncappedBaseHasNoNextTier()
        {
            var s = CapTiers.Evaluate(Trophies, Caps, _ => false, 99f, true);
            Assert.Equal((0, 0, -1, 0, false), (s.Tier, s.Cap, s.NextTier, s.NextCap, s.Capped));
        }

        [Fact]
        public void CapsOffStillReportTheTier()
        {
            var s = CapTiers.Evaluate(Trophies, Caps, _ => true, 90f, false);
            // With caps switched off the tier is still reported, but the cap is 0 and nothing is
            // capped.
            Assert.Equal((2, 0, -1, 0, false), (s.Tier, s.Cap, s.NextTier, s.NextCap, s.Capped));
        }

        [Fact]
        public void MismatchedListsMeanNoCap()
        {
            // Lists of different lengths disable the cap entirely, so even the owned tier reads as
            // 0.
            var s = CapTiers.Evaluate(Trophies, new[] { 0, 30 }, _ => true, 90f, true);
            Assert.Equal((0, 0, -1, 0, false), (s.Tier, s.Cap, s.NextTier, s.NextCap, s.Capped));
        }

        /// <summary>
        /// Requirement(3.7) equals the value for the whole level 3, so any fraction of a level is
        /// dropped first.
        /// </summary>
        [Fact]
        public void RequirementUsesTheWholeLevel() => Assert.Equal(4.5f, XpMath.Requirement(3.7f), 4);

        [Theory]
        [InlineData(10.6f, 3, 1f, 7f, 0.59254f)]   // 7 levels' accumulator short of level 8
        [InlineData(10.6f, 3, 2f, 8f, 0f)]         // enough for another level
        [InlineData(2f, 5, 1f, 0f, 0f)]            // never below zero
        [InlineData(100.5f, 0, 1f, 100f, 0f)]      // at the cap nothing is rebuilt
        [InlineData(99.5f, 0, 100f, 100f, 0f)]     // the extra level stops at the cap
        public void SwitchDropsLevelsAndRebuildsProgress(float level, int lost, float step, float newLevel, float progress)
        {
            // The new level comes out in l and the rebuilt bar progress in p. The fourth argument
            // is 1 in every case.
            XpMath.AfterSwitch(level, lost, step, 1f, out var l, out var p);
            Assert.Equal(newLevel, l);
            Assert.Equal(progress, p, 4);
        }

        /// <summary>
        /// At level 3 the requirement is 4.5, so an accumulator of 2.25 fills half the bar. The
        /// share is clamped to 0..1, and at level 100 the bar is empty.
        /// </summary>
        [Theory]
        [InlineData(3f, 2.25f, 0.5f)]
        [InlineData(3f, -1f, 0f)]
        [InlineData(3f, 9f, 1f)]
        [InlineData(100f, 2f, 0f)]
        public void BarIsTheClampedShareOfTheRequirement(float level, float acc, float share)
            => Assert.Equal(share, XpMath.Percent(level, acc), 4);
    }
}
