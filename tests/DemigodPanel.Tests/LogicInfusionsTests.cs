using DemigodPanel.Logic;
using Xunit;

namespace DemigodPanel.Tests
{
    public class LogicInfusionsTests
    {
        // The Infusions page lists an eaten whole-realm infusion in its own section only, by this match.
        [Fact]
        public void OnlyTheWholeRealmInfusionsGrantEveryGod()
            => Assert.True(Infusions.IsEveryGod("AttributeInfusedLiquidFrost"));
    }
}
