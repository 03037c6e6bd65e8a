/*
 * Checks EitrMath.AttackCharge and EitrUse: the Eitr figures the ability bar shows, and whether
 * the player's Eitr covers them.
 */
using DemigodPanel.Logic;
using Xunit;

namespace DemigodPanel.Tests
{
    // The ability bar's Eitr cost and whether it can be paid.
    public class LogicEitrTests
    {
        /// <summary>
        /// Skill scales a cut of up to 0.33 of the cost: 30 × (1 - 0.33 × 50 / 100) = 25.05. Skill
        /// 150 is held at 100, giving 20.1. Negative skill counts as 0, and a negative cost gives
        /// 0.
        /// </summary>
        [Theory]
        [InlineData(30, 50, 25.05)]
        [InlineData(30, 150, 20.1)]
        [InlineData(30, -10, 30)]
        [InlineData(-5, 50, 0)]
        public void AttackChargeTakesUpToAThirdOffBySkill(double cost, double skill, double charge)
            => Assert.Equal(charge, EitrMath.AttackCharge(cost, skill), 6);

        /// <summary>
        /// An attack needing 10 requires more than 10.1 in hand, while a zero need is always met.
        /// Other uses need only their cost.
        /// </summary>
        [Theory]
        [InlineData(true, 10.1, 10, false)]
        [InlineData(true, 10.2, 10, true)]
        [InlineData(true, 0, 0, true)]
        [InlineData(false, 10, 10, true)]
        [InlineData(false, 9.9, 10, false)]
        public void AttackNeedsALittleMoreThanItsCharge(bool byAttack, double eitr, double needed, bool affordable)
            => Assert.Equal(affordable, new EitrUse(needed, needed, byAttack).Affordable(eitr));

        [Fact]
        public void UseShowsARangeOnlyWhenTheMostIsReallyMore()
        {
            // A top figure 0.04 above the least does not count as more, but 0.05 does. A top
            // figure below the least is raised to it.
            Assert.False(new EitrUse(20, 20.04, true).TakesMore);
            Assert.True(new EitrUse(20, 20.05, true).TakesMore);
            Assert.Equal(20, new EitrUse(20, 10, true).Most);
            var free = EitrUse.ByNd(-3);
            Assert.False(free.Any);
        }
    }
}
