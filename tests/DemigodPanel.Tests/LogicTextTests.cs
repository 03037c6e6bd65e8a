/*
 * Pins CardTemplate and the text helpers around it. Render fills {id} placeholders from settings
 * and a level context and drops any line it cannot fill. It also honours {?id} and {!id} line
 * conditions and hands each placeholder to an optional markup callback, collecting them in a list.
 * Detail builds the now, next, top and cap lines of a figure's tooltip, and Ids lists a template's
 * placeholders. ElementWords, ElementColours and TooltipJoin are checked for element tinting,
 * colour lookup and section joining.
 */
using System.Collections.Generic;
using DemigodPanel.Logic;
using Xunit;

namespace DemigodPanel.Tests
{
    // Card templates, element colours and tooltip joins.
    public class LogicTextTests
    {
        /// <summary>
        /// At level 5 these give brokkr.bomb_damage 10 + 5 × 2 = 20, and at level 100 they give
        /// 210. No golem settings exist, so golem ids cannot be filled. The torpedo reduction is
        /// zero for the condition test.
        /// </summary>
        private static readonly LogicSettings Bomb = new LogicSettings(("AbilityBomb.BaseDamage", 10), ("AbilityBomb.DamagePerLevel", 2),
            ("AbilityLightningTorpedo.InfusedAbilityEitrCostReduction", 0));

        [Fact]
        public void TemplateDropsLinesItCannotFill()
        {
            // The golem line vanishes because its value is missing, and {=3} prints the literal 3.
            // The |less suffix turns the bomb figure into 80%.
            var text = CardTemplate.Render("Hit {brokkr.bomb_damage} dmg\nGolem {brokkr.golem_health}\n{=3} bombs, {brokkr.bomb_damage|less}", Bomb, new ValueContext(5), null);
            Assert.Equal("Hit 20 dmg\n3 bombs, 80%", text);
        }

        [Fact]
        public void ConditionsKeepLinesOnZeroOrNonZero()
        {
            // {?id} keeps its line only when the value is non-zero, and {!id} only when it is
            // zero. The reduction is 0 and the golem value is missing, so only 'no saving'
            // survives.
            var t = "{?AbilityLightningTorpedo.InfusedAbilityEitrCostReduction}saves\n{!AbilityLightningTorpedo.InfusedAbilityEitrCostReduction}no saving\n{?brokkr.golem_health}x";
            Assert.Equal("no saving", CardTemplate.Render(t, Bomb, new ValueContext(5), null));
        }

        [Fact]
        public void PlaceholdersReachTheMarkupWithUnitAndScaling()
        {
            var found = new List<Placeholder>();
            // The callback wraps every placeholder's text, including a tag's empty text. The found
            // list records each one in order with its unit, tag flag and whether it scales with
            // level.
            var text = CardTemplate.Render("{brokkr.bomb_damage|+n} {@icon} {brokkr.bomb_damage|more}", Bomb, new ValueContext(5), p => "[" + p.Text + "]", found);
            Assert.Equal("[+20] [] [-80%]", text);
            Assert.True(found[0].Scales);
            Assert.True(found[1].IsTag);
            Assert.Equal(Unit.PlusPercent, found[2].Unit);
        }

        [Fact]
        public void IdsListsEveryPlaceholderInOrder()
            => Assert.Equal(new[] { "a.b", "c", "d", "@t", "=3" }, CardTemplate.Ids("x {a.b|pct} {?c} {!d} {@t} {=3}"));

        [Fact]
        public void DetailShowsNowNextTopAndCap()
        {
            var d = new CardTemplate.DetailText { Now = "now {0} at {1}", Next = "next {0}", AtMax = "max {0}", Capped = "cap {0} {1}" };
            // Next uses the following whole level, so level 5.7 gives 10 + 5.7 × 2 = 21.4 now and
            // 22 at level 6. AtMax shows the level-100 value. Capped appears only when a cap level
            // and trophy are passed.
            Assert.Equal("now 21.4 at 5\nnext 22\nmax 210\ncap 5 T", CardTemplate.Detail("brokkr.bomb_damage", Unit.Number, Bomb, new ValueContext(5.7), d, 5, "T"));
            // At level 99 the next value already equals the top value, so the AtMax line is left
            // out.
            Assert.Equal("now 208 at 99\nnext 210", CardTemplate.Detail("brokkr.bomb_damage", Unit.Number, Bomb, new ValueContext(99), d));
            // A figure that cannot be evaluated yields an empty string.
            Assert.Equal("", CardTemplate.Detail("brokkr.golem_health", Unit.Hp, Bomb, new ValueContext(5), d));
        }

        /// <summary>
        /// Only whole element words are tinted and capitalised. Words already inside colour tags,
        /// words within longer names such as Blood Slash or Fire Giant, and partial words stay as
        /// they are.
        /// </summary>
        [Theory]
        [InlineData("deals fire damage", "deals <color=#FF6B3D>Fire</color> damage")]
        [InlineData("a slash hit", "a <color=#FF4D6D>Slash</color> hit")]
        [InlineData("adds True Damage", "adds <color=#FFFFFF>True Damage</color>")]
        [InlineData("fires and frosty", "fires and frosty")]
        [InlineData("<color=#000>fire</color> fire", "<color=#000>fire</color> <color=#FF6B3D>Fire</color>")]
        [InlineData("his Blood Slash", "his Blood Slash")]
        [InlineData("a Fire Giant", "a Fire Giant")]
        public void ElementWordsAreTintedAsWholeWordsOnly(string text, string tinted)
            => Assert.Equal(tinted, ElementWords.Tint(text));

        /// <summary>
        /// Pierce folds into the colour used for slash above, and an unknown id falls back to
        /// FFFFFF.
        /// </summary>
        [Theory]
        [InlineData("pierce", "FF4D6D")]
        [InlineData("lightning", "5C9AFF")]
        [InlineData("unknown", "FFFFFF")]
        public void ElementColourFoldsPhysicalAliases(string id, string hex)
            => Assert.Equal(hex, ElementColours.HexOf(id));

        /// <summary>
        /// The text's trailing newlines go and the section supplies the break, giving Heal then
        /// Cost. An empty text drops the section's leading newlines, and a null section returns the
        /// text as is.
        /// </summary>
        [Theory]
        [InlineData("Heal\n\n", "\nCost", "Heal\nCost")]
        [InlineData("", "\n\nCost", "Cost")]
        [InlineData("Heal", null, "Heal")]
        public void TooltipSectionJoinsWithItsOwnSpacing(string text, string section, string joined)
            => Assert.Equal(joined, TooltipJoin.After(text, section));
    }
}
