namespace DemigodPanel.Logic
{
    /// <summary>
    /// The multipliers applied to demigod power values: the server's special modifiers,
    /// plus the Liquid Frost and Morgen Heart bonuses when those are infused.
    ///
    /// Of is the factor of one kind on its own. PercentOf gives the percentage a single
    /// source contributes to a kind.
    /// </summary>
    /// <remarks>
    /// This is every figure's one source. A new consumer for a kind must route through
    /// <see cref="Apply(ModKind, double)"/> or <see cref="Of(ModKind)"/> — never a fresh constant
    /// beside them — or the figure stops agreeing with what the server applies.
    /// </remarks>
    public struct ModFactors
    {
        /// <summary>
        /// _built is false in default(ModFactors), so Of then gives 1 for every kind. Only From
        /// sets it.
        /// </summary>
        private bool _built;
        private double _damage;
        private double _healing;
        private double _attackSpeed;
        private double _jump;
        private double _movement;
        private double _frostDamage;
        private double _frostHealing;
        private double _morgenDamage;
        private double _morgenHealth;

        /// <summary>The boosts currently counted into the global kinds, for a tint to name.</summary>
        public Boost Active { get; private set; }

        public static ModFactors From(ISettingSource source, bool liquidFrost, bool morgenHeart)
        {
            ModFactors factors = new ModFactors();
            factors._built = true;
            // Server modifiers are percentages turned into factors: 150 gives 1.5, and 0 zeroes the
            // figure. A missing setting or a null source gives 1.
            factors._damage = Percent(source, "Configs.SpecialDamageModifier");
            factors._healing = Percent(source, "Configs.SpecialHealingModifier");
            factors._attackSpeed = Percent(source, "Configs.SpecialAttackSpeedModifier");
            factors._jump = Percent(source, "Configs.SpecialJumpForceModifier");
            factors._movement = Percent(source, "Configs.SpecialMovementSpeedModifier");
            // Infusion bonuses are added to 1, so a BonusDamage of 20 gives 1.2. Without the
            // infusion, or without the setting, the factor is 1.
            factors._frostDamage = liquidFrost ? 1d + Bonus(source, "AttributeInfusedLiquidFrost.BonusDamage") : 1d;
            factors._frostHealing = liquidFrost ? 1d + Bonus(source, "AttributeInfusedLiquidFrost.BonusHealing") : 1d;
            factors._morgenDamage = morgenHeart ? 1d + Bonus(source, "AttributeInfusedMorgenHeart.BonusDamage") : 1d;
            factors._morgenHealth = morgenHeart ? 1d + Bonus(source, "AttributeInfusedMorgenHeart.BonusHealth") : 1d;

            // A source is active only if it changes a factor. An infusion with a zero bonus, or a
            // server modifier of 100, is left out, so it does not tint.
            Boost active = Boost.None;
            if (factors._frostDamage != 1d || factors._frostHealing != 1d)
            {
                active |= Boost.LiquidFrost;
            }
            if (factors._morgenDamage != 1d || factors._morgenHealth != 1d)
            {
                active |= Boost.MorgenHeart;
            }
            if (factors._damage != 1d)
            {
                active |= Boost.ServerDamage;
            }
            if (factors._healing != 1d)
            {
                active |= Boost.ServerHealing;
            }
            if (factors._attackSpeed != 1d)
            {
                active |= Boost.ServerAttackSpeed;
            }
            if (factors._jump != 1d)
            {
                active |= Boost.ServerJump;
            }
            if (factors._movement != 1d)
            {
                active |= Boost.ServerMovement;
            }
            factors.Active = active;
            return factors;
        }

        /// <summary>
        /// The factor a kind's every figure-line carries — the one value a line may be built on.
        /// </summary>
        public double Of(ModKind kind)
        {
            // An unbuilt value scales nothing, so Apply returns the raw figure unchanged.
            if (!_built)
            {
                return 1d;
            }
            // Server damage or healing always applies. Liquid Frost adds to flat damage, flat
            // healing and summon damage, while Morgen Heart affects only summons. SummonHealth
            // takes no server factor. Example: server 150, Frost 20 and Morgen 10 give
            // SummonDamage 1.5 × 1.2 × 1.1 = 1.98.
            switch (kind)
            {
                case ModKind.Damage:
                case ModKind.DamageExcess:
                    return _damage;
                case ModKind.DamageFlat:
                    return _damage * _frostDamage;
                case ModKind.Healing:
                case ModKind.HealingExcess:
                    return _healing;
                case ModKind.HealingFlat:
                    return _healing * _frostHealing;
                case ModKind.SummonDamage:
                    return _damage * _frostDamage * _morgenDamage;
                case ModKind.SummonHealth:
                    return _morgenHealth;
                case ModKind.AttackSpeed:
                    return _attackSpeed;
                case ModKind.Jump:
                    return _jump;
                case ModKind.Movement:
                    return _movement;
                default:
                    return 1d;
            }
        }

