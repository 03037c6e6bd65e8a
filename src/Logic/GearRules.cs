using System.Collections.Generic;

namespace DemigodPanel.Logic
{
    /// <summary>
    /// The outcome of weighing the player's kit against one god's dossier: the lines that favour
    /// the kit in hand, then what is still sought, then what holds only under a condition.
    /// </summary>
    public sealed class WeaponVerdict
    {
        /// <summary>
        /// True when the kit in hand matches one of the god's favoured weapons.
        /// </summary>
        public bool Favoured;
        /// <summary>The matched lines that help the kit in hand.</summary>
        public readonly List<WeaponRule> Gets = new List<WeaponRule>(4);
        /// <summary>The matched lines the god grants only by trading a power away.</summary>
        public readonly List<WeaponRule> Trades = new List<WeaponRule>(2);
        /// <summary>What the god is still owed; empty once anything is favoured.</summary>
        public readonly List<WeaponRule> Missing = new List<WeaponRule>(4);
        /// <summary>
        /// A weapon that suits only while a buff holds. It favours the kit only while that buff
        /// is up — it says so, and is never counted among the Missing.
        /// </summary>
        public readonly List<WeaponRule> Conditional = new List<WeaponRule>(4);
    }

    /// <summary>
    /// One outer-slot rule, with whether this player's worn items satisfy it.
    /// </summary>
    public readonly struct ArmorOutcome
    {
        public readonly ArmorRule Rule;
        public readonly bool Active;

        public ArmorOutcome(ArmorRule rule, bool active)
        {
            Rule = rule;
            Active = active;
        }
    }

    /// <summary>
    /// Weighs the player's kit against a god's dossier. Stateless: a snapshot and a god's gear go
    /// in, a verdict comes out.
    /// </summary>
    public static class GearRules
    {
        /// <summary>
        /// Weighs the favoured-weapon gear. With <paramref name="noSpeed"/> set, the rules flagged as
        /// speed rules are skipped altogether.
        /// </summary>
        public static WeaponVerdict Weapon(GodGear gear, in WeaponProbe probe, bool noSpeed)
        {
            // Gets, Trades and Conditional keep the dossier's order, since each rule is appended
            // in the order the table lists it.
            WeaponVerdict verdict = new WeaponVerdict();
            foreach (WeaponRule rule in gear.Weapons)
            {
                // A skipped speed rule counts nowhere, not even as Missing, so it never shows as
                // an owed item either.
                if (noSpeed && rule.Speed)
                    continue;
                // The tier picks the list: Trade goes to Trades, When goes to Conditional, and
                // Best and Good both go to Gets. Only a Best match sets Favoured.
                if (rule.Matches(in probe))
                {
                    (rule.Tier == Tier.Trade ? verdict.Trades
                     : rule.Tier == Tier.When ? verdict.Conditional : verdict.Gets).Add(rule);
                    // A Best is the only tier that favours the kit, so a Good match alone leaves
                    // Favoured false.
                    if (rule.Tier == Tier.Best)
                        verdict.Favoured = true;
                }
                else if (rule.Tier == Tier.Need)
                {
                    // An unmatched rule counts as owed only at the Need tier. An unmatched Best,
                    // Good, Trade or When adds nothing.
                    verdict.Missing.Add(rule);
                }
            }

            // Missing is cleared only after the whole loop, so a Best match late in the table
            // still empties what an earlier rule added.
            if (verdict.Favoured)
                verdict.Missing.Clear();
            return verdict;
        }

        /// <summary>Whether an armour state meets a single rule's demand.</summary>
        public static bool Satisfied(ArmorNeed need, in ArmorState s)
        {
            switch (need)
            {
                // Any heavy piece at all fails this demand; it holds only at exactly zero.
                case ArmorNeed.NoHeavy: return s.Heavy == 0;
                // Two or more heavy pieces meet it, so three counts the same as two.
                case ArmorNeed.TwoHeavy: return s.Heavy >= 2;
                case ArmorNeed.SetFenris: return s.FenrisSet;
                // Every need not named above falls here and is read as the Berserker set,
                // including a value added to the enum later.
                default: return s.BerserkerSet;
            }
        }

