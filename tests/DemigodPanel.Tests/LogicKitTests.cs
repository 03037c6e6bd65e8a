/*
 * Pins the rules for deciding whether two god kits offer the same powers, and which text describes
 * them. KitEntry normalises skill lists and compares entries in two ways. Kit compares whole
 * ability and trait sets. ShippedKits picks the god whose text describes an entry. KitText gates
 * template ids and level-text lines on an ownership predicate that the caller supplies. Each test
 * builds its inputs directly, so the cases read as worked examples of those rules.
 */
using DemigodPanel.Logic;
using Xunit;

namespace DemigodPanel.Tests
{
    // What a changed kit hides: kit comparison, power-gated template ids and level-text lines.
    public class LogicKitTests
    {
        [Fact]
        public void SpecialAttackSkillsAreSortedAndDeduplicated()
        {
            // Only the SPECIAL_ATTACK slot keeps a skill list. Here 5, 0, 1, 5 becomes 1, 5: zero
            // is dropped, duplicates merge and the order is ascending. The air variant and the
            // numbered slots keep no skills at all.
            var a = KitEntry.Ability("AbilityX", "SPECIAL_ATTACK", new[] { 5, 0, 1, 5 }, null, null);
            Assert.Equal(new[] { 1, 5 }, a.Skills);
            // SameAs compares the normalised list, so an entry written already sorted equals the
            // raw one above.
            Assert.True(a.SameAs(KitEntry.Ability("AbilityX", "SPECIAL_ATTACK", new[] { 1, 5 }, null, null)));
            Assert.Empty(KitEntry.Ability("AbilityX", "SPECIAL_ATTACK_AIR", new[] { 5 }, null, null).Skills);
            Assert.Empty(KitEntry.Ability("AbilityX", "SLOT_1", new[] { 5 }, null, null).Skills);
        }

        [Fact]
        public void SlotPowersDifferingOnlyInSlotAreTheSameForText()
        {
            var one = KitEntry.Ability("AbilityX", "SLOT_1", null, "t", "p");
            var two = KitEntry.Ability("AbilityX", "SLOT_2", null, "t", "p");
            // SameAs counts the slot, while SameForText ignores a difference between numbered
            // slots. Moving to the SPECIAL_ATTACK slot still breaks text equality, so the slot
            // family matters even there.
            Assert.False(one.SameAs(two));
            Assert.True(one.SameForText(two));
            Assert.False(one.SameForText(KitEntry.Ability("AbilityX", "SPECIAL_ATTACK", null, "t", "p")));
        }

        [Fact]
        public void SamePowersIgnoresOrderButNotKind()
        {
            var a = KitEntry.Ability("AbilityA", "SLOT_1", null, null, null);
            var b = KitEntry.Ability("AbilityB", "SLOT_2", null, null, null);
            var t = KitEntry.Trait("AttributeC", "x");
            var kit = new Kit("God", false, new[] { a, b }, new[] { t });
            // Ability order within a kit does not matter. Dropping the trait list (null) does make
            // the kits differ, so traits take part in the comparison.
            Assert.True(kit.SamePowers(new Kit("God", false, new[] { b, a }, new[] { t })));
            Assert.False(kit.SamePowers(new Kit("God", false, new[] { a, b }, null)));
            // Has matches on kind as well as id, so a trait named like an owned ability is not
            // found. HasClass finds the trait by its id alone.
            Assert.False(kit.Has(KitEntry.Trait("AbilityA", null)));
            Assert.True(kit.HasClass("AttributeC"));
        }

        [Fact]
        public void TextGodPrefersTheAskingGodsOwnKit()
        {
            // Uses the shipped data, so this test needs Thor's kit to exist and to hold at least
            // one ability.
            var kit = ShippedKits.Of("Thor");
            Assert.NotNull(kit);
            var entry = kit.Abilities[0];
            Assert.Equal("Thor", ShippedKits.TextGod("Thor", entry));
            // Odin asking about Thor's entry still gets Thor, the god whose kit holds it. An entry
            // that no shipped kit holds gives null.
            Assert.Equal("Thor", ShippedKits.TextGod("Odin", entry));
            Assert.Null(ShippedKits.TextGod("Thor", KitEntry.Trait("AttributeNobody", null)));
        }

        /// <summary>
        /// Only an Ability or Attribute name followed by a dot counts. A bare name, a leading dot
        /// or a Configs prefix gives null.
        /// </summary>
        [Theory]
        [InlineData("AbilityWolf.Damage", "AbilityWolf")]
        [InlineData("AttributeTitanArms.X", "AttributeTitanArms")]
        [InlineData("Configs.Difficulty", null)]
        [InlineData("AbilityWolf", null)]
        [InlineData(".Ability", null)]
        public void PowerOfNamesTheAbilityOrAttribute(string id, string power)
            => Assert.Equal(power, KitText.PowerOf(id));

        [Fact]
        public void TemplateFitsOnlyWhenItsPowersAreOwned()
        {
            // Empty settings suffice here, since the outcomes below turn on the ownership
            // predicate alone.
            var s = new LogicSettings();
            var c = new ValueContext(10);
            bool NoWolf(string p) => p != "AbilityWolf";
            // A shared id that depends on the wolf and a direct AbilityWolf id both fail when the
            // wolf is not owned.
            Assert.False(KitText.Fits("Wolf {shared.wolf_health} HP", NoWolf, s, c));
            Assert.False(KitText.Fits("{AbilityWolf.HealthAtBaseLevel}", NoWolf, s, c));
            // Ids for owned powers, literal {=n} numbers and @ tags never block a template.
            Assert.True(KitText.Fits("Bomb {brokkr.bomb_damage} {=3} {@tag}", NoWolf, s, c));
            // An id tied to no power passes even when nothing is owned, and a null predicate
            // admits everything.
            Assert.True(KitText.Fits("Energy {shared.max_energy}", _ => false, s, c));
            Assert.True(KitText.Fits("{shared.wolf_health}", null, s, c));
        }

        [Fact]
        public void LevelTextDropsGatedLinesOnTheEnglishLayout()
        {
            bool NoGolem(string p) => p != "AbilityElementalGolem";
            // The god name matches in any case. Kept lines rejoin with newlines, so with the golem
            // unowned, 'bombs\ngolem' keeps only 'bombs'.
            Assert.Equal("bombs", KitText.LevelText("brokkr", "bombs\ngolem", NoGolem));
            Assert.Equal("a", KitText.LevelText("Brokkr", "a\nb\nc", NoGolem));
            // When no line survives, the result is null rather than an empty string.
            Assert.Null(KitText.LevelText("Brokkr", "a\nb\nc", _ => false));
            Assert.Null(KitText.LevelText("Brokkr", "bombs\ngolem", _ => false));
            Assert.Equal("golem", KitText.LevelText("Brokkr", "bombs\ngolem", p => p == "AbilityElementalGolem"));
            Assert.Equal("bombs\ngolem", KitText.LevelText("Brokkr", "bombs\ngolem", _ => true));
            // A god whose lines are not gated gets its text back unchanged, even with nothing
            // owned.
            Assert.Equal("Odin", KitText.LevelText("Odin", "Odin", _ => false));
        }
    }
}
