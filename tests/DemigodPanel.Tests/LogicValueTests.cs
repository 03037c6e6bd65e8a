/*
 * Exercises Values and ModFactors. Values evaluates named formulas such as shared.wolf_health from
 * an ISettingSource and a ValueContext. ModFactors turns server modifiers and two infusions into
 * multipliers for each modifier kind. LogicSettings serves as the source: a dictionary of id/value
 * pairs in which any other id reads as absent, so each test lists exactly the settings a formula
 * may read. TryEvaluate fails on a missing read or a zero divisor and can report the modifier
 * kinds it applied. Scales and ReadsOf expose whether a value changes with level and which
 * settings the chosen branch read.
 */
using System.Collections.Generic;
using DemigodPanel.Logic;
using Xunit;

namespace DemigodPanel.Tests
{
    // A settings source from id/value pairs; any other id is absent.
    internal sealed class LogicSettings : ISettingSource
    {
        private readonly Dictionary<string, double> _values = new Dictionary<string, double>();

        public LogicSettings(params (string Id, double Value)[] pairs)
        {
            // A later pair with the same id overwrites the earlier one.
            foreach (var (id, value) in pairs) _values[id] = value;
        }

        /// <summary>
        /// An absent id returns false with the default value, which is how tests make a formula
        /// fail on a missing setting.
        /// </summary>
        public bool TryGet(string id, out double value) => _values.TryGetValue(id, out value);
    }

    // The configured-value formulas and the server modifiers and infusions that scale them.
    public class LogicValueTests
    {
        /// <summary>
        /// Passes the id as the assertion message, so a failing case names its formula.
        /// </summary>
        private static double Eval(string id, ISettingSource s, ValueContext c)
        {
            Assert.True(Values.TryEvaluate(id, s, c, out var value), id);
            return value;
        }

        /// <summary>
        /// Takes server damage and healing as percentages, plus each infusion's bonus percentages.
        /// The two flags switch each infusion's contribution on.
        /// </summary>
        private static ModFactors Mods(double damage, double healing, double frostDamage, double frostHealing,
            double morgenDamage, double morgenHealth, bool frost = true, bool morgen = true)
            => ModFactors.From(new LogicSettings(
                ("Configs.SpecialDamageModifier", damage), ("Configs.SpecialHealingModifier", healing),
                ("AttributeInfusedLiquidFrost.BonusDamage", frostDamage), ("AttributeInfusedLiquidFrost.BonusHealing", frostHealing),
                ("AttributeInfusedMorgenHeart.BonusDamage", morgenDamage), ("AttributeInfusedMorgenHeart.BonusHealth", morgenHealth)),
                frost, morgen);

        [Theory]
        [InlineData("shared.wolf_health", "AbilityWolf.Health")]
        [InlineData("shared.wolf_damage", "AbilityWolf.Damage")]
        [InlineData("hel.minion_damage", "AbilityMinions.Damage")]
        public void SummonCurvesFloorTheLevel(string id, string prefix)
        {
            // With coefficient 1 and a 0-to-1000 curve, level 50.9 gives 500, the value at level
            // 50, because the level is floored.
            var s = new LogicSettings((prefix + "Coefficient", 1), (prefix + "AtBaseLevel", 0), (prefix + "AtMaxLevel", 1000));
            Assert.Equal(500, Eval(id, s, new ValueContext(50.9)));
        }

        [Fact]
        public void GhostTakesItsShareOfTheFlooredMinionDamage()
        {
            var s = new LogicSettings(("AbilityMinions.DamageCoefficient", 1), ("AbilityMinions.DamageAtBaseLevel", 0),
                ("AbilityMinions.DamageAtMaxLevel", 1000), ("AbilityMinions.GhostDamageModifier", 50));
            // Level 41.9 floors to 41, giving minion damage 410. The ghost modifier of 50 takes
            // half of it: 205.
            Assert.Equal(205, Eval("hel.ghost_damage", s, new ValueContext(41.9)));
        }

        [Theory]
        [InlineData(100, 13.4)]    // 30 - 10 reduction, then the full Unarmed discount
        [InlineData(0, 0)]         // a reduction past the cost leaves nothing
        public void TorpedoEitrTakesTheUnarmedDiscount(double unarmed, double eitr)
        {
            var s = new LogicSettings(("AbilityLightningTorpedo.AbilityEitrCost", 30),
                ("AbilityLightningTorpedo.InfusedAbilityEitrCostReduction", unarmed == 0 ? 40 : 10));
            // 30 − 10 = 20, and 13.4 / 20 = 0.67, the factor left at Unarmed 100. A reduction of
            // 40 would push the cost below zero, so it clamps to 0.
            Assert.Equal(eitr, Eval("brokkr.torpedo_eitr", s, new ValueContext(10, unarmed, true)), 6);
        }

