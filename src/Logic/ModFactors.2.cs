namespace DemigodPanel.Logic
{
    /// <summary>
    /// How a god's special power reads here: the server's modifiers for each kind of figure, and
    /// the whole-realm infusions' bonuses where they are held.
    /// </summary>
    /// <remarks>
    /// This is every figure's one source. A new consumer for a kind must route through
    /// <see cref="Apply(ModKind, double)"/> or <see cref="Of(ModKind)"/> — never a fresh constant
    /// beside them — or the figure stops agreeing with what the server applies.
    /// </remarks>
    public struct ModFactors
    {
        /// <summary>
        /// A default struct has _built false, so Of answers 1 for every kind until it comes from
        /// From.
        /// </summary>
        private bool _built;

        private double _damage, _healing, _attackSpeed, _jump, _movement;
        private double _frostDamage, _frostHealing, _morgenDamage, _morgenHealth;

        /// <summary>The boosts currently counted into the global kinds, for a tint to name.</summary>
        public Boost Active { get; private set; }

        /// <summary>
        /// A null source leaves every server kind at 1 and every held bonus at 1, since Bonus
        /// answers zero.
        /// </summary>
        public static ModFactors From(ISettingSource source, bool liquidFrost, bool morgenHeart)
        {
            ModFactors factors = new ModFactors
            {
                _built = true,
                // Per cent, so 100 is a no-op.
                _damage = Percent(source, "Configs.SpecialDamageModifier"),
                _healing = Percent(source, "Configs.SpecialHealingModifier"),
                _attackSpeed = Percent(source, "Configs.SpecialAttackSpeedModifier"),
                _jump = Percent(source, "Configs.SpecialJumpForceModifier"),
                _movement = Percent(source, "Configs.SpecialMovementSpeedModifier"),
                _frostDamage = liquidFrost ? 1 + Bonus(source, "AttributeInfusedLiquidFrost.BonusDamage") : 1,
                _frostHealing = liquidFrost ? 1 + Bonus(source, "AttributeInfusedLiquidFrost.BonusHealing") : 1,
                _morgenDamage = morgenHeart ? 1 + Bonus(source, "AttributeInfusedMorgenHeart.BonusDamage") : 1,
                _morgenHealth = morgenHeart ? 1 + Bonus(source, "AttributeInfusedMorgenHeart.BonusHealth") : 1,
            };

            // A boost counts only when its factor differs from 1, so a server setting of exactly
            // 100 or a held bonus of 0 does not tint.
            Boost active = Boost.None;
            if (factors._frostDamage != 1 || factors._frostHealing != 1)
                active |= Boost.LiquidFrost;
            if (factors._morgenDamage != 1 || factors._morgenHealth != 1)
                active |= Boost.MorgenHeart;
            if (factors._damage != 1)
                active |= Boost.ServerDamage;
            if (factors._healing != 1)
                active |= Boost.ServerHealing;
            if (factors._attackSpeed != 1)
                active |= Boost.ServerAttackSpeed;
            if (factors._jump != 1)
                active |= Boost.ServerJump;
            if (factors._movement != 1)
                active |= Boost.ServerMovement;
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
                return 1;

            switch (kind)
            {
                case ModKind.Damage:
                case ModKind.DamageExcess:
                    return _damage;
                case ModKind.DamageFlat:
                    // Liquid Frost's bonus rides the flat figure direct.
                    return _damage * _frostDamage;
                case ModKind.Healing:
                case ModKind.HealingExcess:
                    return _healing;
                case ModKind.HealingFlat:
                    return _healing * _frostHealing;
                case ModKind.SummonDamage:
                    // A summon carries the server's damage, Liquid Frost and Morgen's Heart.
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
                    return 1;
            }
        }

        /// <summary>
        /// The figure for one kind's raw magnitude, factored — and a no-op at 100%. A line names the
        /// kind its figure carries; <c>raw</c> is the magnitude the mod holds.
        /// </summary>
        public double Apply(ModKind kind, double raw)
        {
            if (kind == ModKind.None)
                return raw;
            double percent = Of(kind);

            // The excess kinds scale only the share above 100, so a figure held at 100 stays put.
            switch (kind)
            {
                case ModKind.DamageExcess:
                case ModKind.HealingExcess:
                    // With raw 130 and a factor of 1.5, the result is 100 + 30 × 1.5 = 145. A raw
                    // value below 100 is pushed further below it.
                    return 100d + (raw - 100d) * percent;
            }

            return raw * percent;
        }

        /// <summary>Which held boost feeds the kinds named, for a tint to name it.</summary>
        public Boost SourcesOf(ModKind kinds)
        {
            Boost sources = Boost.None;
            // Kinds is read as flags, so ModKind must stay a bit set for these tests to hold.
            if ((kinds & (ModKind.Damage | ModKind.DamageFlat | ModKind.SummonDamage | ModKind.DamageExcess)) != 0)
                sources |= Boost.ServerDamage;
            if ((kinds & (ModKind.Healing | ModKind.HealingFlat | ModKind.HealingExcess)) != 0)
                sources |= Boost.ServerHealing;
            if ((kinds & (ModKind.DamageFlat | ModKind.HealingFlat | ModKind.SummonDamage)) != 0)
                sources |= Boost.LiquidFrost;
            if ((kinds & (ModKind.SummonDamage | ModKind.SummonHealth)) != 0)
                sources |= Boost.MorgenHeart;
            if ((kinds & ModKind.AttackSpeed) != 0)
                sources |= Boost.ServerAttackSpeed;
            if ((kinds & ModKind.Jump) != 0)
                sources |= Boost.ServerJump;
            if ((kinds & ModKind.Movement) != 0)
                sources |= Boost.ServerMovement;

            // Only the boosts actually held count.
            return sources & Active;
        }

        /// <summary>The boost as a percent for a tint to name.</summary>
        public double PercentOf(Boost boost, ModKind kinds)
        {
            // When the kinds mix healing with damage, frost reports its healing bonus.
            bool healing = (kinds & (ModKind.Healing | ModKind.HealingFlat | ModKind.HealingExcess)) != 0;
            switch (boost)
            {
                case Boost.LiquidFrost:
                    // The held boosts report their bonus only, so a 20 per cent bonus reads as 20.
                    // The server boosts further down report the full percent, so 150 reads as 150.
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
                    return 0;
            }
        }

        // 100 per cent when the setting does not answer.
        private static double Percent(ISettingSource s, string id)
        {
            // The setting is stored in per cent, so 150 becomes 1.5 and 0 becomes 0, which zeroes
            // the figure.
            return s != null && s.TryGet(id, out double value) ? value / 100d : 1d;
        }

        // Zero when the setting does not answer.
        private static double Bonus(ISettingSource s, string id)
        {
            return s != null && s.TryGet(id, out double value) ? value / 100d : 0d;
        }
    }
}
