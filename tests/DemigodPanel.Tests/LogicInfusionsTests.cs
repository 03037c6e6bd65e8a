using DemigodPanel.Logic;
using Xunit;

namespace DemigodPanel.Tests
{
    public class LogicInfusionsTests
    {
        [Theory]
        [InlineData("Thor", "InfusedHammer")]
        [InlineData(Infusions.ByKill, null)]
        [InlineData(null, null)]
        public void EachGodHasItsInfusionItem(string god, string item)
            => Assert.Equal(item, Infusions.ItemOf(god));

        [Theory]
        [InlineData("AttributeInfusedLiquidFrost", true)]
        [InlineData("attributeinfusedliquidfrost", false)]
        public void OnlyTheWholeRealmInfusionsGrantEveryGod(string attribute, bool every)
            => Assert.Equal(every, Infusions.IsEveryGod(attribute));
    }
}