        [Fact]
        public void TorpedoSavingIsTheUnclampedReductionDiscounted()
        {
            var s = new LogicSettings(("AbilityLightningTorpedo.InfusedAbilityEitrCostReduction", 40));
            // The saving keeps the full 40 even though it exceeds the cost, then takes the same
            // factor: 40 × 0.67 = 26.8.
            Assert.Equal(26.8, Eval("brokkr.torpedo_eitr_saved", s, new ValueContext(10, 100)), 6);
        }

        [Fact]
        public void ShieldReductionScalesWithDifficulty()
        {
            var s = new LogicSettings(("AbilityElementalShield.ReducedBaseDamage", 10),
                ("AbilityElementalShield.ReducedDamagePerLevel", 1), ("Configs.Difficulty", 2));
            // At level 10 the reduction is 10 + 10 × 1 = 20. Difficulty setting 2 raises it by
            // half, to 30.
            Assert.Equal(30, Eval("shared.shield_reduction", s, new ValueContext(10)), 6);
        }

        /// <summary>
        /// The factor is not linear in the position: 1.25 at 1, but only 1.5 at 2.5.
        /// </summary>
        [Theory]
        [InlineData(0, 1.0)]
        [InlineData(1, 1.25)]
        [InlineData(2.5, 1.5)]
        [InlineData(5, 2.0)]
        public void DifficultyPositionGivesItsFactor(double position, double factor)
            => Assert.Equal(factor, Values.DifficultyFactor(position));

        [Fact]
        public void AirSecondsFollowTheExperienceModifier()
        {
            var s = new LogicSettings(("DemigodHraesvelgr.SkillDemigodXpGliding", 2), ("Configs.SkillDemigodExperienceModifier", 200));
            // The result, 25, does not change with level, so Scales reports false even though the
            // formula evaluates.
            Assert.Equal(25, Eval("hraesvelgr.air_seconds", s, new ValueContext(0)));
            Assert.False(Values.Scales("hraesvelgr.air_seconds", s, new ValueContext(0)));
        }

        [Theory]
        [InlineData(100, 37, 68)]
        [InlineData(40, 90, 50)]   // a max at or below the base gives the base
        public void MaxEnergyGrowsInWholeSteps(double max, double level, double energy)
        {
            var s = new LogicSettings(("Configs.EnergyAtBaseLevel", 50), ("Configs.EnergyAtMaxLevel", max));
            // Level 37 with a max of 100 lands on 68, a whole number. A max of 40, below the base,
            // yields the base 50.
            Assert.Equal(energy, Eval("shared.max_energy", s, new ValueContext(level)));
        }

        [Fact]
        public void ClawDamageUsesUnarmedSkillAndTheSlashModifier()
        {
            var s = new LogicSettings(("AttributeTitanArms.ReplacePunchingWithClawing", 1), ("AttributeTitanArms.DisplayNaturalClawsWhenUnarmed", 1),
                ("AttributeTitanArms.SlashDamageModifier", 80), ("AttributeTitanArms.PunchDamageBase", 10),
                ("AttributeTitanArms.PunchDamagePerLevelAdder", 0.5), ("AttributeTitanArms.PunchDamagePerLevelMultiplier", 0.002));
            // (10 + 20 * 0.5) * (1 + 50 * 0.002) * 0.8 = 17.6 per type, two types.
            Assert.Equal(35.2, Eval("fenrir.claw_damage", s, new ValueContext(20, 50)), 6);
        }

        [Fact]
        public void MissingSettingOrZeroDivisorFailsTheValue()
        {
            // Bomb damage also needs DamagePerLevel, so one missing read fails the whole value. A
            // zero tool-tier divisor fails it too, rather than producing a number.
            Assert.False(Values.TryEvaluate("brokkr.bomb_damage", new LogicSettings(("AbilityBomb.BaseDamage", 10)), new ValueContext(5), out _));
            var s = new LogicSettings(("AttributeTitanArms.PunchToolTierBase", 3), ("AttributeTitanArms.PunchToolTierDivisor", 0));
            Assert.False(Values.TryEvaluate("fenrir.tool_tier", s, new ValueContext(5, 57.3), out _));
        }

        [Fact]
        public void FormulaReportsTheKindsItReadAndScalesWithLevel()
        {
            var s = new LogicSettings(("AbilityBomb.BaseDamage", 10), ("AbilityBomb.DamagePerLevel", 2));
            // Base 10 + 10 × 2 = 30 is then multiplied by server damage 1.5 and Liquid Frost 1.2.
            // Kinds reports DamageFlat as the kind applied, and an unknown id never scales.
            var c = new ValueContext(10) { Mods = Mods(150, 100, 20, 0, 0, 0, morgen: false) };
            Assert.True(Values.TryEvaluate("brokkr.bomb_damage", s, c, out var value, out var kinds));
            Assert.Equal(30 * 1.5 * 1.2, value, 6);
            Assert.Equal(ModKind.DamageFlat, kinds);
            Assert.True(Values.Scales("brokkr.bomb_damage", s, c));
            Assert.False(Values.Scales("no.such_id", s, c));
        }