        /// <summary>Weighs a god's outer-slot rules against the player's worn armour.</summary>
        public static List<ArmorOutcome> Armor(GodGear gear, in ArmorState state)
        {
            // The outcomes follow the dossier's armour order one for one. A god with no armour
            // rules gets an empty list, never null.
            List<ArmorOutcome> result = new List<ArmorOutcome>(gear.Armor.Length);
            foreach (ArmorRule rule in gear.Armor)
                result.Add(new ArmorOutcome(rule, Satisfied(rule.Need, in state)));
            return result;
        }

        /// <summary>A god's dossier by the key his content file tags it with, or null for one not held.</summary>
        public static GodGear For(string god)
        {
            // The lookup ignores case, since the key is lowered first; the table's keys are all
            // lower case. A null god returns null, never an exception.
            return god != null && Gods.TryGetValue(god.ToLowerInvariant(), out GodGear gear) ? gear : null;
        }

        /// <summary>Every god that holds a dossier.</summary>
        public static IEnumerable<string> GodIds => Gods.Keys;

        // Short forms, so the table below reads at a glance instead of stretching off to the right.
        private static WeaponRule Best(string line, string kind, string tip, params WeaponMatch[] any)
            => new WeaponRule(Tier.Best, line, kind, false, tip, any);
        /// <summary>
        /// Good, Quick, Cost and When carry no weapon kind. Only a Best names one, for the favoured
        /// line to show.
        /// </summary>
        private static WeaponRule Good(string line, string tip, params WeaponMatch[] any)
            => new WeaponRule(Tier.Good, line, null, false, tip, any);
        /// <summary>
        /// Quick is a Good with the speed flag set, so a call with noSpeed drops it.
        /// </summary>
        private static WeaponRule Quick(string line, string tip, params WeaponMatch[] any)
            => new WeaponRule(Tier.Good, line, null, true, tip, any);
        private static WeaponRule Cost(string line, string tip, params WeaponMatch[] any)
            => new WeaponRule(Tier.Trade, line, null, false, tip, any);
        private static WeaponRule When(string line, string tip, bool speed, params WeaponMatch[] any)
            => new WeaponRule(Tier.When, line, null, speed, tip, any);
        private static ArmorRule Light(string line, string tip)
            => new ArmorRule(ArmorNeed.NoHeavy, line, tip);
        private static GodGear Of(WeaponRule[] weapons, params ArmorRule[] armor) => new GodGear(weapons, armor);

        /// <summary>
        /// This changes the gear it is given and returns that same object, so it only chains onto a
        /// freshly built dossier.
        /// </summary>
        private static GodGear Capped(this GodGear gear, string tip)
        {
            gear.Movement = Movement.Capped;
            gear.MovementTip = tip;
            return gear;
        }

        /// <summary>
        /// Skill matches on the skill mask alone: -1 in the second mask and Tri.Any in all four
        /// flags leave everything else open.
        /// </summary>
        private static WeaponMatch Skill(params int[] skills) => WeaponMatch.Of(GearIds.Mask(skills), -1, Tri.Any, Tri.Any, Tri.Any, Tri.Any);

        // The bear line, shared by every god that moves at the bear's pace.
        private static WeaponRule Bear()
            => When("$dgp_gx_bear", "$dgp_tt_bear", false, Skill(1, 3, 4, 5, 7));

        // A shield for the god who favours one. Kit, not favour, so never a Best.
        private static WeaponRule Valkyrie()
            => Good("$dgp_gx_valkyrie_shield", "$dgp_tt_valkyrie_shield", WeaponMatch.OfType(GearIds.Mask(5)));

