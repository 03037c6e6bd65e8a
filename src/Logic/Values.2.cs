using System;
using System.Collections.Generic;

namespace DemigodPanel.Logic
{
    /// <summary>
    /// The evaluator. One registry, two callers: the tooltip weaves come from <see cref="TryEvaluate"/>,
    /// the config HUD asks <see cref="Scales"/> to decide what to show. Each entry names the source line
    /// its formula follows.
    /// </summary>
    public static class Values
    {
        private static readonly Dictionary<string, ValueDef> Defs = new Dictionary<string, ValueDef>();

        // The evaluator's working set, reused per thread so an evaluation allocates no inputs object.
        [ThreadStatic] private static ValueInputs _scratch;
        /// <summary>
        /// This is created lazily on each thread, because a field initializer on a ThreadStatic
        /// field runs only on the first thread.
        /// </summary>
        private static ValueInputs Scratch => _scratch ?? (_scratch = new ValueInputs());

        static Values()
        {
            // Shared definitions are registered before the per-god ones, so a god method that
            // reuses a shared id replaces it.
            DefineShared();
            DefineGods();
        }

        private static void DefineShared()
        {
            // SE_Demigod.cs GetMaxEnergy: floor(level / (100 / (max - base))) + base
            Def("shared.max_energy", Unit.Number, v =>
            {
                double baseE = v.S("Configs.EnergyAtBaseLevel");
                double per = v.S("Configs.EnergyAtMaxLevel") - baseE;
                // A max at or below the base would make the divisor 100/per zero or negative, so
                // that case returns the base energy at every level. Example: base 50, max 150
                // gives per = 100 and a divisor of 1, so level 37 yields floor(37) + 50 = 87.
                return per <= 0 ? baseE : Floor(v.L / (100.0 / per)) + baseE;
            }, "SE_Demigod.cs GetMaxEnergy");
            // AttributeDeerEndurance.cs:61  base + (max - base) * level/100 - 100
            Def("shared.deer_stamina_regen", Unit.PlusPercent, v =>
            {
                double b = v.S("AttributeDeerEndurance.StaminaRegenerationAtBaseLevel");
                double m = v.S("AttributeDeerEndurance.StaminaRegenerationAtMaxLevel");
                // The settings are whole percentages of normal regeneration, and subtracting 100
                // leaves only the bonus. Example: base 100, max 200 at level 50 gives 100 + 100 *
                // 0.5 - 100 = +50%.
                return b + (m - b) * (v.L / 100.0) - 100.0;
            }, "AttributeDeerEndurance.cs:61");
            // AbilityHealOverTime.cs:144
            Def("shared.heal_over_time", Unit.HpPerSecond, v =>
            {
                double b = v.S("AbilityHealOverTime.HealAmountPerSecAtBaseLevel");
                double m = v.S("AbilityHealOverTime.HealAmountPerSecAtMaxLevel");
                return (b + (m - b) * (v.L / 100.0)) * v.F(ModKind.HealingFlat);
            }, "AbilityHealOverTime.cs:144");
            // AbilityWolf.cs:405 creature max health — floor(v / 5) * 5
            Def("shared.wolf_health", Unit.Hp, v =>
                FloorTo(Pow(v.L / 100.0, v.S("AbilityWolf.HealthCoefficient")) * (v.S("AbilityWolf.HealthAtMaxLevel") - v.S("AbilityWolf.HealthAtBaseLevel")) + v.S("AbilityWolf.HealthAtBaseLevel"), 5) * v.F(ModKind.SummonHealth), "AbilityWolf.cs:405");
            // AbilityWolf.cs:422 creature damage
            Def("shared.wolf_damage", Unit.Number, v =>
                Floor(Pow(v.L / 100.0, v.S("AbilityWolf.DamageCoefficient")) * (v.S("AbilityWolf.DamageAtMaxLevel") - v.S("AbilityWolf.DamageAtBaseLevel")) + v.S("AbilityWolf.DamageAtBaseLevel")) * v.F(ModKind.SummonDamage), "AbilityWolf.cs:422");
        }

        private static void DefineGods()
        {
            DefineBrokkr();
            DefineEir();
            DefineFenrir();
            DefineFreyja();
            DefineHel();
            DefineHraesvelgr();
            DefineKvasir();
            DefineNjord();
            DefineSurtr();
            DefineThor();
            DefineUllr();
        }

        public static IEnumerable<ValueDef> All => Defs.Values;

        public static bool TryGet(string id, out ValueDef def)
        {
            return Defs.TryGetValue(id, out def);
        }

        private static void Def(string id, Unit unit, Func<ValueInputs, double> formula, string source)
        {
            // The indexer overwrites an existing id, so a later definition with the same id
            // replaces an earlier one instead of throwing. The shared.* ids are defined inside the
            // god methods, so the call order in DefineGods decides which one wins if two define
            // the same id.
            Defs[id] = new ValueDef(id, unit, formula, source);
        }

        // ---- entry points -------------------------------------------------------------------

        /// <summary>
        /// Evaluate a registered value against a context. Ids without a formula are read as the effective
        /// setting of that name. Returns false when the formula read something the source or state didn't
        /// carry, or the result is not a finite number.
        /// </summary>
        public static bool TryEvaluate(string id, ISettingSource source, ValueContext context, out double value)
        {
            return TryEvaluate(id, source, context, out value, out _);
        }