        /// <summary>
        /// The figure for one kind's raw magnitude, factored — and a no-op at 100%. A line names the
        /// kind its figure carries; <c>raw</c> is the magnitude the mod holds.
        /// </summary>
        public double Apply(ModKind kind, double raw)
        {
            if (kind == ModKind.None)
            {
                return raw;
            }
            double factor = Of(kind);
            // Excess kinds scale only the distance from 100, so a figure held at 100 stays put. With
            // factor 1.5, raw 130 gives 145 and raw 80 gives 70.
            switch (kind)
            {
                case ModKind.DamageExcess:
                case ModKind.HealingExcess:
                    return 100d + (raw - 100d) * factor;
                default:
                    return raw * factor;
            }
        }

        /// <summary>
        /// Keep this in step with the factors Of combines for each kind. Masking with Active drops
        /// sources whose factor stays at 1. Which held boost feeds the kinds named, for a tint to
        /// name it.
        /// </summary>
        public Boost SourcesOf(ModKind kinds)
        {
            Boost boost = Boost.None;
            // Kinds is read as flags, so ModKind must stay a bit set for these tests to hold.
            if ((kinds & (ModKind.Damage | ModKind.DamageFlat | ModKind.SummonDamage | ModKind.DamageExcess)) != 0)
            {
                boost |= Boost.ServerDamage;
            }
            if ((kinds & (ModKind.Healing | ModKind.HealingFlat | ModKind.HealingExcess)) != 0)
            {
                boost |= Boost.ServerHealing;
            }
            if ((kinds & (ModKind.DamageFlat | ModKind.HealingFlat | ModKind.SummonDamage)) != 0)
            {
                boost |= Boost.LiquidFrost;
            }
            if ((kinds & (ModKind.SummonDamage | ModKind.SummonHealth)) != 0)
            {
                boost |= Boost.MorgenHeart;
            }
            if ((kinds & ModKind.AttackSpeed) != 0)
            {
                boost |= Boost.ServerAttackSpeed;
            }
            if ((kinds & ModKind.Jump) != 0)
            {
                boost |= Boost.ServerJump;
            }
            if ((kinds & ModKind.Movement) != 0)
            {
                boost |= Boost.ServerMovement;
            }
            return boost & Active;
        }

        /// <summary>
        /// Infusions report only their added bonus (1.2 gives 20), while server sources report the
        /// whole factor (1.5 gives 150). Any healing kind selects the Frost healing bonus, and
        /// SummonHealth selects Morgen's health bonus. A boost not listed gives 0.
        /// </summary>
        public double PercentOf(Boost boost, ModKind kinds)
        {
            bool healing = (kinds & (ModKind.Healing | ModKind.HealingFlat | ModKind.HealingExcess)) != 0;
            switch (boost)
            {
                case Boost.LiquidFrost:
                    return ((healing ? _frostHealing : _frostDamage) - 1d) * 100d;
                case Boost.MorgenHeart:
                    return (((kinds & ModKind.SummonHealth) != 0 ? _morgenHealth : _morgenDamage) - 1d) * 100d;
                case Boost.ServerDamage:
                    return _damage * 100d;
                case Boost.ServerHealing:
                    return _healing * 100d;
                case Boost.ServerAttackSpeed:
                    return _attackSpeed * 100d;
                case Boost.ServerJump:
                    return _jump * 100d;
                case Boost.ServerMovement:
                    return _movement * 100d;
                default:
                    return 0d;
            }
        }

        private static double Percent(ISettingSource s, string id)
        {
            double value;
            return s == null || !s.TryGet(id, out value) ? 1d : value / 100d;
        }

        private static double Bonus(ISettingSource s, string id)
        {
            double value;
            return s == null || !s.TryGet(id, out value) ? 0d : value / 100d;
        }
    }
}