        /// <summary>
        /// Each god's entry must be keyed in lower case, because For lowers the name before looking
        /// it up.
        /// </summary>
        private static Dictionary<string, GodGear> Build()
        {
            Dictionary<string, GodGear> gods = new Dictionary<string, GodGear>();

            // The Quick and Good lines here share one match, so with noSpeed only the Good line
            // remains.
            gods["brokkr"] = Of(new[]
            {
                Best("$dgp_gx_brokkr_forge", "$dgp_wk_axes_clubs", "$dgp_tt_brokkr_forge", Skill(7, 3)),
                Good("$dgp_gx_brokkr_melee", "$dgp_tt_brokkr_melee", Skill(1, 4, 5)),
                Quick("$dgp_gx_brokkr_speed", "$dgp_tt_brokkr_speed", WeaponMatch.OfType(GearIds.Mask(14))),
                Good("$dgp_gx_brokkr_block", "$dgp_tt_brokkr_block", WeaponMatch.OfType(GearIds.Mask(14))),
                Good("$dgp_gx_brokkr_crossbow", "$dgp_tt_brokkr_crossbow", Skill(14)),
            }).Capped("$dgp_tt_move_titan");

            gods["eir"] = Of(new[]
            {
                Best("$dgp_gx_eir_blade", "$dgp_wk_swords_spears", "$dgp_tt_eir_blade", Skill(5, 1)),
                Good("$dgp_gx_eir_melee", "$dgp_tt_eir_melee", Skill(7, 3, 4)),
                Good("$dgp_gx_eir_arrows", "$dgp_tt_eir_arrows", Skill(8, 14)),
                Good("$dgp_gx_eir_throw", "$dgp_tt_valkyrie_throw", Skill(5)),
                Valkyrie(),
            }, Light("$dgp_gx_eir_purity", "$dgp_tt_eir_purity")).Capped("$dgp_tt_move_eagle");

            // The two fist lines split on the same flag: Yes makes it the Best, and No makes it a
            // Trade that costs a power.
            gods["fenrir"] = Of(new[]
            {
                Best("$dgp_gx_fenrir_claws", "$dgp_wk_bare", null, WeaponMatch.Of(GearIds.Mask(11), -1, Tri.Any, Tri.Yes, Tri.Any, Tri.Any)),
                Cost("$dgp_gx_fenrir_fist", "$dgp_tt_fenrir_fist", WeaponMatch.Of(GearIds.Mask(11), -1, Tri.Any, Tri.No, Tri.Any, Tri.Any)),
                Good("$dgp_gx_fenrir_arrows", "$dgp_tt_fenrir_arrows", Skill(8, 14)),
                Good("$dgp_gx_fenrir_staff", "$dgp_tt_fenrir_staff", WeaponMatch.Of(GearIds.Mask(9), -1, Tri.Any, Tri.Any, Tri.Yes, Tri.Any)),
            },
                Light("$dgp_gx_fenrir_frostbody", "$dgp_tt_fenrir_frostbody"),
                Light("$dgp_gx_fenrir_speed", "$dgp_tt_fenrir_speed"),
                new ArmorRule(ArmorNeed.SetFenris, "$dgp_gx_fenrir_set_fenris", "$dgp_tt_fenrir_set_fenris"),
                new ArmorRule(ArmorNeed.SetBerserker, "$dgp_gx_fenrir_set_berserker", "$dgp_tt_fenrir_set_berserker"));

            gods["freyja"] = Of(new[]
            {
                Best("$dgp_gx_freyja_blade", "$dgp_wk_swords_spears", "$dgp_tt_freyja_blade", Skill(5, 1)),
                Good("$dgp_gx_freyja_melee", "$dgp_tt_freyja_melee", Skill(7, 3, 4)),
                Good("$dgp_gx_freyja_arrows", "$dgp_tt_freyja_arrows", Skill(8, 14)),
                Good("$dgp_gx_freyja_throw", "$dgp_tt_valkyrie_throw", Skill(5)),
                Valkyrie(),
            }).Capped("$dgp_tt_move_eagle");

            // Hel is built into a local because it sets Movement directly instead of chaining
            // Capped, so it carries no movement tip.
            GodGear hel = Of(new[]
            {
                Best("$dgp_gx_hel_great", "$dgp_wk_great_knives", "$dgp_tt_hel_great", WeaponMatch.Of(GearIds.Mask(7, 1, 4), GearIds.Mask(14), Tri.No, Tri.Any, Tri.Any, Tri.Any), Skill(2)),
                Good("$dgp_gx_hel_himminafl", "$dgp_tt_hel_himminafl", WeaponMatch.Of(GearIds.Mask(4), GearIds.Mask(14), Tri.Yes, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_hel_melee", "$dgp_tt_hel_melee", WeaponMatch.Of(GearIds.Mask(1, 7, 4), GearIds.AllBut(14), Tri.Any, Tri.Any, Tri.Any, Tri.Any), Skill(3, 5)),
            },
                Light("$dgp_gx_hel_regen", "$dgp_tt_hel_regen"),
                Light("$dgp_gx_hel_shroud", "$dgp_tt_hel_shroud"));
            // ArmorFree replaces the capped pace the other gods carry; no tip goes with it.
            hel.Movement = Movement.ArmorFree;
            gods["hel"] = hel;

            gods["hraesvelgr"] = Of(new[]
            {
                Best("$dgp_gx_hraesvelgr_burst", "$dgp_wk_swords_polearms", "$dgp_tt_hraesvelgr_burst", Skill(1, 4)),
                Quick("$dgp_gx_hraesvelgr_sword1", "$dgp_tt_hraesvelgr_sword1", WeaponMatch.Of(GearIds.Mask(1), GearIds.Mask(3), Tri.Any, Tri.Any, Tri.Any, Tri.Any)),
                Quick("$dgp_gx_hraesvelgr_sword2", "$dgp_tt_hraesvelgr_sword2", WeaponMatch.Of(GearIds.Mask(1), GearIds.Mask(14), Tri.Any, Tri.Any, Tri.Any, Tri.Any)),
                Quick("$dgp_gx_hraesvelgr_polearm", "$dgp_tt_hraesvelgr_polearm", Skill(4)),
                Good("$dgp_gx_hraesvelgr_melee", "$dgp_tt_hraesvelgr_melee", Skill(7, 3, 2, 5)),
                Good("$dgp_gx_hraesvelgr_bow", "$dgp_tt_hraesvelgr_bow", Skill(8)),
                Good("$dgp_gx_hraesvelgr_crossbow", "$dgp_tt_hraesvelgr_crossbow", Skill(14)),
                When("$dgp_gx_hraesvelgr_wind", "$dgp_tt_hraesvelgr_wind", true, Skill(7, 12)),
            }).Capped("$dgp_tt_move_eagle");

            // There are two Best lines, so either the bow and crossbow or the knives alone favour
            // the kit.
            gods["kvasir"] = Of(new[]
            {
                Best("$dgp_gx_kvasir_arrows", "$dgp_wk_bows", "$dgp_tt_kvasir_arrows", Skill(8, 14)),
                Best("$dgp_gx_kvasir_knives", "$dgp_wk_knives", "$dgp_tt_kvasir_knives", Skill(2)),
                Good("$dgp_gx_kvasir_fist", "$dgp_tt_kvasir_fist",
                    WeaponMatch.Of(GearIds.Mask(11), -1, Tri.Any, Tri.No, Tri.Any, Tri.Any),
                    WeaponMatch.Of(GearIds.Mask(11), -1, Tri.Any, Tri.Any, Tri.Any, Tri.Yes)),
                When("$dgp_gx_kvasir_drawlight", "$dgp_tt_kvasir_draw", false, Skill(8)),
                When("$dgp_gx_kvasir_reloadlight", "$dgp_tt_kvasir_reload", false, Skill(14)),
            },
                Light("$dgp_gx_kvasir_flesh", "$dgp_tt_kvasir_flesh"),
                Light("$dgp_gx_kvasir_draw", "$dgp_tt_kvasir_drawoff"));

            gods["njord"] = Of(new[]
            {
                Best("$dgp_gx_njord_blade", "$dgp_wk_axes_swords_polearms", "$dgp_tt_njord_blade", WeaponMatch.Of(GearIds.Mask(7, 1, 4), -1, Tri.No, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_njord_himminafl", "$dgp_tt_njord_himminafl", WeaponMatch.Of(GearIds.Mask(4), -1, Tri.Yes, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_njord_melee", "$dgp_tt_njord_melee", Skill(3, 5)),
                Good("$dgp_gx_njord_arrows", "$dgp_tt_njord_arrows", Skill(8, 14)),
                Quick("$dgp_gx_njord_polearm", "$dgp_tt_njord_polearm", Skill(4)),
                Quick("$dgp_gx_njord_sledge", "$dgp_tt_njord_sledge", WeaponMatch.Of(GearIds.Mask(3), GearIds.Mask(14), Tri.Any, Tri.Any, Tri.Any, Tri.Any)),
                When("$dgp_gx_njord_watershield", "$dgp_tt_njord_watershield", true, Skill(12)),
                Bear(),
            }).Capped("$dgp_tt_move_bear");

            gods["surtr"] = Of(new[]
            {
                Best("$dgp_gx_surtr_blade", "$dgp_wk_axes_swords_polearms", "$dgp_tt_surtr_blade", WeaponMatch.Of(GearIds.Mask(7, 1, 4), -1, Tri.No, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_surtr_himminafl", "$dgp_tt_surtr_himminafl", WeaponMatch.Of(GearIds.Mask(4), -1, Tri.Yes, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_surtr_melee", "$dgp_tt_surtr_melee", Skill(3, 5)),
                Good("$dgp_gx_surtr_arrows", "$dgp_tt_surtr_arrows", Skill(8, 14)),
                Bear(),
            }).Capped("$dgp_tt_move_bear");

            // The two club Bests split on the second mask: one matches anything but skill 14
            // there, the other only skill 14, so exactly one of them fires for a club.
            gods["thor"] = Of(new[]
            {
                Best("$dgp_gx_thor_club1h", "$dgp_wk_clubs", "$dgp_tt_thor_club1h", WeaponMatch.Of(GearIds.Mask(3), GearIds.AllBut(14), Tri.Any, Tri.Any, Tri.Any, Tri.Any)),
                Best("$dgp_gx_thor_sledge", "$dgp_wk_clubs", "$dgp_tt_thor_sledge", WeaponMatch.Of(GearIds.Mask(3), GearIds.Mask(14), Tri.Any, Tri.Any, Tri.Any, Tri.Any)),
                Best("$dgp_gx_thor_himminafl", "$dgp_wk_himminafl", "$dgp_tt_thor_himminafl", WeaponMatch.Of(GearIds.Mask(4), -1, Tri.Yes, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_thor_burst", "$dgp_tt_thor_burst", Skill(7, 3)),
                Good("$dgp_gx_thor_axes", "$dgp_tt_thor_axes", Skill(7)),
                Good("$dgp_gx_thor_melee", "$dgp_tt_thor_melee", WeaponMatch.Of(GearIds.Mask(1, 4, 5), -1, Tri.No, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_thor_arrows", "$dgp_tt_thor_arrows", Skill(8, 14)),
                Bear(),
                When("$dgp_gx_thor_aura2h", "$dgp_tt_thor_aura2h", true, WeaponMatch.Of(-1, GearIds.Mask(14), Tri.Any, Tri.No, Tri.Any, Tri.Any)),
                When("$dgp_gx_thor_aura1h", "$dgp_tt_thor_aura1h", true, WeaponMatch.Of(-1, GearIds.Mask(3, 22, 15), Tri.Any, Tri.Any, Tri.Any, Tri.Any)),
            }, new ArmorRule(ArmorNeed.TwoHeavy, "$dgp_gx_thor_heavy", "$dgp_tt_thor_heavy")).Capped("$dgp_tt_move_bear");

            gods["ullr"] = Of(new[]
            {
                Best("$dgp_gx_ullr_arrows", "$dgp_wk_bows", "$dgp_tt_ullr_arrows", Skill(8, 14)),
                Best("$dgp_gx_ullr_knives", "$dgp_wk_knives", "$dgp_tt_ullr_knives", Skill(2)),
                Good("$dgp_gx_ullr_spears", "$dgp_tt_ullr_spears", Skill(5)),
                Quick("$dgp_gx_ullr_axes", "$dgp_tt_ullr_axes", Skill(7)),
                When("$dgp_gx_ullr_drawlight", "$dgp_tt_ullr_draw", false, Skill(8)),
                When("$dgp_gx_ullr_reloadlight", "$dgp_tt_ullr_reload", false, Skill(14)),
            },
                Light("$dgp_gx_ullr_fur", "$dgp_tt_ullr_fur"),
                Light("$dgp_gx_ullr_draw", "$dgp_tt_ullr_drawoff"));

            return gods;
        }

        /// <summary>
        /// This is built once when the class is first touched, and every call to For shares the
        /// same dossier objects.
        /// </summary>
        private static readonly Dictionary<string, GodGear> Gods = Build();
    }
}