        /// <summary>Same, and tells the caller which kinds the formula read.</summary>
        public static bool TryEvaluate(string id, ISettingSource source, ValueContext context, out double value, out ModKind kinds)
        {
            // The scratch inputs are shared by every evaluation on this thread. A formula that
            // called TryEvaluate again would reset them mid-run, so formulas read only through v
            // and never re-enter the evaluator.
            ValueInputs inputs = Scratch;
            // Reset must come before the formula runs, so that Missing and Kinds describe this
            // evaluation alone and nothing from the previous id leaks in.
            inputs.Reset(source, context);
            if (Defs.TryGetValue(id, out ValueDef def))
            {
                value = def.Formula(inputs);
            }
            else
            {
                value = inputs.Effective(id);
            }

            // Kinds is copied out before returning because the next evaluation on this thread
            // resets the scratch it lives in.
            kinds = inputs.Kinds;
            // A formula still returns a number when a setting is absent, so Missing is checked
            // alongside the result. NaN and infinity are also rejected: a zero divisor in
            // tool_tier or air_seconds, or Pow of a negative base, yields one of these instead of
            // throwing.
            return !inputs.Missing && !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>Does this value move when the level slider does? Compares the value at level 0 and at level 100.</summary>
        public static bool Scales(string id, ISettingSource source, ValueContext context)
        {
            // Ids with no formula would fall through to the plain setting read in TryEvaluate, and
            // that read ignores the level. So they are turned away here rather than evaluated
            // twice for a result that could never differ.
            if (!Defs.ContainsKey(id))
            {
                // Not ours to confirm; the caller's numeric scan is the fallback.
                return false;
            }

            // Both ends are evaluated with the caller's settings and bonuses, so only the level
            // differs between them. A formula that fails at either end reports false rather than
            // guessing.
            ValueContext atMin = context.AtLevel(0);
            ValueContext atMax = context.AtLevel(100);
            // The 1e-6 tolerance keeps floating-point noise from marking a flat value as scaling.
            // A value that rounds to the same number at both ends, such as a floored armor bonus
            // with a tiny per-level rate, counts as not scaling.
            return TryEvaluate(id, source, atMin, out double low)
                   && TryEvaluate(id, source, atMax, out double high)
                   && Math.Abs(high - low) > 1e-6;
        }

        // ---- numeric helpers
        internal static double Floor(double v) => Math.Floor(v);

        internal static double FloorTo(double v, double step)
        {
            return Math.Floor(v / step) * step;
        }

        internal static double Pow(double v, double p) => Math.Pow(v, p);

        internal static double Max(double a, double b) => Math.Max(a, b);

        // ---- attack math

        // Claws stand in for a weapon when clawing replaces punching and natural claws are shown when unarmed.
        private static bool Claws(ValueInputs v) => v.S("AttributeTitanArms.ReplacePunchingWithClawing") > 0 && v.S("AttributeTitanArms.DisplayNaturalClawsWhenUnarmed") > 0;

        // One damage type, one hit: (PunchDamageBase + level * Adder) * (1 + U * Multiplier), scaled by
        // SlashDamageModifier/100 on the claw path, rounded to one decimal.
        private static double ClawPerType(ValueInputs v)
        {
            // SlashDamageModifier applies only on the claw path; plain punches keep a factor of 1.
            double slashFactor = Claws(v) ? v.S("AttributeTitanArms.SlashDamageModifier") / 100.0 : 1.0;
            // The product is multiplied by 10, rounded and divided by 10 to keep one decimal.
            // Math.Round uses banker's rounding, so an exact .x5 goes to the even tenth.
            return Math.Round((v.S("AttributeTitanArms.PunchDamageBase") + v.L * v.S("AttributeTitanArms.PunchDamagePerLevelAdder")) * (v.U * v.S("AttributeTitanArms.PunchDamagePerLevelMultiplier") + 1.0) * slashFactor * 10) / 10.0;
        }

        // Attack-speed factor: slash or punch speed multiplier, reduced by the heavy-armor penalty when heavy;
        // claws use a 1.15 animation factor, punches 2.
        private static double AttackSpeed(ValueInputs v, bool heavy)
        {
            bool claws = Claws(v);
            double s = claws ? v.S("AttributeTitanArms.SlashSpeedMultiplier") / 100.0 : v.S("AttributeTitanArms.PunchSpeedMultiplier") / 100.0;
            if (heavy)
            {
                // The heavy-armor penalty is a percentage taken off the speed multiplier. Example:
                // 120% speed with a 25% penalty gives 1.2 * 0.75 = 0.9.
                s *= 1.0 - (claws ? v.S("AttributeTitanArms.SlashSpeedPenaltyOnHeavyArmor") : v.S("AttributeTitanArms.PunchSpeedPenaltyOnHeavyArmor")) / 100.0;
            }

            // The claw or punch factor comes after the penalty, so it scales the already reduced
            // speed.
            return (claws ? 1.15 : 2.0) * s;
        }

        // ---- Brokkr

        private static void DefineBrokkr()
        {
            // AttributeTitanStrength.cs:245 BonusCarryWeightPerLevel * floor(level)
            Def("brokkr.carry", Unit.Plus, v => Floor(v.S("AttributeTitanStrength.BonusCarryWeightPerLevel") * Floor(v.L)), "AttributeTitanStrength.cs:245");
            Def("brokkr.attack_stamina", Unit.Percent, v => 100.0 - v.S("AttributeTitanStrength.StaminaDrainModifierFromAttacking"), "SE_Demigod.cs:878");
            Def("brokkr.reload_shorter", Unit.Percent, v => 100.0 - v.S("AttributeThunderForger.ReloadSpeedModifierCrossbows"), "AttributeThunderForger.cs:155");
            // AbilityBomb.cs:173 base + per-level * level
            Def("brokkr.bomb_damage", Unit.Number, v => (v.S("AbilityBomb.BaseDamage") + v.S("AbilityBomb.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityBomb.cs:173");
            // AbilityLightningTorpedo.cs:164 — cost less the infused reduction, never below zero
            Def("brokkr.torpedo_eitr", Unit.Number, v => Max(0, v.S("AbilityLightningTorpedo.AbilityEitrCost") - (v.Infused ? v.S("AbilityLightningTorpedo.InfusedAbilityEitrCostReduction") : 0)), "AbilityLightningTorpedo.cs:164");
            // AbilityLightningTorpedo.cs:126 — BaseDamage + DamagePerLevel*level
            Def("brokkr.torpedo_damage", Unit.Number, v => (v.S("AbilityLightningTorpedo.BaseDamage") + v.S("AbilityLightningTorpedo.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityLightningTorpedo.cs:126");
            // AbilityElementalGolem.cs:159 & :160 — floor(level), and floor(v/5)*5 for health.
            Def("brokkr.golem_damage", Unit.Number, v => Floor(Pow(Floor(v.L) / 100.0, v.S("AbilityElementalGolem.DamageCoefficient")) * (v.S("AbilityElementalGolem.DamageAtMaxLevel") - v.S("AbilityElementalGolem.DamageAtBaseLevel")) + v.S("AbilityElementalGolem.DamageAtBaseLevel")) * v.F(ModKind.SummonDamage), "AbilityElementalGolem.cs:159");
            Def("brokkr.golem_health", Unit.Hp, v => FloorTo(Pow(Floor(v.L) / 100.0, v.S("AbilityElementalGolem.HealthCoefficient")) * (v.S("AbilityElementalGolem.HealthAtMaxLevel") - v.S("AbilityElementalGolem.HealthAtBaseLevel")) + v.S("AbilityElementalGolem.HealthAtBaseLevel"), 5) * v.F(ModKind.SummonHealth), "AbilityElementalGolem.cs:160");
            // AbilityNanoCube.cs:224 — doubled
            Def("brokkr.nano_damage", Unit.Number, v => 2 * (v.S("AbilityNanoCube.BaseDamage") + v.S("AbilityNanoCube.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityNanoCube.cs:224");
            // AbilityNanoCube.cs:163 — the cluster pulses twice a second
            Def("brokkr.nano_heal", Unit.HpPerSecond, v => 2 * (v.S("AbilityNanoCube.HealAmountAtBaseLevel") + (v.S("AbilityNanoCube.HealAmountAtMaxLevel") - v.S("AbilityNanoCube.HealAmountAtBaseLevel")) * v.L / 100.0) * v.F(ModKind.HealingFlat), "AbilityNanoCube.cs:163");
            // AbilityStoneShield.cs:121
            Def("brokkr.stone_heal", Unit.HpPerSecond, v => (v.S("AbilityStoneShield.HealAmountPerSecAtBaseLevel") + (v.S("AbilityStoneShield.HealAmountPerSecAtMaxLevel") - v.S("AbilityStoneShield.HealAmountPerSecAtBaseLevel")) * v.L / 100.0) * v.F(ModKind.HealingFlat), "AbilityStoneShield.cs:121");
            Def("brokkr.speed", Unit.PlusPercent, v => Speed(v, "AttributeSturdyLegs.BonusMovementSpeed"), "SE_Demigod.cs:779");
        }

        // ---- Eir

        private static void DefineEir()
        {
            // AttributeValkyrie.cs:146 BonusBlockArmorShieldBase + per-level * level
            Def("shared.valkyrie_block", Unit.Plus, v => Floor(v.S("AttributeValkyrie.BonusBlockArmorShieldBase") + v.S("AttributeValkyrie.BonusBlockArmorShieldPerLevel") * v.L), "AttributeValkyrie.cs:146");
            // AttributeEagleStrength.cs:66 BonusCarryWeightPerLevel * floor(level)
            Def("shared.eagle_carry", Unit.Plus, v => Floor(v.S("AttributeEagleStrength.BonusCarryWeightPerLevel") * Floor(v.L)), "AttributeEagleStrength.cs:66");
            Def("eir.holy_strike_damage", Unit.Number, v => (v.S("AbilityHolyStrike.BaseDamage") + v.S("AbilityHolyStrike.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityHolyStrike.cs:129");
            Def("eir.holy_strike_eitr", Unit.Number, v => Max(0, v.S("AbilityHolyStrike.AbilityEitrCost") - (v.Infused ? v.S("AbilityHolyStrike.InfusedAbilityEitrCostReduction") : 0)), "AbilityHolyStrike.cs:178");
            Def("eir.holy_sun_damage", Unit.Number, v => 2 * (v.S("AbilityHolySun.BaseDamage") + v.S("AbilityHolySun.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityHolySun.cs:204");
            Def("eir.holy_sun_radius", Unit.Meters, v => v.Infused ? v.S("AbilityHolySun.InfusedAoeDamageRadius") : v.S("AbilityHolySun.AoeDamageRadius"), "AbilityHolySun.cs:202");
            // AbilityHolyHeal.cs:114
            Def("eir.heal", Unit.Hp, v => (v.S("AbilityHolyHeal.HealAmountAtBaseLevel") + (v.S("AbilityHolyHeal.HealAmountAtMaxLevel") - v.S("AbilityHolyHeal.HealAmountAtBaseLevel")) * v.L / 100.0) * v.F(ModKind.HealingFlat), "AbilityHolyHeal.cs:114");
            // AbilityElementalShield.cs:204 — level-only. HUD owns formatting.
            Def("shared.shield_reduction", Unit.Number, v => v.S("AbilityElementalShield.ReducedBaseDamage") + v.S("AbilityElementalShield.ReducedDamagePerLevel") * v.L, "AbilityElementalShield.cs:204");
            // AbilityElementalShield.cs:215 — reflected damage.
            Def("shared.shield_reflect", Unit.Number, v => v.S("AbilityElementalShield.InfusedReflectedDamagePerLevel") * v.L * v.F(ModKind.DamageFlat), "AbilityElementalShield.cs:215");
            // SE_ElementalShield.cs:139 — half the reflected damage.
            Def("eir.shield_reflect_half", Unit.Number, v => v.S("AbilityElementalShield.InfusedReflectedDamagePerLevel") * v.L / 2.0 * v.F(ModKind.DamageFlat), "SE_ElementalShield.cs:139");
            Def("eir.speed", Unit.PlusPercent, v => Speed(v, "AttributeHareLegs.BonusMovementSpeed"), "SE_Demigod.cs:779");
        }

        // ---- Fenrir

        private static void DefineFenrir()
        {
            Def("fenrir.claws", Unit.Number, v => Claws(v) ? 1.0 : 0.0, "AttributeTitanArms.cs:572");
            // The per-type hit is counted twice, once for each of two damage types.
            Def("fenrir.claw_damage", Unit.Number, v => 2 * ClawPerType(v) * v.F(ModKind.DamageFlat), "AttributeTitanArms.cs:477");
            // AttackSpeed returns a factor where 1 means unchanged. Subtracting 1 and multiplying
            // by 100 turns it into the added percent, for example 2.0 * 0.8 = 1.6, shown as +60%.
            Def("fenrir.claw_speed", Unit.PlusPercent, v => (AttackSpeed(v, false) - 1.0) * 100.0, "NorseDemigods.cs:1303");
            Def("fenrir.claw_speed_heavy", Unit.PlusPercent, v => (AttackSpeed(v, true) - 1.0) * 100.0, "AttributeTitanArms.cs:458");
            // AttributeTitanArms.cs:526 — floor((floor(U) + base) / divisor)
            Def("fenrir.tool_tier", Unit.Number, v => Floor((Floor(v.U) + v.S("AttributeTitanArms.PunchToolTierBase")) / v.S("AttributeTitanArms.PunchToolTierDivisor")), "AttributeTitanArms.cs:526");
            // AttributeTitanArms.cs:479 — PunchDamagePerLevelMultiplier is a fraction; shown as a percent at full scale.
            Def("fenrir.unarmed_bonus", Unit.PlusPercent, v => v.S("AttributeTitanArms.PunchDamagePerLevelMultiplier") * 100.0 * 100, "AttributeTitanArms.cs:479");
            // Bonuses from every named attribute are added together before the movement modifiers
            // scale the sum.
            Def("fenrir.speed", Unit.PlusPercent, v => Speed(v, "AttributeWolfSpeed.BonusMovementSpeed", "AttributeHareLegs.BonusMovementSpeed"), "SE_Demigod.cs:779");
            // AttributeFrostBody.cs BonusArmorPerLevel * floor(level)
            Def("fenrir.frost_armor", Unit.Plus, v => Floor(v.S("AttributeFrostBody.BonusArmorPerLevel") * Floor(v.L)), "AttributeFrostBody.cs, NorseDemigods.cs:835-838");
            // NorseDemigods.cs:787 BlockArmorPerLevel * level, at least 1.
            Def("fenrir.block_armor", Unit.Number, v => Max(v.S("AttributeTitanArms.BlockArmorPerLevel") * v.L, 1), "NorseDemigods.cs:787");
            // AbilitySlash.cs:229 — per-type hit scaled by attack speed, the claw/punch factor and the enemy modifier
            Def("fenrir.slash_damage", Unit.Number, v =>
            {
                bool claws = Claws(v);
                double speed = claws ? v.S("AttributeTitanArms.SlashSpeedMultiplier") / 100.0 : v.S("AttributeTitanArms.PunchSpeedMultiplier") / 100.0;
                // The claw path uses a factor of 2 and punches 1.5. The trailing * 2.0 / 2.0
                // cancels out and leaves the value unchanged.
                return ClawPerType(v) * v.F(ModKind.DamageFlat) * speed * (claws ? 2.0 : 1.5) * 2.0 / 2.0 * v.S("AbilitySlash.DamageModifierToEnemies") / 100.0;
            }, "AbilitySlash.cs:229");
            Def("fenrir.frost_nova", Unit.Number, v => (v.S("AbilityFrostNova.BaseDamage") + v.S("AbilityFrostNova.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityFrostNova.cs");
            Def("fenrir.ice_shards", Unit.Number, v => (v.S("AbilityIceshards.BaseDamage") + v.S("AbilityIceshards.BaseDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityIceshards.cs:112");
            Def("fenrir.ice_shards_eitr", Unit.Number, v => Max(0, v.S("AbilityIceshards.AbilityEitrCost") - (v.Infused ? v.S("AbilityIceshards.InfusedAbilityEitrCostReduction") : 0)), "AbilityIceshards.cs:124");
            Def("fenrir.enraged_aura", Unit.Number, v => v.S("AbilityEnraged.InfusedAuraDamagePerLevel") * v.L * v.F(ModKind.DamageFlat), "AbilityEnraged.cs");
            // DemigodFenrir.cs:72 — SkillDemigodXpPunch is a percent multiplier on the level.
            Def("fenrir.xp_per_hit", Unit.Number, v => v.L * v.S("DemigodFenrir.SkillDemigodXpPunch") / 100.0, "DemigodFenrir.cs:72");
            // SE_Wolf.cs:104 — SkillDemigodXpInflictedDmg * WolfHitExperienceMultiplier / 100
            Def("fenrir.wolf_xp", Unit.Number, v => v.S("DemigodFenrir.SkillDemigodXpInflictedDmg") * v.S("DemigodFenrir.WolfHitExperienceMultiplier") / 100.0, "SE_Wolf.cs:104");
        }

        // ---- Freyja

        private static void DefineFreyja()
        {
            Def("freyja.javelin_eitr", Unit.Number, v => Max(0, v.S("AbilityPoisonJavelin.AbilityEitrCost") - (v.Infused ? v.S("AbilityPoisonJavelin.InfusedAbilityEitrCostReduction") : 0)), "AbilityPoisonJavelin.cs:150");
            // AbilityPoisonJavelin.cs:104 — BaseDamage + BaseDamagePerLevel*level
            Def("freyja.javelin_damage", Unit.Number, v => (v.S("AbilityPoisonJavelin.BaseDamage") + v.S("AbilityPoisonJavelin.BaseDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityPoisonJavelin.cs:104");
            // AbilityDash.cs:342 — linear between base and max range.
            Def("shared.dash_range", Unit.Meters, v => v.S("AbilityDash.TeleportRangeAtBaseLevel") + (v.S("AbilityDash.TeleportRangeAtMaxLevel") - v.S("AbilityDash.TeleportRangeAtBaseLevel")) / 100.0 * v.L, "AbilityDash.cs:342");
            // AbilityDash.cs:331 — the arrival hit.
            Def("shared.dash_damage", Unit.Number, v => (v.S("AbilityDash.HitEnemiesBaseDamage") + v.S("AbilityDash.HitEnemiesDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityDash.cs:331");
            Def("freyja.cloud_damage", Unit.Number, v => (v.S("AbilityPoisonCloud.BaseDamage") + v.S("AbilityPoisonCloud.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityPoisonCloud.cs:231");
            // AbilityPoisonCloud.cs:196 — summon damage, floor(base + per-level * floor(level))
            Def("freyja.squito_damage", Unit.Number, v => Floor(v.S("AbilityPoisonCloud.DeathsquitoBaseDamage") + v.S("AbilityPoisonCloud.DeathsquitoDamagePerLevel") * Floor(v.L)) * v.F(ModKind.SummonDamage), "AbilityPoisonCloud.cs:196");
            Def("freyja.squito_count", Unit.Number, v => v.Infused ? v.S("AbilityPoisonCloud.InfusedDeathsquitoSpawnCount") : v.S("AbilityPoisonCloud.DeathsquitoSpawnCount"), "AbilityPoisonCloud.cs:167");
            Def("freyja.wisp_growth", Unit.Percent, v => v.S("AbilityNatureWisp.CultivatingSpeedBase") + v.S("AbilityNatureWisp.CultivatingSpeedPerLevel") * v.L, "AbilityNatureWisp.cs:608");
            // The gathering time falls from the base value toward the max value as the level
            // rises. Example: base 20 s, max 10 s at level 50 gives 20 - 10 * 0.5 = 15 s.
            Def("freyja.wisp_wood", Unit.Seconds, v => v.S("AbilityNatureWisp.GatheringTimeAtBaseLevel") - (v.S("AbilityNatureWisp.GatheringTimeAtBaseLevel") - v.S("AbilityNatureWisp.GatheringTimeAtMaxLevel")) * v.L / 100.0, "AbilityNatureWisp.cs:619");
            Def("freyja.speed", Unit.PlusPercent, v => Speed(v, "AttributeWolfSpeed.BonusMovementSpeed", "AttributeHareLegs.BonusMovementSpeed"), "SE_Demigod.cs:779");
        }

        // ---- Hel

        private static void DefineHel()
        {
            Def("hel.speed", Unit.PlusPercent, v => Speed(v, "AttributeFoxLegs.BonusMovementSpeed"), "SE_Demigod.cs:779");
            Def("hel.speed_shrouded", Unit.PlusPercent, v => Speed(v, "AttributeFoxLegs.BonusMovementSpeed", "AttributePhantomShroud.BonusMovementSpeed"), "SE_Demigod.cs:796");
            Def("hel.soul_reaper_damage", Unit.Number, v => (v.S("AttributeSoulReaper.BaseDamage") + v.S("AttributeSoulReaper.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AttributeSoulReaper.cs:74-104");
            // AbilityMinions.cs:200 & :199 — creature numbers, floor(v/5)*5 & floor
            Def("hel.minion_health", Unit.Hp, v => FloorTo(Pow(v.L / 100.0, v.S("AbilityMinions.HealthCoefficient")) * (v.S("AbilityMinions.HealthAtMaxLevel") - v.S("AbilityMinions.HealthAtBaseLevel")) + v.S("AbilityMinions.HealthAtBaseLevel"), 5) * v.F(ModKind.SummonHealth), "AbilityMinions.cs:200");
            Def("hel.minion_damage", Unit.Number, v => Floor(Pow(v.L / 100.0, v.S("AbilityMinions.DamageCoefficient")) * (v.S("AbilityMinions.DamageAtMaxLevel") - v.S("AbilityMinions.DamageAtBaseLevel")) + v.S("AbilityMinions.DamageAtBaseLevel")) * v.F(ModKind.SummonDamage), "AbilityMinions.cs:199");
            // The ghost uses the minion damage curve, floored, then scaled by GhostDamageModifier
            // as a percentage before the summon multiplier.
            Def("hel.ghost_damage", Unit.Number, v => Floor(Pow(v.L / 100.0, v.S("AbilityMinions.DamageCoefficient")) * (v.S("AbilityMinions.DamageAtMaxLevel") - v.S("AbilityMinions.DamageAtBaseLevel")) + v.S("AbilityMinions.DamageAtBaseLevel")) * v.S("AbilityMinions.GhostDamageModifier") / 100.0 * v.F(ModKind.SummonDamage), "AbilityMinions.cs:245");
            Def("hel.decay_damage", Unit.Number, v => (v.S("AbilityDecayAura.AoeDamageBase") + v.S("AbilityDecayAura.AoeDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityDecayAura.cs:255");
            Def("hel.meteor_damage", Unit.Number, v => (v.S("AbilityMeteor.BaseDamage") + v.S("AbilityMeteor.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityMeteor.cs");
            Def("hel.acid_bolt_damage", Unit.Number, v => (v.S("AbilityAcidBolt.BaseDamage") + v.S("AbilityAcidBolt.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityAcidBolt.cs:97");
            Def("hel.acid_bolt_eitr", Unit.Number, v => Max(0, v.S("AbilityAcidBolt.AbilityEitrCost") - (v.Infused ? v.S("AbilityAcidBolt.InfusedAbilityEitrCostReduction") : 0)), "AbilityAcidBolt.cs:142");
            // AbilitySacrifice.cs — infused-only blast, per-level damage.
            Def("hel.sacrifice_explosion", Unit.Number, v => v.S("AbilitySacrifice.InfusedDamagePerLevel") * v.L * v.F(ModKind.DamageFlat), "AbilitySacrifice.cs");
        }

        // ---- Hraesvelgr

        private static void DefineHraesvelgr()
        {
            Def("hraesvelgr.speed", Unit.PlusPercent, v => Speed(v, "AttributeEagleAgility.BonusMovementSpeed", "AttributeHareLegs.BonusMovementSpeed"), "SE_Demigod.cs:779");
            Def("hraesvelgr.speed_aura", Unit.PlusPercent, v => Speed(v, "AttributeEagleAgility.BonusMovementSpeed", "AttributeHareLegs.BonusMovementSpeed", "AttributeWindAura.BonusMovementSpeed"), "SE_Demigod.cs:779");
            Def("hraesvelgr.attack_stamina", Unit.Percent, v => 100.0 - v.S("AttributeEagleEndurance.StaminaDrainModifierFromAttacking"), "SE_Demigod.cs:878");
            Def("hraesvelgr.wisp_damage", Unit.Number, v => (v.S("AbilityEnergyWisp.BaseDamage") + v.S("AbilityEnergyWisp.BaseDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityEnergyWisp.cs:1071");
            // AbilityEnergyWisp.cs:1060 — linear between base and max heal per second.
            Def("hraesvelgr.wisp_heal", Unit.HpPerSecond, v => (v.S("AbilityEnergyWisp.HealAmountPerSecAtBaseLevel") + (v.S("AbilityEnergyWisp.HealAmountPerSecAtMaxLevel") - v.S("AbilityEnergyWisp.HealAmountPerSecAtBaseLevel")) * v.L / 100.0) * v.F(ModKind.HealingFlat), "AbilityEnergyWisp.cs:1060");
            Def("hraesvelgr.shield_heal", Unit.HpPerSecond, v => (v.S("AbilityWindShield.HealAmountAtBaseLevel") + (v.S("AbilityWindShield.HealAmountAtMaxLevel") - v.S("AbilityWindShield.HealAmountAtBaseLevel")) * v.L / 100.0) * v.F(ModKind.HealingFlat), "AbilityWindShield.cs:122");
            // AbilityVortex.cs:526 — three explosion ticks
            Def("hraesvelgr.vortex_damage", Unit.Number, v => 3 * (v.S("AbilityVortex.ExplosionBaseDamage") + v.S("AbilityVortex.ExplosionDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityVortex.cs:526");
            // AbilityCleave.cs:257 & AbilityWhirlwind.cs:129 — infused lightning, per-level.
            Def("hraesvelgr.cleave_lightning", Unit.Number, v => v.S("AbilityCleave.InfusedDamagePerLevel") * v.L * v.F(ModKind.DamageFlat), "AbilityCleave.cs:257");
            Def("hraesvelgr.whirlwind_lightning", Unit.Number, v => v.S("AbilityWhirlwind.InfusedDamagePerLevel") * v.L * v.F(ModKind.DamageFlat), "AbilityWhirlwind.cs:129");
            // This is the time needed to reach 100 gliding XP at the configured rate per second. A
            // zero rate makes it infinite, which TryEvaluate rejects.
            Def("hraesvelgr.air_seconds", Unit.Seconds, v => 100.0 / v.S("DemigodHraesvelgr.SkillDemigodXpGliding"), "DemigodHraesvelgr.cs:26");
        }

        // ---- Kvasir

        private static void DefineKvasir()
        {
            // AttributeRegenerativeFlesh.cs:115 BonusArmorPerLevel * floor(level)
            Def("kvasir.armor", Unit.Plus, v => Floor(v.S("AttributeRegenerativeFlesh.BonusArmorPerLevel") * Floor(v.L)), "AttributeRegenerativeFlesh.cs:115");
            Def("kvasir.damage_cut", Unit.Percent, v => v.S("AttributeRegenerativeFlesh.DamageTakenReductionPerLevel") * v.L, "AttributeRegenerativeFlesh.cs:126");
            Def("kvasir.reload_shorter", Unit.Percent, v => 100.0 - v.S("AttributeBloodyArcher.ReloadSpeedModifierCrossbows"), "AttributeBloodyArcher.cs:330");
            Def("kvasir.blood_slash", Unit.Number, v => (v.S("AbilityBloodSlash.BaseDamage") + v.S("AbilityBloodSlash.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityBloodSlash.cs:216");
            // AbilityWarp.cs:169 — linear between base and max range, like dash
            Def("kvasir.warp_range", Unit.Meters, v => v.S("AbilityWarp.TeleportRangeAtBaseLevel") + (v.S("AbilityWarp.TeleportRangeAtMaxLevel") - v.S("AbilityWarp.TeleportRangeAtBaseLevel")) / 100.0 * v.L, "AbilityWarp.cs:169");
            Def("kvasir.charm_limit", Unit.Hp, v => Floor(v.S("AbilityCharm.HealthLimitPerLevel") * v.L), "AbilityCharm.cs:247");
            // AbilityCharm.cs:236 & :212
            Def("kvasir.charm_duration", Unit.Seconds, v => Math.Round(v.S("AbilityCharm.CharmDurationAtBaseLevel") + (v.S("AbilityCharm.CharmDurationAtMaxLevel") - v.S("AbilityCharm.CharmDurationAtBaseLevel")) * Floor(v.L) / 100.0), "AbilityCharm.cs:236");
            Def("kvasir.tame_while_taming", Unit.Percent, v => v.S("AbilityCharm.TameChance") + v.S("AbilityCharm.TameChanceWhenTaming"), "AbilityCharm.cs:212");
            // Aura and legs both add.
            Def("kvasir.speed_aura", Unit.PlusPercent, v => Speed(v, "AttributeHareLegs.BonusMovementSpeed", "AbilityDarkAura.BonusMovementSpeed"), "SE_Demigod.cs:820");
            Def("kvasir.speed", Unit.PlusPercent, v => Speed(v, "AttributeHareLegs.BonusMovementSpeed"), "SE_Demigod.cs:779");
        }

        // ---- Njord

        private static void DefineNjord()
        {
            // AttributeBearStrength.cs:81 BonusCarryWeightPerLevel * floor(level)
            Def("shared.bear_carry", Unit.Plus, v => Floor(v.S("AttributeBearStrength.BonusCarryWeightPerLevel") * Floor(v.L)), "AttributeBearStrength.cs:81");
            // AttributeTitanLegs.cs:108 landing impact: (base + per-level * level) * ModifierAtMaxForce/100 (HUD owns formatting).
            Def("shared.landing_blast", Unit.Number, v => (v.S("AttributeTitanLegs.LandingImpactDamageBase") + v.S("AttributeTitanLegs.LandingImpactDamagePerLevel") * v.L) * v.S("AttributeTitanLegs.LandingImpactModifierAtMaxForce") / 100.0 * v.F(ModKind.DamageFlat), "AttributeTitanLegs.cs:108");
            Def("njord.speed", Unit.PlusPercent, v => Speed(v, "AttributeTitanLegs.BonusMovementSpeed"), "SE_Demigod.cs:779");
            Def("njord.speed_shield", Unit.PlusPercent, v => Speed(v, "AttributeTitanLegs.BonusMovementSpeed", "AttributeWaterShield.BonusMovementSpeed"), "SE_Demigod.cs:812");
            // AttributeWaterShield.cs:108 HealthRegeneration/2 hp/s
            Def("njord.shield_heal", Unit.HpPerSecond, v => v.S("AttributeWaterShield.HealthRegeneration") / 2.0 * v.F(ModKind.HealingFlat), "AttributeWaterShield.cs:108");
            Def("njord.bolt_damage", Unit.Number, v => (v.S("AbilityLightningBolt.BaseDamage") + v.S("AbilityLightningBolt.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityLightningBolt.cs:88");
            Def("njord.bolt_eitr", Unit.Number, v => Max(0, v.S("AbilityLightningBolt.AbilityEitrCost") - (v.Infused ? v.S("AbilityLightningBolt.InfusedAbilityEitrCostReduction") : 0)), "AbilityLightningBolt.cs:122");
            Def("njord.sphere_damage", Unit.Number, v => (v.S("AbilityWaterSphere.BaseDamage") + v.S("AbilityWaterSphere.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityWaterSphere.cs:291");
            Def("njord.sphere_count", Unit.Number, v => v.Infused ? v.S("AbilityWaterSphere.InfusedSphereCount") : v.S("AbilityWaterSphere.SphereCount"), "AbilityWaterSphere.cs:226");
            // AbilityTornado.cs — doubled.
            Def("njord.tornado_damage", Unit.Number, v => 2 * (v.S("AbilityTornado.BaseDamage") + v.S("AbilityTornado.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityTornado.cs:201");
            // AbilityRestoration.cs:178 & :237
            Def("shared.restoration_heal", Unit.HpPerSecond, v => (v.S("AbilityRestoration.HealthRestoredPerSecondBase") + v.S("AbilityRestoration.HealthRestoredPerSecondPerLevel") * v.L) * v.F(ModKind.HealingFlat), "AbilityRestoration.cs:178");
            Def("shared.restoration_blast", Unit.Number, v => (v.S("AbilityRestoration.EnergyBlastDamageBase") + v.S("AbilityRestoration.EnergyBlastDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityRestoration.cs:237");
            // AbilityNeck.cs:191 damage, floor(level)
            Def("njord.neck_damage", Unit.Number, v => Floor(Pow(Floor(v.L) / 100.0, v.S("AbilityNeck.DamageCoefficient")) * (v.S("AbilityNeck.DamageAtMaxLevel") - v.S("AbilityNeck.DamageAtBaseLevel")) + v.S("AbilityNeck.DamageAtBaseLevel")), "AbilityNeck.cs:191");
            Def("shared.crush_infused", Unit.Number, v => v.S("AbilityCrush.InfusedDamagePerLevel") * v.L * v.F(ModKind.DamageFlat), "AbilityCrush.cs:141");
            // AttributeAquaticBody.cs:209 — percent added when wet
            Def("njord.wet_regen", Unit.PlusPercent, v => v.S("AttributeAquaticBody.StaminaRegenerationWhenWet") - 100, "AttributeAquaticBody.cs:209");
        }

        // ---- Surtr

        private static void DefineSurtr()
        {
            Def("surtr.speed", Unit.PlusPercent, v => Speed(v, "AttributeTitanLegs.BonusMovementSpeed"), "SE_Demigod.cs:779");
            // AbilityFireball.cs:94
            Def("surtr.fireball_damage", Unit.Number, v => (v.S("AbilityFireball.BaseDamage") + v.S("AbilityFireball.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityFireball.cs:94");
            // AbilityFireball.cs:142
            Def("surtr.fireball_eitr", Unit.Number, v => Max(0, v.S("AbilityFireball.AbilityEitrCost") - (v.Infused ? v.S("AbilityFireball.InfusedAbilityEitrCostReduction") : 0)), "AbilityFireball.cs:142");
            Def("surtr.ground_damage", Unit.Number, v => (v.S("AbilityBurningGround.BaseDamage") + v.S("AbilityBurningGround.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityBurningGround.cs:191");
            // AbilityBurningGround.cs:97 — infused explosion, per-level
            Def("surtr.ground_explosion", Unit.Number, v => v.S("AbilityBurningGround.InfusedDamagePerLevel") * v.L * v.F(ModKind.DamageFlat), "AbilityBurningGround.cs:97");
            // AbilitySurtling.cs:137 & :136 — summon numbers
            Def("surtr.surtling_health", Unit.Hp, v => FloorTo(Pow(Floor(v.L) / 100.0, v.S("AbilitySurtling.HealthCoefficient")) * (v.S("AbilitySurtling.HealthAtMaxLevel") - v.S("AbilitySurtling.HealthAtBaseLevel")) + v.S("AbilitySurtling.HealthAtBaseLevel"), 5) * v.F(ModKind.SummonHealth), "AbilitySurtling.cs:137");
            Def("surtr.surtling_damage", Unit.Number, v => Floor(Pow(Floor(v.L) / 100.0, v.S("AbilitySurtling.DamageCoefficient")) * (v.S("AbilitySurtling.DamageAtMaxLevel") - v.S("AbilitySurtling.DamageAtBaseLevel")) + v.S("AbilitySurtling.DamageAtBaseLevel")) * v.F(ModKind.SummonDamage), "AbilitySurtling.cs:136");
            // AbilityDrainBlood.cs: health at which draining stops
            Def("surtr.drain_floor", Unit.Hp, v => v.S("AbilityDrainBlood.HealthPointsPerEnergyPoint") + v.S("AbilityDrainBlood.MinHealthBeforeAbilityStops"), "AbilityDrainBlood.cs:59");
        }

        // ---- Thor

        private static void DefineThor()
        {
            Def("thor.speed", Unit.PlusPercent, v => Speed(v, "AttributeTitanLegs.BonusMovementSpeed"), "SE_Demigod.cs:779");
            Def("thor.speed_aura", Unit.PlusPercent, v => Speed(v, "AttributeTitanLegs.BonusMovementSpeed", "AbilityLightningAura.BonusMovementSpeed"), "SE_Demigod.cs:828");
            Def("thor.strike_damage", Unit.Number, v => (v.S("AbilityLightningStrike.BaseDamage") + v.S("AbilityLightningStrike.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityLightningStrike.cs:314");
            // AbilityLightningStrike.cs:325 — the cost goes through the attack charge.
            Def("thor.strike_eitr", Unit.Number, v => EitrMath.AttackCharge(Max(0, v.S("AbilityLightningStrike.AbilityEitrCost") - (v.Infused ? v.S("AbilityLightningStrike.InfusedAbilityEitrCostReduction") : 0)), v.U), "AbilityLightningStrike.cs:325");
            // AbilityLightningStorm.cs:216 — strikes per second times one strike
            Def("thor.storm_damage", Unit.Number, v => v.S("AbilityLightningStorm.LightningStrikesPerSecond") * (v.S("AbilityLightningStorm.LightningStrikeDamageBase") + v.S("AbilityLightningStorm.LightningStrikeDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityLightningStorm.cs:216");
            Def("thor.storm_strike", Unit.Number, v => (v.S("AbilityLightningStorm.LightningStrikeDamageBase") + v.S("AbilityLightningStorm.LightningStrikeDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityLightningStorm.cs:216");
            Def("thor.reflect", Unit.Number, v => v.S("AttributeStaticBody.DamageReflectedPerLevel") * v.L * v.F(ModKind.DamageFlat), "AttributeStaticBody.cs:169");
        }

        // ---- Ullr

        private static void DefineUllr()
        {
            // AttributeWolfFur.cs:69 BonusArmorPerLevel * floor(level) — bare number
            Def("ullr.armor", Unit.Plus, v => Floor(v.S("AttributeWolfFur.BonusArmorPerLevel") * Floor(v.L)), "AttributeWolfFur.cs:69");
            Def("ullr.damage_cut", Unit.Percent, v => v.S("AttributeWolfFur.DamageTakenReductionPerLevel") * v.L, "AttributeWolfFur.cs:80");
            Def("ullr.reload_shorter", Unit.Percent, v => 100.0 - v.S("AttributeHunter.ReloadSpeedModifierCrossbows"), "AttributeHunter.cs:130");
            Def("ullr.arrow_frost", Unit.Number, v => (v.S("AbilityInfusedArrow.BonusBaseDamage") + v.S("AbilityInfusedArrow.BonusDamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityInfusedArrow.cs:214");
            Def("ullr.blast_damage", Unit.Number, v => (v.S("AbilityBlast.BaseDamage") + v.S("AbilityBlast.DamagePerLevel") * v.L) * v.F(ModKind.DamageFlat), "AbilityBlast.cs:212");
            Def("ullr.speed", Unit.PlusPercent, v => Speed(v, "AttributeWolfSpeed.BonusMovementSpeed", "AttributeHareLegs.BonusMovementSpeed"), "SE_Demigod.cs:779");
        }

        // Sum of the named movement bonuses, scaled by the active movement modifiers.
        internal static double Speed(ValueInputs v, params string[] bonuses)
        {
            double total = 0;
            foreach (string bonus in bonuses)
            {
                total += v.S(bonus);
            }

            // When no names are passed the total is 0, so the result is 0 whatever the modifiers
            // are.
            return total * v.F(ModKind.Movement);
        }
    }
}
