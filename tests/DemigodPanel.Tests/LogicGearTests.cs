/*
 * Tests GearRules, the per-god weapon and armor rules that return verdicts, and GearGuide, which
 * ranks those rules for display. Hold builds the probe of a held weapon from skill and item type.
 * Lines reduces rule lists to their translation keys, so whole lists can be compared in order.
 */
using System.Linq;
using DemigodPanel.Logic;
using Xunit;

namespace DemigodPanel.Tests
{
    // The gear verdicts behind the Perks armor page, the item tooltips and the kit warnings.
    public class LogicGearTests
    {
        private static WeaponProbe Hold(int skill, int itemType, bool bare = false)
            => new WeaponProbe { Skill = skill, ItemType = itemType, Bare = bare };

        private static string[] Lines(System.Collections.Generic.IEnumerable<WeaponRule> rules)
            => rules.Select(r => r.Line).ToArray();

        [Fact]
        public void FavouredWeaponClearsMissing()
        {
            // Thor holding a two-handed club is favoured: the sledge line applies and the
            // one-handed club line does not, while the bear and two-handed aura lines are
            // conditional.
            var v = GearRules.Weapon(GearRules.For("thor"), Hold(GearIds.Clubs, GearIds.TwoHanded), false);
            Assert.True(v.Favoured);
            Assert.Empty(v.Missing);
            Assert.Contains("$dgp_gx_thor_sledge", Lines(v.Gets));
            Assert.DoesNotContain("$dgp_gx_thor_club1h", Lines(v.Gets));
            Assert.Equal(new[] { "$dgp_gx_bear", "$dgp_gx_thor_aura2h" }, Lines(v.Conditional));
        }

        [Fact]
        public void UnfavouredWeaponListsEveryBestAsMissing()
        {
            // A bow is not favoured, so every Best line is reported missing and only the arrows
            // line applies.
            var v = GearRules.Weapon(GearRules.For("thor"), Hold(GearIds.Bows, GearIds.Bow), false);
            Assert.False(v.Favoured);
            Assert.Equal(new[] { "$dgp_gx_thor_club1h", "$dgp_gx_thor_sledge", "$dgp_gx_thor_himminafl" }, Lines(v.Missing));
            Assert.Equal(new[] { "$dgp_gx_thor_arrows" }, Lines(v.Gets));
        }

        [Fact]
        public void NoSpeedDropsSpeedRulesFromEveryList()
        {
            // A true last argument removes the aura line from the conditional list.
            var v = GearRules.Weapon(GearRules.For("thor"), Hold(GearIds.Clubs, GearIds.TwoHanded), true);
            Assert.Equal(new[] { "$dgp_gx_bear" }, Lines(v.Conditional));
            Assert.Empty(v.Missing);
        }

        [Fact]
        public void BareFistWithoutClawsIsATrade()
        {
            // Fenrir unarmed without claws trades the fist line and lists claws as missing, while
            // a bare hand counts as favoured.
            var v = GearRules.Weapon(GearRules.For("fenrir"), Hold(GearIds.Unarmed, GearIds.TwoHanded), false);
            Assert.Equal(new[] { "$dgp_gx_fenrir_fist" }, Lines(v.Trades));
            Assert.Equal(new[] { "$dgp_gx_fenrir_claws" }, Lines(v.Missing));
            Assert.True(GearRules.Weapon(GearRules.For("fenrir"), Hold(GearIds.Unarmed, GearIds.TwoHanded, bare: true), false).Favoured);
        }

        /// <summary>
        /// NoHeavy holds at 0 heavy pieces, and TwoHeavy fails at 1 and holds at 3. Each set need
        /// is met only by its own set.
        /// </summary>
        [Theory]
        [InlineData(ArmorNeed.NoHeavy, 0, false, false, true)]
        [InlineData(ArmorNeed.NoHeavy, 1, false, false, false)]
        [InlineData(ArmorNeed.TwoHeavy, 3, false, false, true)]
        [InlineData(ArmorNeed.TwoHeavy, 1, false, false, false)]
        [InlineData(ArmorNeed.SetFenris, 0, true, false, true)]
        [InlineData(ArmorNeed.SetFenris, 0, false, true, false)]
        [InlineData(ArmorNeed.SetBerserker, 0, false, true, true)]
        public void ArmorNeedIsMetByWhatIsWorn(ArmorNeed need, int heavy, bool fenris, bool berserker, bool met)
            => Assert.Equal(met, GearRules.Satisfied(need, new ArmorState { Heavy = heavy, FenrisSet = fenris, BerserkerSet = berserker }));

