/*
 * Keeps a registry of closed-form formulas, keyed by string id, that turn configured settings and
 * a context into one displayed number. The static constructor fills the registry through Def once.
 * After that, TryEvaluate, ReadsOf and Scales each run a formula against a per-thread ValueInputs
 * scratch that is given the call's source and context first and inspected afterwards. Ids with no
 * formula fall back to Scratch.Effective. Many formulas share a few shapes: base plus per-level
 * times v.L, a linear blend between base and max settings, or a Pow curve that is floored and then
 * multiplied by a v.F factor. The Speed builder and the rounding helpers are reused across gods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DemigodPanel.Logic
{
    /// Closed-form configured-value expressions, keyed by a formula id (separate from tooltip
    /// keys).
    /// <summary>
    /// The evaluator. One registry, two callers: the tooltip weaves come from <see cref="TryEvaluate"/>,
    /// the config HUD asks <see cref="Scales"/> to decide what to show. Each entry names the source line
    /// its formula follows.
    /// </summary>
    public static class Values
    {
        /// <summary>
        /// Filled only during static construction. Def writes through the indexer, so a repeated id
        /// replaces the earlier entry instead of throwing. Lookups use the default string comparer,
        /// so ids must match exactly, including case.
        /// </summary>
        private static readonly Dictionary<string, ValueDef> Defs = new Dictionary<string, ValueDef>();

        /// <summary>
        /// One scratch input object per thread, so evaluations running on different threads do not
        /// share the bound source, Missing, Kinds or the Read sink.
        /// </summary>
        [ThreadStatic] private static ValueInputs _scratch;
        /// <summary>
        /// Created lazily on first use in each thread, because a ThreadStatic field starts null on
        /// every thread. Each later access on that thread returns the same instance.
        /// </summary>
        private static ValueInputs Scratch => _scratch ?? (_scratch = new ValueInputs());

        /// <summary>
        /// Runs once, before the first use of any member, and registers every formula: the shared
        /// ids first, then each god's set.
        /// </summary>
        static Values()
        {
            DefineShared();
            // Several shared.* ids are registered inside god definers rather than DefineShared.
            // The prefix only names the id; every entry lands in the same dictionary.
            DefineGods();
        }

        #region Definition helpers

        /// Shared mechanics, noted in every god tooltip that uses them.
        private static void DefineShared()
        {
            // SE_Demigod.cs GetMaxEnergy
            Def("shared.max_energy", Unit.Number, v =>
            {
                double at0   = v.S("Configs.EnergyAtBaseLevel");
                double span  = v.S("Configs.EnergyAtMaxLevel") - at0;
                // A max that is not above the base means no growth. Returning here also keeps the
                // 100.0 / span below from dividing by zero or flipping sign.
                if (span <= 0) return at0;
                // EnergyAtBaseLevel 50 and EnergyAtMaxLevel 150 give span 100, so each whole unit
                // of v.L adds one. With v.L at 37.6 this yields Floor(37.6 / 1) + 50 = 87.
                return Math.Floor(v.L / (100.0 / span)) + at0;
            }, "SE_Demigod.cs GetMaxEnergy");

            // AttributeDeerEndurance.cs:55
            Def("shared.deer_stamina_regen", Unit.PlusPercent, v =>
            {
                double a = v.S("AttributeDeerEndurance.StaminaRegenerationAtBaseLevel");
                double b = v.S("AttributeDeerEndurance.StaminaRegenerationAtMaxLevel");
                // Linear blend from base to max over v.L 0..100, less 100, so a setting of 100
                // reads as zero. Base 110, max 150 and v.L 50 give 110 + 40 × 0.5 − 100 = 30.
                return a + (b - a) * (v.L / 100.0) - 100.0;
            }, "AttributeDeerEndurance.cs:55");

            // AbilityHealOverTime.cs:132
            Def("shared.heal_over_time", Unit.HpPerSecond, v =>
            {
                double a = v.S("AbilityHealOverTime.HealAmountPerSecAtBaseLevel");
                double b = v.S("AbilityHealOverTime.HealAmountPerSecAtMaxLevel");
                // The same linear blend per second, with the whole rate then scaled by
                // v.F(ModKind.HealingFlat).
                return (a + (b - a) * (v.L / 100.0)) * v.F(ModKind.HealingFlat);
            }, "AbilityHealOverTime.cs:132");

            // Power curve over the floored v.L: 0 gives the base setting, 100 gives the max, and
            // the coefficient bends the path between them. Base 100, max 500, coefficient 2 and
            // v.L 50.7 give 0.25 × 400 + 100 = 200.
            Def("shared.wolf_health", Unit.Hp, v =>
            {
                double c = Pow(Floor(v.L) / 100.0, v.S("AbilityWolf.HealthCoefficient"))
                         * (v.S("AbilityWolf.HealthAtMaxLevel") - v.S("AbilityWolf.HealthAtBaseLevel"))
                         + v.S("AbilityWolf.HealthAtBaseLevel");
                // FloorTo(c, 5) drops to the multiple of five at or below c before the
                // SummonHealth factor is applied. With coefficient 1.5, the same inputs give about
                // 241.4, which becomes 240.
                return FloorTo(c, 5) * v.F(ModKind.SummonHealth);
            }, "AbilityWolf.cs:343");
            Def("shared.wolf_damage", Unit.Number, v =>
            {
                double c = Pow(Floor(v.L) / 100.0, v.S("AbilityWolf.DamageCoefficient"))
                         * (v.S("AbilityWolf.DamageAtMaxLevel") - v.S("AbilityWolf.DamageAtBaseLevel"))
                         + v.S("AbilityWolf.DamageAtBaseLevel");
                // Damage follows the same curve with its own keys, but is floored to a whole
                // number instead of a multiple of five.
                return Floor(c) * v.F(ModKind.SummonDamage);
            }, "AbilityWolf.cs:357");
        }

        /// <summary>
        /// Calls one definer per god. Order matters only if two of them registered the same id, in
        /// which case the later call would win.
        /// </summary>
        private static void DefineGods()
        {
            DefineBrokkr(); DefineEir(); DefineFenrir(); DefineFreyja(); DefineHel();
            DefineHraesvelgr(); DefineKvasir(); DefineNjord(); DefineSurtr(); DefineThor(); DefineUllr();
        }

        #endregion

        /// Every defined formula, for the producer-contract audit.
        public static IEnumerable<ValueDef> All => Defs.Values;

        /// <summary>
        /// Looks up a definition without evaluating it. Returns false for ids that TryEvaluate
        /// would instead read as a plain setting.
        /// </summary>
        public static bool TryGet(string id, out ValueDef def) => Defs.TryGetValue(id, out def);

        private static void Def(string id, Unit unit, Func<ValueInputs, double> formula, string source)
        {
            // Bundles the id, display unit, formula and source reference into a ValueDef. The
            // formula receives the per-thread scratch as its only input.
            Defs[id] = new ValueDef(id, unit, formula, source);
        }

        /// <summary>
        /// Evaluate a registered value against a context. Ids without a formula are read as the effective
        /// setting of that name. Returns false when the formula read something the source or state didn't
        /// carry, or the result is not a finite number.
        /// </summary>
        public static bool TryEvaluate(string id, ISettingSource source, ValueContext context, out double value)
            => TryEvaluate(id, source, context, out value, out _);

        /// <summary>Same, and tells the caller which kinds the formula read.</summary>
        public static bool TryEvaluate(string id, ISettingSource source, ValueContext context, out double value, out ModKind kinds)
        {
            // Reset gets this call's source and context before the formula makes any read. The
            // same Scratch instance is used for the formula and for reading Kinds and Missing
            // afterwards.
            Scratch.Reset(source, context);
            // Registered ids run their formula; any other id goes to Scratch.Effective. An unknown
            // id is therefore not an error at this point, and is judged only by Missing and the
            // finite check.
            value = Defs.TryGetValue(id, out var def) ? def.Formula(Scratch) : Scratch.Effective(id);
            kinds = Scratch.Kinds;
            // Kinds and Missing are read only after the formula has run, because reads made during
            // evaluation set them. The value is still written out when this returns false. A zero
            // divisor among the settings (tool_tier, air_seconds) or Pow of a negative base yields
            // NaN or infinity instead of throwing, and so gives false.
            return !Scratch.Missing && !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// Every setting a formula reads, by evaluating it against a sink that records each key
        /// and discards the value.
        public static List<string> ReadsOf(string id, ISettingSource source, ValueContext context)
        {
            var reads = new List<string>();
            // An id with no formula reads just the setting of its own name, so the list is that id
            // alone and the scratch is never touched.
            if (!Defs.TryGetValue(id, out var def)) { reads.Add(id); return reads; }
            Scratch.Reset(source, context);
            // Reads are recorded only along the branch this context takes. A formula that tests
            // v.Infused or Claws lists only the keys on the chosen side, and Claws omits its
            // second key when the first test fails.
            Scratch.Read = reads;
            // The finally clears the sink even if the formula throws, so later evaluations on this
            // thread do not keep appending to this list.
            try { def.Formula(Scratch); }      // evaluated only to harvest reads; result discarded
            finally { Scratch.Read = null; }
            return reads;
        }

        /// Whether a formula's value depends on the character level at all, probed at two ends.
        /// Absent an id, a value is a configured number: level-invariant by nature.
        public static bool Scales(string id, ISettingSource source, ValueContext context)
        {
            // Ids with no formula would fall through to the plain setting read in TryEvaluate, which
            // ignores the level; the caller's numeric scan is the fallback.
            if (!Defs.ContainsKey(id)) return false;
            // Both probes must succeed. A formula that fails at either end, or is equal at levels
            // 0 and 100, counts as level-invariant. The 1e-6 tolerance absorbs floating-point
            // noise. A value that rounds to the same number at both ends, such as a floored armor
            // bonus with a tiny per-level rate, counts as not scaling.
            return TryEvaluate(id, source, context.AtLevel(0), out var lo)
                && TryEvaluate(id, source, context.AtLevel(100), out var hi)
                && Math.Abs(hi - lo) > 1e-6;
        }
        #region Rounding helpers (match the game)

        /// <summary>
        /// Floor rounds toward negative infinity, so −2.5 becomes −3, not −2.
        /// </summary>
        internal static double Floor(double v) => Math.Floor(v);

        // FloorTo(v, 5) — used by wolf HP and Golem/Surtling HP
        internal static double FloorTo(double v, double step) => Math.Floor(v / step) * step;

        /// <summary>
        /// Formulas pass Floor(v.L) / 100 as the base. At v.L 0 that base is 0, and Pow(0, p) is 0
        /// for positive p, which leaves just the base-level setting. With p of 0 it is 1, so the
        /// curve returns the max setting at every v.L.
        /// </summary>
        internal static double Pow(double v, double p) => Math.Pow(v, p);

        /// <summary>
        /// Used to clamp eitr costs at zero and the Fenrir block armor at one.
        /// </summary>
        internal static double Max(double a, double b) => Math.Max(a, b);

        /// Multiplier for the configured difficulty position.
        internal static double DifficultyFactor(double position)
        {
            // The position is rounded with Math.Round's default halves-to-even rule before the
            // switch. So 2.5 lands on 2 (1.5), 3.5 lands on 4 (2.0), and 3.4 lands on 3 (1.75).
            switch ((int)Math.Round(position))
            {
                case 1:  return 1.25;
                case 2:  return 1.5;
                case 3:  return 1.75;
                case 4:
                case 5:
                case 6:  return 2.0;
                // Zero, negatives and anything above 6 all give 1.0, so an out-of-range position
                // leaves the value unscaled.
                default: return 1.0;
            }
        }

        #endregion

        #region Per-god definitions

        /// <summary>
        /// Both settings must be positive. &amp;&amp; stops at the first, so the second key is read
        /// only when the first passes. Claws stand in for a weapon when clawing replaces punching and
        /// natural claws are shown when unarmed.
        /// </summary>
        private static bool Claws(ValueInputs v) =>
            v.S("AttributeTitanArms.ReplacePunchingWithClawing") > 0 &&
            v.S("AttributeTitanArms.DisplayNaturalClawsWhenUnarmed") > 0;

        /// AttributeTitanArms.cs per-type damage, rounded to one decimal.
        // One damage type, one hit: (PunchDamageBase + level * Adder) * (1 + U * Multiplier), scaled by
        // SlashDamageModifier/100 on the claw path (plain punches keep a factor of 1).
        private static double ClawPerType(ValueInputs v)
        {
            // res is the only difference between the claw and punch damage paths.
            // SlashDamageModifier 80 makes the claw value 0.8 of the punch value, while plain
            // punches use 1.
            double res = Claws(v) ? v.S("AttributeTitanArms.SlashDamageModifier") / 100.0 : 1.0;
            // Per-hit base before any multiplier. PunchDamageBase 10 and adder 0.1 with v.L 50
            // give raw 15.
            double raw = v.S("AttributeTitanArms.PunchDamageBase") + v.L * v.S("AttributeTitanArms.PunchDamagePerLevelAdder");
            // Scaled by 1 + v.U × multiplier, then rounded to one decimal by ×10, Math.Round, ÷10.
            // Raw 15, v.U 20 and multiplier 0.01 give 15 × 1.2 = 18.0. Halves round to even, so
            // 12.25 gives 122.5, which becomes 122, shown as 12.2.
            return Math.Round(raw * (v.U * v.S("AttributeTitanArms.PunchDamagePerLevelMultiplier") + 1.0) * res * 10.0) / 10.0;
        }

        /// AttributeTitanArms.cs: heavy keys are POSITIVE penalty percentages.
        private static double AttackSpeed(ValueInputs v, bool heavy)
        {
            // Claws is evaluated once and reused, so the speed key and the penalty key always come
            // from the same path.
            bool claws = Claws(v);
            double m = claws ? v.S("AttributeTitanArms.SlashSpeedMultiplier") / 100.0
                             : v.S("AttributeTitanArms.PunchSpeedMultiplier") / 100.0;
            // Heavy armor applies a percentage cut. Punching with m 0.8 and a penalty of 25 gives
            // 0.8 × 0.75 = 0.6, then 2.0 × 0.6 = 1.2, which the heavy line shows as +20%.
            if (heavy) m *= 1.0 - (claws ? v.S("AttributeTitanArms.SlashSpeedPenaltyOnHeavyArmor")
                                         : v.S("AttributeTitanArms.PunchSpeedPenaltyOnHeavyArmor")) / 100.0;
            // The claw base is 1.15 and the punch base is 2.0; it comes after the penalty, so it
            // scales the already reduced speed. Example: punching with m = 0.8
            // gives 1.6, which the heavy speed line shows as +60%.
            return (claws ? 1.15 : 2.0) * m;
        }

        // -- Brokkr ----------------------------------------------------------

        private static void DefineBrokkr()
        {
            // Both v.L and the product are floored. Per-level 1.5 with v.L 33.7 gives Floor(1.5 ×
            // 33) = Floor(49.5) = 49.
            Def("brokkr.carry", Unit.Plus, v => Floor(v.S("AttributeTitanStrength.BonusCarryWeightPerLevel") * Floor(v.L)),
                "AttributeTitanStrength.cs:63");
            // Shows the drain modifier as its gap from 100, so a modifier of 75 reads as 25.
            Def("brokkr.attack_stamina", Unit.Percent, v => 100.0 - v.S("AttributeTitanStrength.StaminaDrainModifierFromAttacking"),
                "SE_Demigod.cs:697");
            // Same 100-minus form for the crossbow reload modifier: 60 shows as 40.
            Def("brokkr.reload_shorter", Unit.Percent, v => 100.0 - v.S("AttributeThunderForger.ReloadSpeedModifierCrossbows"),
                "AttributeThunderForger.cs:127");

            // Base plus per-level times the unfloored v.L, then the DamageFlat factor. Most
            // ability damage ids below repeat this shape with their own keys.
            Def("brokkr.bomb_damage", Unit.Number, v => (v.S("AbilityBomb.BaseDamage") + v.S("AbilityBomb.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat),
                "AbilityBomb.cs:253");

            // The cost drops by the infused reduction only when v.Infused is set. Max clamps it at
            // zero before EitrMath.AttackCharge is applied with v.U, so cost 20 with reduction 25
            // while infused becomes 0, not −5.
            Def("brokkr.torpedo_eitr", Unit.Number, v =>
                EitrMath.AttackCharge(Max(0, v.S("AbilityLightningTorpedo.AbilityEitrCost") - (v.Infused ? v.S("AbilityLightningTorpedo.InfusedAbilityEitrCostReduction") : 0)), v.U),
                "AbilityLightningTorpedo.cs:145");
            // The saved amount is the configured reduction itself, charged the same way. It
            // ignores v.Infused and is not clamped.
            Def("brokkr.torpedo_eitr_saved", Unit.Number, v =>
                EitrMath.AttackCharge(v.S("AbilityLightningTorpedo.InfusedAbilityEitrCostReduction"), v.U),
                "AbilityLightningTorpedo.cs:171-179");
            Def("brokkr.torpedo_damage", Unit.Number, v => (v.S("AbilityLightningTorpedo.BaseDamage") + v.S("AbilityLightningTorpedo.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat),
                "AbilityLightningTorpedo.cs:163");

            // Same power-curve shape as the wolf summon, using the golem's own keys.
            Def("brokkr.golem_damage", Unit.Number, v =>
            {
                double c = Pow(Floor(v.L) / 100.0, v.S("AbilityElementalGolem.DamageCoefficient"))
                         * (v.S("AbilityElementalGolem.DamageAtMaxLevel") - v.S("AbilityElementalGolem.DamageAtBaseLevel"))
                         + v.S("AbilityElementalGolem.DamageAtBaseLevel");
                return Floor(c) * v.F(ModKind.SummonDamage);
            }, "AbilityElementalGolem.cs:122");
            // Health floors to a step of 5, while the damage entry just above floors to a whole
            // number.
            Def("brokkr.golem_health", Unit.Hp, v =>
            {
                double c = Pow(Floor(v.L) / 100.0, v.S("AbilityElementalGolem.HealthCoefficient"))
                         * (v.S("AbilityElementalGolem.HealthAtMaxLevel") - v.S("AbilityElementalGolem.HealthAtBaseLevel"))
                         + v.S("AbilityElementalGolem.HealthAtBaseLevel");
                return FloorTo(c, 5) * v.F(ModKind.SummonHealth);   // bare FloorTo, no round
            }, "AbilityElementalGolem.cs:123");

            // Base plus per-level, scaled by DamageFlat, then doubled.
            Def("brokkr.nano_damage", Unit.Number, v => 2.0 * (v.S("AbilityNanoCube.BaseDamage") + v.S("AbilityNanoCube.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat),
                "AbilityNanoCube.cs:166");
            // The cluster pulses twice a second.
            Def("brokkr.nano_heal", Unit.HpPerSecond, v =>
                2.0 * (v.S("AbilityNanoCube.HealAmountAtBaseLevel") + (v.S("AbilityNanoCube.HealAmountAtMaxLevel") - v.S("AbilityNanoCube.HealAmountAtBaseLevel")) * v.L / 100.0) * v.F(ModKind.HealingFlat),
                "AbilityNanoCube.cs:176");
            // Linear blend per second from base to max, without the doubling that the nano heal
            // uses.
            Def("brokkr.stone_heal", Unit.HpPerSecond, v =>
                (v.S("AbilityStoneShield.HealAmountPerSecAtBaseLevel") + (v.S("AbilityStoneShield.HealAmountPerSecAtMaxLevel") - v.S("AbilityStoneShield.HealAmountPerSecAtBaseLevel")) * v.L / 100.0) * v.F(ModKind.HealingFlat),
                "AbilityStoneShield.cs:148");

            // Speed sums the listed bonus settings and applies the Movement factor once.
            Def("brokkr.speed", Unit.PlusPercent, v => Speed(v, "AttributeSturdyLegs.BonusMovementSpeed"),
                "SE_Demigod.cs:613");
        }

        // -- Eir -------------------------------------------------------------

        private static void DefineEir()
        {
            // Floors the whole sum while leaving v.L unfloored. Base 5, per-level 0.3 and v.L 10.9
            // give Floor(8.27) = 8.
            Def("shared.valkyrie_block", Unit.Plus, v => Floor(v.S("AttributeValkyrie.BonusBlockArmorShieldBase") + v.S("AttributeValkyrie.BonusBlockArmorShieldPerLevel") * v.L), "AttributeValkyrie.cs:131");
            // Floors v.L first and then the product. Per-level 2.5 with v.L 10.9 gives Floor(2.5 ×
            // 10) = 25.
            Def("shared.eagle_carry",    Unit.Plus, v => Floor(v.S("AttributeEagleStrength.BonusCarryWeightPerLevel") * Floor(v.L)), "AttributeEagleStrength.cs:60");

            Def("eir.holy_strike_damage", Unit.Number, v => (v.S("AbilityHolyStrike.BaseDamage") + v.S("AbilityHolyStrike.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityHolyStrike.cs:135");
            // Same infused reduction and zero clamp as the torpedo, but the result is not passed
            // through EitrMath.AttackCharge.
            Def("eir.holy_strike_eitr", Unit.Number, v => Max(0, v.S("AbilityHolyStrike.AbilityEitrCost") - (v.Infused ? v.S("AbilityHolyStrike.InfusedAbilityEitrCostReduction") : 0)), "AbilityHolyStrike.cs:145");

            // Twice the base plus per-level value, then DamageFlat.
            Def("eir.holy_sun_damage", Unit.Number, v => 2.0 * (v.S("AbilityHolySun.BaseDamage") + v.S("AbilityHolySun.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityHolySun.cs:314");
            // Picks one radius setting by v.Infused, and only the chosen key is read. There is no
            // level term, so Scales treats it as invariant.
            Def("eir.holy_sun_radius", Unit.Meters, v => v.Infused ? v.S("AbilityHolySun.InfusedAoeDamageRadius") : v.S("AbilityHolySun.AoeDamageRadius"), "AbilityHolySun.cs:163");

            // A single heal amount, blended linearly from base to max over v.L 0..100 and scaled
            // by HealingFlat.
            Def("eir.heal", Unit.Hp, v => (v.S("AbilityHolyHeal.HealAmountAtBaseLevel") + (v.S("AbilityHolyHeal.HealAmountAtMaxLevel") - v.S("AbilityHolyHeal.HealAmountAtBaseLevel")) * v.L / 100.0) * v.F(ModKind.HealingFlat), "AbilityHolyHeal.cs:104");

            // Shared with both Eir shields.
            Def("shared.shield_reduction", Unit.Number, v =>
                (v.S("AbilityElementalShield.ReducedBaseDamage") + v.S("AbilityElementalShield.ReducedDamagePerLevel") * v.L) * DifficultyFactor(v.S("Configs.Difficulty")),
                "AbilityElementalShield.cs:180");
            // Reflection is per-level only, so it is zero at v.L 0. Unlike the reduction above, it
            // is not scaled by DifficultyFactor.
            Def("shared.shield_reflect", Unit.Number, v => v.S("AbilityElementalShield.InfusedReflectedDamagePerLevel") * v.L * v.F(ModKind.DamageFlat), "AbilityElementalShield.cs:190");

            // Half the shared reflect value: per-level 2 with v.L 30 gives 30 before DamageFlat.
            Def("eir.shield_reflect_half", Unit.Number, v => v.S("AbilityElementalShield.InfusedReflectedDamagePerLevel") * v.L / 2.0 * v.F(ModKind.DamageFlat), "SE_ElementalShield.cs:132");

            Def("eir.speed", Unit.PlusPercent, v => Speed(v, "AttributeHareLegs.BonusMovementSpeed"), "SE_Demigod.cs:605");
        }

        // -- Fenrir ----------------------------------------------------------

        private static void DefineFenrir()
        {
            // Returns the Claws test as 1 or 0.
            Def("fenrir.claws",    Unit.Number,      v => Claws(v) ? 1 : 0,           "AttributeTitanArms.cs:474");
            // Twice the one-type damage from ClawPerType, then DamageFlat.
            Def("fenrir.claw_damage", Unit.Number,    v => 2.0 * ClawPerType(v) * v.F(ModKind.DamageFlat), "AttributeTitanArms.cs:395");
            // Converts a speed factor into a percent over 1. A factor of 1.6 gives 60, and a
            // factor below 1 gives a negative value.
            Def("fenrir.claw_speed",  Unit.PlusPercent,   v => (AttackSpeed(v, false) - 1) * 100, "NorseDemigods.cs:1387");
            Def("fenrir.claw_speed_heavy", Unit.PlusPercent, v => (AttackSpeed(v, true) - 1) * 100,  "AttributeTitanArms.cs:376");
            // v.U is floored before the base is added, then the quotient is floored. v.U 47.8,
            // base 3 and divisor 25 give Floor(50 / 25) = 2.
            Def("fenrir.tool_tier",   Unit.Number,    v => Floor((Floor(v.U) + v.S("AttributeTitanArms.PunchToolTierBase")) / v.S("AttributeTitanArms.PunchToolTierDivisor")), "AttributeTitanArms.cs:430");
            // ClawPerType scales damage by 1 + v.U × multiplier, so at v.U 100 the added fraction
            // is multiplier × 100, and one more ×100 turns it into a percent. A multiplier of 0.01
            // gives 100.
            Def("fenrir.unarmed_bonus", Unit.PlusPercent, v => v.S("AttributeTitanArms.PunchDamagePerLevelMultiplier") * 100.0 * 100.0, "AttributeTitanArms.cs:395");
            Def("fenrir.speed", Unit.PlusPercent, v => Speed(v, "AttributeWolfSpeed.BonusMovementSpeed", "AttributeHareLegs.BonusMovementSpeed"), "SE_Demigod.cs:605");

            // Same double floor as the carry bonuses: per-level 0.5 with v.L 21.9 gives
            // Floor(10.5) = 10.
            Def("fenrir.frost_armor", Unit.Plus, v => Floor(v.S("AttributeFrostBody.BonusArmorPerLevel") * Floor(v.L)), "AttributeFrostBody.cs:79, NorseDemigods.cs:923-926");
            // Per-level times the unfloored v.L, with a floor of 1. At v.L 0 the result is 1, and
            // rate 0.05 with v.L 40 gives 2.
            Def("fenrir.block_armor", Unit.Number, v => Max(v.S("AttributeTitanArms.BlockArmorPerLevel") * v.L, 1), "NorseDemigods.cs:879");

            // Slash PvE damage
            Def("fenrir.slash_damage", Unit.Number, v =>
            {
                bool claws = Claws(v);
                // Uses the same claw/punch choice as AttackSpeed, but without the heavy penalty or
                // the base factor.
                double speed = claws ? v.S("AttributeTitanArms.SlashSpeedMultiplier") / 100.0 : v.S("AttributeTitanArms.PunchSpeedMultiplier") / 100.0;
                // Claws count as two damage types and punches as 1.5.
                double numberOfDamageTypes = claws ? 2.0 : 1.5;
                // On the claw path, per-type 18, DamageFlat 1, speed 1.0 and
                // DamageModifierToEnemies 50 give 18 × 1 × 1.0 × 2 × 0.5 = 18.
                return ClawPerType(v) * v.F(ModKind.DamageFlat) * speed * numberOfDamageTypes * 2.0 / 2.0 * v.S("AbilitySlash.DamageModifierToEnemies") / 100.0;
            }, "AbilitySlash.cs:176");
            Def("fenrir.frost_nova", Unit.Number, v => (v.S("AbilityFrostNova.BaseDamage") + v.S("AbilityFrostNova.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityFrostNova.cs");
            Def("fenrir.ice_shards", Unit.Number, v => (v.S("AbilityIceshards.BaseDamage") + v.S("AbilityIceshards.BaseDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityIceshards.cs:119");
            Def("fenrir.ice_shards_eitr", Unit.Number, v => Max(0, v.S("AbilityIceshards.AbilityEitrCost") - (v.Infused ? v.S("AbilityIceshards.InfusedAbilityEitrCostReduction") : 0)), "AbilityIceshards.cs:144");
            // Aura damage is per-level only, so it is zero at v.L 0.
            Def("fenrir.enraged_aura", Unit.Number, v => v.S("AbilityEnraged.InfusedAuraDamagePerLevel") * v.L * v.F(ModKind.DamageFlat), "AbilityEnraged.cs");

            // Scales the punch XP setting by v.L / 100: XP 5 at v.L 40 gives 2.
            Def("fenrir.xp_per_hit", Unit.Number, v => v.L * v.S("DemigodFenrir.SkillDemigodXpPunch") / 100.0, "DemigodFenrir.cs:71");
            // Product of the two settings over 100. It does not read v.L: 10 and 50 give 5.
            Def("fenrir.wolf_xp", Unit.Number, v => v.S("DemigodFenrir.SkillDemigodXpInflictedDmg") *
                                                  v.S("DemigodFenrir.WolfHitExperienceMultiplier") / 100.0, "SE_Wolf.cs:109");
        }

        // -- Freyja ----------------------------------------------------------

        private static void DefineFreyja()
        {
            // Infused reduction with the zero clamp, and no AttackCharge.
            Def("freyja.javelin_eitr", Unit.Number, v => Max(0, v.S("AbilityPoisonJavelin.AbilityEitrCost") - (v.Infused ? v.S("AbilityPoisonJavelin.InfusedAbilityEitrCostReduction") : 0)), "AbilityPoisonJavelin.cs:137");
            Def("freyja.javelin_damage", Unit.Number, v => (v.S("AbilityPoisonJavelin.BaseDamage") + v.S("AbilityPoisonJavelin.BaseDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityPoisonJavelin.cs:112");

            // Shared dash scalars.
            Def("shared.dash_range", Unit.Meters, v => v.S("AbilityDash.TeleportRangeAtBaseLevel") + (v.S("AbilityDash.TeleportRangeAtMaxLevel") - v.S("AbilityDash.TeleportRangeAtBaseLevel")) / 100.0 * v.L, "AbilityDash.cs:249");
            Def("shared.dash_damage", Unit.Number, v => (v.S("AbilityDash.HitEnemiesBaseDamage") + v.S("AbilityDash.HitEnemiesDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityDash.cs:239");

            Def("freyja.cloud_damage", Unit.Number, v => (v.S("AbilityPoisonCloud.BaseDamage") + v.S("AbilityPoisonCloud.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityPoisonCloud.cs:166");
            // Floors base plus per-level times the floored v.L before SummonDamage. Base 4,
            // per-level 0.25 and v.L 9.9 give Floor(6.25) = 6.
            Def("freyja.squito_damage", Unit.Number, v => Floor(v.S("AbilityPoisonCloud.DeathsquitoBaseDamage") + v.S("AbilityPoisonCloud.DeathsquitoDamagePerLevel") * Floor(v.L)) * v.F(ModKind.SummonDamage), "AbilityPoisonCloud.cs:131");
            // Count comes from one of two settings, chosen by v.Infused. There is no level term.
            Def("freyja.squito_count", Unit.Number, v => v.Infused ? v.S("AbilityPoisonCloud.InfusedDeathsquitoSpawnCount") : v.S("AbilityPoisonCloud.DeathsquitoSpawnCount"), "AbilityPoisonCloud.cs:108");

            // Growth percent as base plus per-level times v.L.
            Def("freyja.wisp_growth", Unit.Percent, v => v.S("AbilityNatureWisp.CultivatingSpeedBase") + v.S("AbilityNatureWisp.CultivatingSpeedPerLevel") * v.L, "AbilityNatureWisp.cs:584");
            // Time falls linearly from the base setting to the max setting. Base 10, max 4 and v.L
            // 50 give 10 − 6 × 0.5 = 7 s.
            Def("freyja.wisp_wood", Unit.Seconds, v => v.S("AbilityNatureWisp.GatheringTimeAtBaseLevel") - (v.S("AbilityNatureWisp.GatheringTimeAtBaseLevel") - v.S("AbilityNatureWisp.GatheringTimeAtMaxLevel")) * v.L / 100.0, "AbilityNatureWisp.cs:594");

            Def("freyja.speed", Unit.PlusPercent, v => Speed(v, "AttributeWolfSpeed.BonusMovementSpeed", "AttributeHareLegs.BonusMovementSpeed"), "SE_Demigod.cs:605");
        }

        // -- Hel -------------------------------------------------------------

        private static void DefineHel()
        {
            Def("hel.speed", Unit.PlusPercent, v => Speed(v, "AttributeFoxLegs.BonusMovementSpeed"), "SE_Demigod.cs:601");
            // Adds the shroud bonus to the fox-legs bonus before the single Movement factor.
            Def("hel.speed_shrouded", Unit.PlusPercent, v => Speed(v, "AttributeFoxLegs.BonusMovementSpeed", "AttributePhantomShroud.BonusMovementSpeed"), "SE_Demigod.cs:609");

            Def("hel.soul_reaper_damage", Unit.Number, v => (v.S("AttributeSoulReaper.BaseDamage") + v.S("AttributeSoulReaper.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AttributeSoulReaper.cs:82-85");

            // Minions.ApplyUpgrade  unit HP is FloorTo(c, 5)
            Def("hel.minion_health", Unit.Hp, v =>
            {
                // Same power curve and step-5 floor as the other summon health values, using the
                // minion keys.
                double c = Pow(Floor(v.L) / 100.0, v.S("AbilityMinions.HealthCoefficient"))
                         * (v.S("AbilityMinions.HealthAtMaxLevel") - v.S("AbilityMinions.HealthAtBaseLevel"))
                         + v.S("AbilityMinions.HealthAtBaseLevel");
                return FloorTo(c, 5) * v.F(ModKind.SummonHealth);
            }, "AbilityMinions.cs:178");
            // Minion damage curve, floored to a whole number.
            Def("hel.minion_damage", Unit.Number, v =>
            {
                double c = Pow(Floor(v.L) / 100.0, v.S("AbilityMinions.DamageCoefficient"))
                         * (v.S("AbilityMinions.DamageAtMaxLevel") - v.S("AbilityMinions.DamageAtBaseLevel"))
                         + v.S("AbilityMinions.DamageAtBaseLevel");
                return Floor(c) * v.F(ModKind.SummonDamage);
            }, "AbilityMinions.cs:177");
            Def("hel.ghost_damage", Unit.Number, v =>
            {
                // Recomputes the minion damage curve from the same keys.
                double c = Pow(Floor(v.L) / 100.0, v.S("AbilityMinions.DamageCoefficient"))
                         * (v.S("AbilityMinions.DamageAtMaxLevel") - v.S("AbilityMinions.DamageAtBaseLevel"))
                         + v.S("AbilityMinions.DamageAtBaseLevel");
                // The floored curve is taken at GhostDamageModifier percent. A curve of 41.7 with
                // modifier 50 gives 41 × 0.5 = 20.5 before SummonDamage.
                return Floor(c) * v.S("AbilityMinions.GhostDamageModifier") / 100.0 * v.F(ModKind.SummonDamage);
            }, "AbilityMinions.cs:208");

            Def("hel.decay_damage", Unit.Number, v => (v.S("AbilityDecayAura.AoeDamageBase") + v.S("AbilityDecayAura.AoeDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityDecayAura.cs:223");

            Def("hel.meteor_damage", Unit.Number, v => (v.S("AbilityMeteor.BaseDamage") + v.S("AbilityMeteor.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityMeteor.cs");
            Def("hel.acid_bolt_damage", Unit.Number, v => (v.S("AbilityAcidBolt.BaseDamage") + v.S("AbilityAcidBolt.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityAcidBolt.cs:109");
            // Infused reduction with the zero clamp, and no AttackCharge; the meteor cost on the
            // next line works the same way.
            Def("hel.acid_bolt_eitr", Unit.Number, v => Max(0, v.S("AbilityAcidBolt.AbilityEitrCost") - (v.Infused ? v.S("AbilityAcidBolt.InfusedAbilityEitrCostReduction") : 0)), "AbilityAcidBolt.cs:124");
            Def("hel.meteor_eitr", Unit.Number, v => Max(0, v.S("AbilityMeteor.AbilityEitrCost") - (v.Infused ? v.S("AbilityMeteor.InfusedAbilityEitrCostReduction") : 0)), "AbilityMeteor.cs:165");

            // The explosion is per-level only and starts at zero.
            Def("hel.sacrifice_explosion", Unit.Number, v => v.S("AbilitySacrifice.InfusedDamagePerLevel") * v.L * v.F(ModKind.DamageFlat), "AbilitySacrifice.cs");
        }

        // -- Hraesvelgr ------------------------------------------------------

        private static void DefineHraesvelgr()
        {
            // Sums the eagle and hare bonuses before the Movement factor.
            Def("hraesvelgr.speed", Unit.PlusPercent, v => Speed(v, "AttributeEagleAgility.BonusMovementSpeed", "AttributeHareLegs.BonusMovementSpeed"), "SE_Demigod.cs:597");
            // Aura sums eagle + hare + wind-aura bonus
            Def("hraesvelgr.speed_aura", Unit.PlusPercent, v => Speed(v, "AttributeEagleAgility.BonusMovementSpeed", "AttributeHareLegs.BonusMovementSpeed", "AttributeWindAura.BonusMovementSpeed"), "SE_Demigod.cs:629");

            // Drain modifier shown as its gap from 100.
            Def("hraesvelgr.attack_stamina", Unit.Percent, v => 100.0 - v.S("AttributeEagleEndurance.StaminaDrainModifierFromAttacking"), "SE_Demigod.cs:693");

            Def("hraesvelgr.wisp_damage", Unit.Number, v => (v.S("AbilityEnergyWisp.BaseDamage") + v.S("AbilityEnergyWisp.BaseDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityEnergyWisp.cs:865");
            Def("hraesvelgr.wisp_heal", Unit.HpPerSecond, v =>
                (v.S("AbilityEnergyWisp.HealAmountPerSecAtBaseLevel") + (v.S("AbilityEnergyWisp.HealAmountPerSecAtMaxLevel") - v.S("AbilityEnergyWisp.HealAmountPerSecAtBaseLevel")) * v.L / 100.0) * v.F(ModKind.HealingFlat),
                "AbilityEnergyWisp.cs:855");

            Def("hraesvelgr.shield_heal", Unit.HpPerSecond, v =>
                (v.S("AbilityWindShield.HealAmountAtBaseLevel") + (v.S("AbilityWindShield.HealAmountAtMaxLevel") - v.S("AbilityWindShield.HealAmountAtBaseLevel")) * v.L / 100.0) * v.F(ModKind.HealingFlat),
                "AbilityWindShield.cs:131");

            // Three explosion ticks.
            Def("hraesvelgr.vortex_damage", Unit.Number, v => 3.0 * (v.S("AbilityVortex.ExplosionBaseDamage") + v.S("AbilityVortex.ExplosionDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityVortex.cs:476");
            // Both infused lightning values here are per-level only and start at zero.
            Def("hraesvelgr.cleave_lightning", Unit.Number, v => v.S("AbilityCleave.InfusedDamagePerLevel") * v.L * v.F(ModKind.DamageFlat), "AbilityCleave.cs:179");
            Def("hraesvelgr.whirlwind_lightning", Unit.Number, v => v.S("AbilityWhirlwind.InfusedDamagePerLevel") * v.L * v.F(ModKind.DamageFlat), "AbilityWhirlwind.cs:130");

            // The time needed to reach 100 gliding XP at the configured rate per second.
            // This does not depend on level, so Scales reports it as invariant. Example: xp 2 and
            // modifier 100 give 50 s. A zero in either setting makes TryEvaluate return false.
            Def("hraesvelgr.air_seconds", Unit.Seconds, v => 100.0 / v.S("DemigodHraesvelgr.SkillDemigodXpGliding") / (v.S("Configs.SkillDemigodExperienceModifier") / 100.0), "DemigodHraesvelgr.cs:33");
        }

        // -- Kvasir ----------------------------------------------------------

        private static void DefineKvasir()
        {
            // Floors v.L and then the product, like the carry bonuses.
            Def("kvasir.armor", Unit.Plus, v => Floor(v.S("AttributeRegenerativeFlesh.BonusArmorPerLevel") * Floor(v.L)), "AttributeRegenerativeFlesh.cs:112");
            // The percent cut grows linearly: 0.2 per level at v.L 50 gives 10.
            Def("kvasir.damage_cut", Unit.Percent, v => v.S("AttributeRegenerativeFlesh.DamageTakenReductionPerLevel") * v.L, "AttributeRegenerativeFlesh.cs:130");
            Def("kvasir.reload_shorter", Unit.Percent, v => 100.0 - v.S("AttributeBloodyArcher.ReloadSpeedModifierCrossbows"), "AttributeBloodyArcher.cs:275");

            Def("kvasir.blood_slash", Unit.Number, v => (v.S("AbilityBloodSlash.BaseDamage") + v.S("AbilityBloodSlash.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityBloodSlash.cs:136");

            // Range interpolates from base to max over 100 steps of v.L. Base 5, max 15 and v.L 30
            // give 8 m.
            Def("kvasir.warp_range", Unit.Meters, v => v.S("AbilityWarp.TeleportRangeAtBaseLevel") + (v.S("AbilityWarp.TeleportRangeAtMaxLevel") - v.S("AbilityWarp.TeleportRangeAtBaseLevel")) / 100.0 * v.L, "AbilityWarp.cs:110");

            // Floors per-level times the unfloored v.L.
            Def("kvasir.charm_limit", Unit.Hp, v => Floor(v.S("AbilityCharm.HealthLimitPerLevel") * v.L), "AbilityCharm.cs:207");
            // v.L is floored and the blend is rounded to whole seconds, with halves going to even.
            // Base 10, max 30 and v.L 25.9 give 10 + 20 × 25 / 100 = 15.
            Def("kvasir.charm_duration", Unit.Seconds, v => Math.Round(v.S("AbilityCharm.CharmDurationAtBaseLevel") + (v.S("AbilityCharm.CharmDurationAtMaxLevel") - v.S("AbilityCharm.CharmDurationAtBaseLevel")) * Floor(v.L) / 100.0), "AbilityCharm.cs:197");
            // Adds the two chance settings, with no level term.
            Def("kvasir.tame_while_taming", Unit.Percent, v => v.S("AbilityCharm.TameChance") + v.S("AbilityCharm.TameChanceWhenTaming"), "AbilityCharm.cs:171");

            Def("kvasir.speed_aura", Unit.PlusPercent, v => Speed(v, "AttributeHareLegs.BonusMovementSpeed", "AbilityDarkAura.BonusMovementSpeed"), "SE_Demigod.cs:633");
            Def("kvasir.speed", Unit.PlusPercent, v => Speed(v, "AttributeHareLegs.BonusMovementSpeed"), "SE_Demigod.cs:605");
        }

        // -- Njord -----------------------------------------------------------

        private static void DefineNjord()
        {
            // Floors v.L and then the product.
            Def("shared.bear_carry", Unit.Plus, v => Floor(v.S("AttributeBearStrength.BonusCarryWeightPerLevel") * Floor(v.L)), "AttributeBearStrength.cs:73");
            // Base plus per-level, scaled by the max-force modifier percent, then DamageFlat. A
            // base of 20 plus 1 × 30, with modifier 150, gives 75.
            Def("shared.landing_blast", Unit.Number, v => (v.S("AttributeTitanLegs.LandingImpactDamageBase") + v.S("AttributeTitanLegs.LandingImpactDamagePerLevel") * v.L) *
                v.S("AttributeTitanLegs.LandingImpactModifierAtMaxForce") / 100.0 * v.F(ModKind.DamageFlat), "AttributeTitanLegs.cs:159");

            Def("njord.speed", Unit.PlusPercent, v => Speed(v, "AttributeTitanLegs.BonusMovementSpeed"), "SE_Demigod.cs:617");
            Def("njord.speed_shield", Unit.PlusPercent, v => Speed(v, "AttributeTitanLegs.BonusMovementSpeed", "AttributeWaterShield.BonusMovementSpeed"), "SE_Demigod.cs:625");
            // Halves the regeneration setting before applying HealingFlat.
            Def("njord.shield_heal", Unit.HpPerSecond, v => v.S("AttributeWaterShield.HealthRegeneration") / 2.0 * v.F(ModKind.HealingFlat), "AttributeWaterShield.cs:214");

            Def("njord.bolt_damage", Unit.Number, v => (v.S("AbilityLightningBolt.BaseDamage") + v.S("AbilityLightningBolt.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityLightningBolt.cs:97");
            Def("njord.bolt_eitr", Unit.Number, v => Max(0, v.S("AbilityLightningBolt.AbilityEitrCost") - (v.Infused ? v.S("AbilityLightningBolt.InfusedAbilityEitrCostReduction") : 0)), "AbilityLightningBolt.cs:107");

            Def("njord.sphere_damage", Unit.Number, v => (v.S("AbilityWaterSphere.BaseDamage") + v.S("AbilityWaterSphere.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityWaterSphere.cs:228");
            // Sphere count comes from one of two settings, chosen by v.Infused.
            Def("njord.sphere_count", Unit.Number, v => v.Infused ? v.S("AbilityWaterSphere.InfusedSphereCount") : v.S("AbilityWaterSphere.SphereCount"), "AbilityWaterSphere.cs:183");
            // Twice the base plus per-level value, then DamageFlat.
            Def("njord.tornado_damage", Unit.Number, v => 2.0 * (v.S("AbilityTornado.BaseDamage") + v.S("AbilityTornado.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityTornado.cs:152");

            Def("shared.restoration_heal", Unit.HpPerSecond, v => (v.S("AbilityRestoration.HealthRestoredPerSecondBase") + v.S("AbilityRestoration.HealthRestoredPerSecondPerLevel") * v.L) * v.F(ModKind.HealingFlat), "AbilityRestoration.cs:344");
            Def("shared.restoration_blast", Unit.Number, v => (v.S("AbilityRestoration.EnergyBlastDamageBase") + v.S("AbilityRestoration.EnergyBlastDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityRestoration.cs:334");

            // Same floored curve as the summon damage values, but no modifier factor is applied to
            // the result.
            Def("njord.neck_damage", Unit.Number, v =>
            {
                double c = Pow(Floor(v.L) / 100.0, v.S("AbilityNeck.DamageCoefficient"))
                         * (v.S("AbilityNeck.DamageAtMaxLevel") - v.S("AbilityNeck.DamageAtBaseLevel"))
                         + v.S("AbilityNeck.DamageAtBaseLevel");
                return Floor(c);
            }, "AbilityNeck.cs:156");
            // Per-level only, so zero at v.L 0.
            Def("shared.crush_infused", Unit.Number, v => v.S("AbilityCrush.InfusedDamagePerLevel") * v.L * v.F(ModKind.DamageFlat),
                "AbilityCrush.cs:231");
            // A setting of 150 gives 50, and 100 gives 0.
            Def("njord.wet_regen", Unit.PlusPercent, v => v.S("AttributeAquaticBody.StaminaRegenerationWhenWet") - 100.0,
                "AttributeAquaticBody.cs:171");
        }

        // -- Surtr -----------------------------------------------------------

        private static void DefineSurtr()
        {
            Def("surtr.speed", Unit.PlusPercent, v => Speed(v, "AttributeTitanLegs.BonusMovementSpeed"), "SE_Demigod.cs:617");

            Def("surtr.fireball_damage", Unit.Number, v => (v.S("AbilityFireball.BaseDamage") + v.S("AbilityFireball.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityFireball.cs:103");
            Def("surtr.fireball_eitr", Unit.Number, v => Max(0, v.S("AbilityFireball.AbilityEitrCost") - (v.Infused ? v.S("AbilityFireball.InfusedAbilityEitrCostReduction") : 0)), "AbilityFireball.cs:123");

            Def("surtr.ground_damage", Unit.Number, v => (v.S("AbilityBurningGround.BaseDamage") + v.S("AbilityBurningGround.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityBurningGround.cs:177");
            // The explosion is per-level only, unlike the ground damage above, which has a base.
            Def("surtr.ground_explosion", Unit.Number, v => v.S("AbilityBurningGround.InfusedDamagePerLevel") * v.L * v.F(ModKind.DamageFlat), "AbilityBurningGround.cs:187");

            // Step-5 floored health curve, using the surtling keys.
            Def("surtr.surtling_health", Unit.Hp, v =>
            {
                double c = Pow(Floor(v.L) / 100.0, v.S("AbilitySurtling.HealthCoefficient"))
                         * (v.S("AbilitySurtling.HealthAtMaxLevel") - v.S("AbilitySurtling.HealthAtBaseLevel"))
                         + v.S("AbilitySurtling.HealthAtBaseLevel");
                return FloorTo(c, 5) * v.F(ModKind.SummonHealth);
            }, "AbilitySurtling.cs:110");
            // Whole-number floored damage curve, using the surtling keys.
            Def("surtr.surtling_damage", Unit.Number, v =>
            {
                double c = Pow(Floor(v.L) / 100.0, v.S("AbilitySurtling.DamageCoefficient"))
                         * (v.S("AbilitySurtling.DamageAtMaxLevel") - v.S("AbilitySurtling.DamageAtBaseLevel"))
                         + v.S("AbilitySurtling.DamageAtBaseLevel");
                return Floor(c) * v.F(ModKind.SummonDamage);
            }, "AbilitySurtling.cs:109");

            // Sum of the two settings. There is no v.L term, so Scales reports it as invariant.
            Def("surtr.drain_floor", Unit.Hp, v => v.S("AbilityDrainBlood.HealthPointsPerEnergyPoint") + v.S("AbilityDrainBlood.MinHealthBeforeAbilityStops"),
                "AbilityDrainBlood.cs:137");
        }

        // -- Thor ------------------------------------------------------------

        private static void DefineThor()
        {
            Def("thor.speed", Unit.PlusPercent, v => Speed(v, "AttributeTitanLegs.BonusMovementSpeed"), "SE_Demigod.cs:617");
            // Adds the aura bonus to the titan-legs bonus before the Movement factor.
            Def("thor.speed_aura", Unit.PlusPercent, v => Speed(v, "AttributeTitanLegs.BonusMovementSpeed", "AbilityLightningAura.BonusMovementSpeed"), "SE_Demigod.cs:641");

            Def("thor.strike_damage", Unit.Number, v => (v.S("AbilityLightningStrike.BaseDamage") + v.S("AbilityLightningStrike.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityLightningStrike.cs:207");
            // Same eitr shape as the torpedo: infused reduction, zero clamp, then AttackCharge
            // with v.U.
            Def("thor.strike_eitr", Unit.Number, v => EitrMath.AttackCharge(Max(0, v.S("AbilityLightningStrike.AbilityEitrCost") - (v.Infused ? v.S("AbilityLightningStrike.InfusedAbilityEitrCostReduction") : 0)), v.U), "AbilityLightningStrike.cs:217");
            // The reduction itself, charged by v.U, regardless of v.Infused.
            Def("thor.strike_eitr_saved", Unit.Number, v => EitrMath.AttackCharge(v.S("AbilityLightningStrike.InfusedAbilityEitrCostReduction"), v.U),
                "AbilityLightningStrike.cs:95");

            // Storm  per-second + per-strike
            Def("thor.storm_damage", Unit.Number, v => v.S("AbilityLightningStorm.LightningStrikesPerSecond") * (v.S("AbilityLightningStorm.LightningStrikeDamageBase") + v.S("AbilityLightningStorm.LightningStrikeDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityLightningStorm.cs:186");
            // One strike. The storm total just above multiplies this by LightningStrikesPerSecond,
            // so 3 strikes of 40 give 120.
            Def("thor.storm_strike", Unit.Number, v => (v.S("AbilityLightningStorm.LightningStrikeDamageBase") + v.S("AbilityLightningStorm.LightningStrikeDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityLightningStorm.cs:176");

            // Reflection is per-level only and starts at zero.
            Def("thor.reflect", Unit.Number, v => v.S("AttributeStaticBody.DamageReflectedPerLevel") * v.L * v.F(ModKind.DamageFlat), "AttributeStaticBody.cs:175");
        }

        // -- Ullr ------------------------------------------------------------

        private static void DefineUllr()
        {
            // Floors v.L and then the product.
            Def("ullr.armor", Unit.Plus, v => Floor(v.S("AttributeWolfFur.BonusArmorPerLevel") * Floor(v.L)), "AttributeWolfFur.cs:68");
            // The cut grows linearly with the unfloored v.L.
            Def("ullr.damage_cut", Unit.Percent, v => v.S("AttributeWolfFur.DamageTakenReductionPerLevel") * v.L, "AttributeWolfFur.cs:86");
            Def("ullr.reload_shorter", Unit.Percent, v => 100.0 - v.S("AttributeHunter.ReloadSpeedModifierCrossbows"), "AttributeHunter.cs:125");

            // The bonus arrow damage has the usual base plus per-level shape.
            Def("ullr.arrow_frost", Unit.Number, v => (v.S("AbilityInfusedArrow.BonusBaseDamage") + v.S("AbilityInfusedArrow.BonusDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityInfusedArrow.cs:176");
            Def("ullr.blast_damage", Unit.Number, v => (v.S("AbilityBlast.BaseDamage") + v.S("AbilityBlast.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityBlast.cs:169");

            // Sums the wolf and hare bonuses before the Movement factor.
            Def("ullr.speed", Unit.PlusPercent, v => Speed(v, "AttributeWolfSpeed.BonusMovementSpeed", "AttributeHareLegs.BonusMovementSpeed"), "SE_Demigod.cs:605");
        }

        #region Shared builders

        /// <summary>
        /// params lets each speed id list any number of bonus keys. With none, the sum is 0 and so
        /// is the result.
        /// </summary>
        internal static double Speed(ValueInputs v, params string[] bonuses)
        {
            double sum = 0;
            // Bonuses are summed in the order given, then scaled once. Bonuses of 10 and 15 with
            // factor 1.2 give 25 × 1.2 = 30.
            foreach (var b in bonuses) sum += v.S(b);
            return sum * v.F(ModKind.Movement);
        }


        #endregion
        #endregion
    }
}