        [Theory]
        [InlineData("AbilityBomb.BaseDamage", 100, 180)]                   // DamageFlat: server damage and Frost
        [InlineData("AbilityHolyHeal.HealAmountAtBaseLevel", 100, 132)]    // HealingFlat: server healing and Frost healing
        [InlineData("AttributeSneaky.BackstabBonusModifier", 130, 145)]    // override DamageExcess: only the excess over 100
        [InlineData("AbilityWolf.HealthCoefficient", 2, 2)]                // override None: untouched
        public void PlainSettingTakesItsTableKind(string id, double raw, double shown)
        {
            // Bomb: 100 × 1.5 × 1.2 = 180. Heal: 100 × 1.1 × 1.2 = 132. Backstab keeps 100 and
            // scales only its excess of 30 by server damage, 30 × 1.5 = 45, giving 145.
            var c = new ValueContext(1) { Mods = Mods(150, 110, 20, 20, 0, 0, morgen: false) };
            Assert.Equal(shown, Eval(id, new LogicSettings((id, raw)), c), 6);
        }

        [Fact]
        public void ReadsOfFollowsTheBranchTaken()
        {
            var s = new LogicSettings();
            // With empty settings each read fails, so the list ends at the first setting the
            // branch touched. A plain setting id reads only itself.
            Assert.Equal(new[] { "AbilityHolySun.InfusedAoeDamageRadius" }, Values.ReadsOf("eir.holy_sun_radius", s, new ValueContext(1, 0, true)));
            Assert.Equal(new[] { "AttributeTitanArms.ReplacePunchingWithClawing" }, Values.ReadsOf("fenrir.claws", s, new ValueContext(1)));
            Assert.Equal(new[] { "Some.Setting" }, Values.ReadsOf("Some.Setting", s, new ValueContext(1)));
        }

        [Fact]
        public void FactorsMultiplyBySourceAndKind()
        {
            // SummonDamage is 1.5 × 1.2 × 1.1 (server, Frost, Morgen damage) = 1.98, while
            // SummonHealth takes only Morgen health, 1.3. DamageFlat is 1.5 × 1.2, and HealingFlat
            // is Frost healing 1.1 with server healing at 100. Plain Damage is server-only. A
            // default value and a null source both give 1.
            var m = Mods(150, 100, 20, 10, 10, 30);
            Assert.Equal(1.98, m.Of(ModKind.SummonDamage), 6);
            Assert.Equal(1.3, m.Of(ModKind.SummonHealth), 6);
            Assert.Equal(1.8, m.Of(ModKind.DamageFlat), 6);
            Assert.Equal(1.1, m.Of(ModKind.HealingFlat), 6);
            Assert.Equal(1.5, m.Of(ModKind.Damage), 6);
            Assert.Equal(1, default(ModFactors).Of(ModKind.Damage));
            Assert.Equal(1, ModFactors.From(null, true, true).Of(ModKind.SummonDamage));
        }

        [Theory]
        [InlineData(ModKind.DamageExcess, 130, 145)]
        [InlineData(ModKind.Damage, 80, 120)]
        [InlineData(ModKind.None, 80, 80)]
        public void ExcessKindsScaleOnlyTheDistanceFrom100(ModKind kind, double raw, double shown)
            => Assert.Equal(shown, Mods(150, 100, 0, 0, 0, 0).Apply(kind, raw), 6);

        [Fact]
        public void OnlySourcesThatChangeAFactorAreActiveAndCredited()
        {
            // Server damage 100 and Frost healing 0 change no factor, so neither is active or
            // credited. A mask of kinds collects the sources of each kind in it, and Movement
            // takes none here.
            var m = Mods(100, 120, 20, 0, 0, 0);
            Assert.Equal(Boost.LiquidFrost | Boost.ServerHealing, m.Active);
            Assert.Equal(Boost.LiquidFrost, m.SourcesOf(ModKind.SummonDamage));
            Assert.Equal(Boost.LiquidFrost | Boost.ServerHealing, m.SourcesOf(ModKind.HealingFlat | ModKind.Damage));
            Assert.Equal(Boost.None, m.SourcesOf(ModKind.Movement));
        }

        [Fact]
        public void InfusionsReportTheirBonusAndServerItsWholeFactor()
        {
            // Frost reports 20 on DamageFlat, but 10, its healing figure, once HealingFlat is in
            // the mask. Morgen Heart reports its health or damage bonus per kind. The server
            // reports its whole 150, not the excess over 100.
            var m = Mods(150, 100, 20, 10, 5, 30);
            Assert.Equal(20, m.PercentOf(Boost.LiquidFrost, ModKind.DamageFlat), 6);
            Assert.Equal(10, m.PercentOf(Boost.LiquidFrost, ModKind.HealingFlat | ModKind.DamageFlat), 6);
            Assert.Equal(30, m.PercentOf(Boost.MorgenHeart, ModKind.SummonHealth), 6);
            Assert.Equal(5, m.PercentOf(Boost.MorgenHeart, ModKind.SummonDamage), 6);
            Assert.Equal(150, m.PercentOf(Boost.ServerDamage, ModKind.Damage), 6);
        }
    }
}