        [Fact]
        public void ArmorOutcomesFollowRuleOrder()
        {
            // Fenrir's armor rules come back in order, each with an Active flag. With no heavy
            // pieces and the Fenris set worn, only the Berserker rule is inactive. Brokkr has no
            // armor rules.
            var outcomes = GearRules.Armor(GearRules.For("fenrir"), new ArmorState { Heavy = 0, FenrisSet = true });
            Assert.Equal(new[] { ArmorNeed.NoHeavy, ArmorNeed.NoHeavy, ArmorNeed.SetFenris, ArmorNeed.SetBerserker }, outcomes.Select(o => o.Rule.Need));
            Assert.Equal(new[] { true, true, true, false }, outcomes.Select(o => o.Active));
            Assert.Empty(GearRules.Armor(GearRules.For("brokkr"), default));
        }

        [Fact]
        public void GearIsLookedUpIgnoringCase()
        {
            // The lookup returns the same object whatever the case, and unknown or null names give
            // null.
            Assert.Same(GearRules.For("thor"), GearRules.For("Thor"));
            Assert.Null(GearRules.For("odin"));
            Assert.Null(GearRules.For(null));
        }

        [Fact]
        public void ChangedKitDemotesBestToGoodAndKeepsItsShapes()
        {
            // The predicate keeps a line when it returns true. Dropping the axes line demotes
            // every Best rule, so the club is no longer favoured, nothing is missing, and the
            // sledge rule loses its Kind.
            var changed = GearRules.ForChangedKit(GearRules.For("thor"), s => s != "$dgp_gx_thor_axes", false);
            Assert.DoesNotContain(changed.Weapons, r => r.Tier == Tier.Best || r.Line == "$dgp_gx_thor_axes");
            var v = GearRules.Weapon(changed, Hold(GearIds.Clubs, GearIds.TwoHanded), false);
            Assert.False(v.Favoured);
            Assert.Empty(v.Missing);
            var sledge = Assert.Single(v.Gets, r => r.Line == "$dgp_gx_thor_sledge");
            Assert.Null(sledge.Kind);
            Assert.Equal(Movement.Capped, changed.Movement);
            // Capped movement stays unless the bear movement line is removed.
            Assert.Equal(Movement.Normal, GearRules.ForChangedKit(GearRules.For("thor"), s => s != "$dgp_tt_move_bear", false).Movement);
        }

        [Fact]
        public void ChangedKitKeepsArmorFreeOnlyWhenAsked()
        {
            var hel = GearRules.For("hel");
            // Hel's ArmorFree movement survives only when the third argument is true. Dropping her
            // regen line leaves one armor rule, and a null kit gives null.
            Assert.Equal(Movement.ArmorFree, GearRules.ForChangedKit(hel, _ => true, true).Movement);
            Assert.Equal(Movement.Normal, GearRules.ForChangedKit(hel, _ => true, false).Movement);
            Assert.Single(GearRules.ForChangedKit(hel, s => s != "$dgp_tt_hel_regen", true).Armor);
            Assert.Null(GearRules.ForChangedKit(null, _ => true, true));
        }

        [Fact]
        public void GuideRanksRulesAndNamesFamiliesWithNoBonus()
        {
            // Thor's guide has three Best rules and three conditional ones, and it names shields
            // as the only family with no bonus. Without speed rules, one conditional rule is left
            // and four more families lose their bonus.
            var guide = GearGuide.For(GearRules.For("thor"));
            Assert.Equal(3, guide.Best.Count);
            Assert.Equal(3, guide.When.Count);
            Assert.Equal(new[] { "$dgp_fam_shields" }, guide.NoBonus);
            var noSpeed = GearGuide.For(GearRules.For("thor"), true);
            Assert.Single(noSpeed.When);
            Assert.Equal(new[] { "$dgp_fam_knives", "$dgp_fam_fists", "$dgp_fam_staffs", "$dgp_fam_pickaxes", "$dgp_fam_shields" }, noSpeed.NoBonus);
            Assert.Single(GearGuide.For(GearRules.For("fenrir")).Costs);
        }

        /// <summary>
        /// The threshold lies between these two values: -0.05 is heavy and -0.045 is not.
        /// </summary>
        [Theory]
        [InlineData(-0.05f, true)]
        [InlineData(-0.045f, false)]
        public void HeavyIsStrictlyBelowTheThreshold(float modifier, bool heavy)
            => Assert.Equal(heavy, GearIds.IsHeavy(modifier));
    }
}
