/*
 * Holds each god's weapon and armour rule tables and judges held gear against them. Build fills
 * one GodGear per lowercase god id, and For looks a table up by id. Weapon sorts each rule, speed
 * rules aside while noSpeed is on, against a WeaponProbe into a WeaponVerdict. Armor pairs each
 * armour rule with Satisfied's answer for an ArmorState. ForChangedKit derives a new, filtered
 * GodGear instead of editing the shared one, demoting Best rules so the derived gear never reports
 * a favoured or missing weapon.
 */
using System;
using System.Collections.Generic;

namespace DemigodPanel.Logic
{
    // What a god wants in their hands and on them.
    // One god's gear guide: its weapon rules and armour rules.
    public sealed class GodGear
    {
        /// <summary>
        /// Checked in array order by GearRules.Weapon, and that order is also the order rules
        /// appear within each verdict list.
        /// </summary>
        public readonly WeaponRule[] Weapons;
        /// <summary>
        /// GearRules.Armor judges each rule on its own and returns one outcome per entry, in this
        /// order.
        /// </summary>
        public readonly ArmorRule[] Armor;
        /// <summary>
        /// Left at its default unless Capped or Build sets it; ForChangedKit copies it only under
        /// its own conditions.
        /// </summary>
        public Movement Movement;
        // Why speed is lost; set together with a capped movement.
        public string MovementTip;

        /// <summary>
        /// Takes the arrays as given without copying; GearRules iterates both and reads their
        /// Length, so neither should be null.
        /// </summary>
        public GodGear(WeaponRule[] weapons, ArmorRule[] armor)
        {
            Weapons = weapons; Armor = armor;
        }
    }

    // What one held weapon does for the panel. Trades are gear the god gives up for a stronger blessing;
    // Missing is cleared as soon as a favoured weapon is in hand.
    public sealed class WeaponVerdict
    {
        /// <summary>
        /// Set when at least one matched rule is Best; Weapon then empties Missing.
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

    // One armor rule together with whether the worn armor meets it.
    public readonly struct ArmorOutcome
    {
        public readonly ArmorRule Rule;
        /// <summary>
        /// The answer of GearRules.Satisfied for Rule's need against the armour state passed to
        /// Armor.
        /// </summary>
        public readonly bool Active;

        public ArmorOutcome(ArmorRule rule, bool active)
        {
            Rule = rule; Active = active;
        }
    }

    /// <summary>
    /// Static rule logic plus the god table, looked up through lowercase keys.
    /// </summary>
    public static class GearRules
    {
        // Skill types as the game numbers them.
        const int Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Axes = 7, Bows = 8,
                  ElementalMagic = 9, Unarmed = 11, Pickaxes = 12, Crossbows = 14;
        // Item types as the game numbers them.
        const int OneHanded = 3, Shield = 5, TwoHanded = 14, Torch = 15, TwoHandedLeft = 22;
        /// <summary>
        /// -1 has every bit set, so as an item-type mask it leaves the type unconstrained; Skill
        /// relies on it so only the skill mask narrows a match.
        /// </summary>
        const int AnyMask = -1;

        // One weapon against the gear. Speed rules are left out while noSpeed is on. A Best rule the weapon
        // does not meet counts as missing.
        public static WeaponVerdict Weapon(GodGear gear, in WeaponProbe probe, bool noSpeed)
        {
            var v = new WeaponVerdict();
            foreach (var r in gear.Weapons)
            {
                // The skipped rules are Quick rules and When rules built with speed true; Best,
                // Good and Cost shorthands all pass Speed false.
                if (noSpeed && r.Speed)
                    continue;
                // A matching rule lands in exactly one list: Trade goes to Trades, When to
                // Conditional, and Best and Good to Gets.
                if (r.Matches(in probe))
                {
                    (r.Tier == Tier.Trade ? v.Trades : r.Tier == Tier.When ? v.Conditional : v.Gets).Add(r);
                    // |= keeps Favoured true once any Best matched, so later rules cannot reset
                    // it. Example: a probe matching only Brokkr's Good melee rule leaves Favoured
                    // false, so the unmatched forge rule stays in Missing.
                    v.Favoured |= r.Tier == Tier.Best;
                }
                else if (r.Tier == Tier.Best)
                    v.Missing.Add(r);
            }
            // Nothing is missing once the hand favours the god. Missing is cleared only after the
            // whole loop, so a Best match late in the table still empties what an earlier rule added.
            if (v.Favoured)
                v.Missing.Clear();
            return v;
        }

        // The gear as it stands after a god's kit has changed: rules whose line or tip no longer fits are
        // dropped, and a remaining Best rule is demoted to Good.
        public static GodGear ForChangedKit(GodGear gear, Func<string, bool> fits, bool keepArmorFree)
        {
            // A null gear passes through as null, so the result of For can be handed in without a
            // check.
            if (gear == null) return null;
            // Capacity only; the result may hold fewer rules.
            var weapons = new List<WeaponRule>(gear.Weapons.Length);
            foreach (var r in gear.Weapons)
            {
                // A null Line or Tip counts as fitting. Line is tested first, so fits is never
                // asked about the Tip of a rule whose Line already failed.
                if (r.Line == null || fits(r.Line))
                {
                    // The demoted copy keeps Line, Speed, Tip and matches but drops the kind text
                    // only Best rules carry. With no Best left, Weapon on the result never sets
                    // Favoured and never fills Missing.
                    if (r.Tip == null || fits(r.Tip))
                        weapons.Add(r.Tier == Tier.Best ? new WeaponRule(Tier.Good, r.Line, null, r.Speed, r.Tip, r.Any) : r);
                }
            }
            var armor = new List<ArmorRule>(gear.Armor.Length);
            foreach (var a in gear.Armor)
            {
                // Armour rules pass the same null-or-fits test but are kept unchanged.
                if (a.Line == null || fits(a.Line))
                {
                    if (a.Tip == null || fits(a.Tip))
                        armor.Add(a);
                }
            }
            // A fresh instance, so the shared table returned by For stays as it was; its Movement
            // starts at the default.
            var g = new GodGear(weapons.ToArray(), armor.ToArray());
            // Capped survives only together with a tip that still fits, so a capped gear whose tip
            // is dropped loses the cap as well.
            if (gear.Movement == Movement.Capped && gear.MovementTip != null && fits(gear.MovementTip))
            {
                g.Movement = Movement.Capped;
                g.MovementTip = gear.MovementTip;
            }
            else if (gear.Movement == Movement.ArmorFree && keepArmorFree)
                g.Movement = Movement.ArmorFree;
            // Any other movement, or a condition above that was not met, leaves g.Movement at its
            // default value.
            return g;
        }

        /// <summary>
        /// Maps each ArmorNeed to one check on the state. Example: Heavy 1 fails both NoHeavy,
        /// which needs 0, and TwoHeavy, which needs at least 2.
        /// </summary>
        public static bool Satisfied(ArmorNeed need, in ArmorState s)
        {
            switch (need)
            {
                case ArmorNeed.NoHeavy: return s.Heavy == 0;
                case ArmorNeed.TwoHeavy: return s.Heavy >= 2;
                case ArmorNeed.SetFenris: return s.FenrisSet;
                // Every other need, SetBerserker included, falls to the Berserker set check, so an
                // ArmorNeed value without its own case here would test that set too.
                default: return s.BerserkerSet;
            }
        }

        /// <summary>
        /// Unmet rules are kept with Active false rather than left out.
        /// </summary>
        public static List<ArmorOutcome> Armor(GodGear gear, in ArmorState state)
        {
            var result = new List<ArmorOutcome>(gear.Armor.Length);
            foreach (var a in gear.Armor)
                result.Add(new ArmorOutcome(a, Satisfied(a.Need, in state)));
            return result;
        }

        public static GodGear For(string god)
        {
            // Lowercases with the invariant culture, so "Thor" and "THOR" find the same entry;
            // null or unknown ids give null. The stored instance is returned, so a change to it,
            // such as setting Movement, reaches every later caller.
            return god != null && Gods.TryGetValue(god.ToLowerInvariant(), out var gear) ? gear : null;
        }

        /// <summary>
        /// The lowercase ids Build used, in the dictionary's enumeration order.
        /// </summary>
        public static IEnumerable<string> GodIds => Gods.Keys;

        // Classifier shorthands.
        static WeaponRule Best(string line, string kind, string tip, params WeaponMatch[] any)
            => new WeaponRule(Tier.Best, line, kind, false, tip, any);
        /// <summary>
        /// No kind text here; only Best rules pass one.
        /// </summary>
        static WeaponRule Good(string line, string tip, params WeaponMatch[] any) => new WeaponRule(Tier.Good, line, null, false, tip, any);
        /// <summary>
        /// A Good rule flagged as a speed rule, so Weapon skips it while noSpeed is on.
        /// </summary>
        static WeaponRule Quick(string line, string tip, params WeaponMatch[] any) => new WeaponRule(Tier.Good, line, null, true, tip, any);
        /// <summary>
        /// Cost rules become Trade tier and land in Trades when matched, never in Gets or Missing.
        /// </summary>
        static WeaponRule Cost(string line, string tip, params WeaponMatch[] any) => new WeaponRule(Tier.Trade, line, null, false, tip, any);
        /// <summary>
        /// The caller picks the speed flag, so a When rule is skipped under noSpeed only when built
        /// with true.
        /// </summary>
        static WeaponRule When(string line, string tip, bool speed, params WeaponMatch[] any)
            => new WeaponRule(Tier.When, line, null, speed, tip, any);
        /// <summary>
        /// NoHeavy armour, met only when no heavy pieces are worn.
        /// </summary>
        static ArmorRule Light(string line, string tip) => new ArmorRule(ArmorNeed.NoHeavy, line, tip);
        /// <summary>
        /// params lets a god list none, one or several armour rules; with none, Armor is an empty
        /// array.
        /// </summary>
        static GodGear Of(WeaponRule[] weapons, params ArmorRule[] armor) => new GodGear(weapons, armor);
        /// <summary>
        /// Changes the gear passed in and returns that same instance, so it can wrap Of inline in
        /// Build.
        /// </summary>
        static GodGear Capped(this GodGear gear, string tip) { gear.Movement = Movement.Capped; gear.MovementTip = tip; return gear; }
        /// <summary>
        /// Only the skill mask constrains; the item-type mask is AnyMask and all four flags are
        /// Any.
        /// </summary>
        static WeaponMatch Skill(params int[] skills)
            => WeaponMatch.Of(GearIds.Mask(skills), AnyMask, Tri.Any, Tri.Any, Tri.Any, Tri.Any);

        /// <summary>
        /// Built anew on each call, so each god listing it holds its own equal rule; it is a When
        /// rule with the speed flag off.
        /// </summary>
        static WeaponRule Bear() => When("$dgp_gx_bear", "$dgp_tt_bear", false, Skill(Swords, Clubs, Polearms, Spears, Axes));
        /// <summary>
        /// Matches on item type alone, the Shield mask, with no skill mask given.
        /// </summary>
        static WeaponRule Valkyrie() => Good("$dgp_gx_valkyrie_shield", "$dgp_tt_valkyrie_shield",
            WeaponMatch.OfType(GearIds.Mask(Shield)));

        /// <summary>
        /// Keys must be lowercase, because For lowercases the requested id before looking it up.
        /// </summary>
        static Dictionary<string, GodGear> Build()
        {
            var g = new Dictionary<string, GodGear>();

            // Brokkr's speed rule and block rule both match the two-handed type, so one two-handed
            // weapon can enter Gets twice while noSpeed is off.
            g["brokkr"] = Capped(Of(new[]
            {
                Best("$dgp_gx_brokkr_forge", "$dgp_wk_axes_clubs", "$dgp_tt_brokkr_forge",
                    Skill(Axes, Clubs)),
                Good("$dgp_gx_brokkr_melee", "$dgp_tt_brokkr_melee",
                    Skill(Swords, Polearms, Spears)),
                Quick("$dgp_gx_brokkr_speed", "$dgp_tt_brokkr_speed", WeaponMatch.OfType(GearIds.Mask(TwoHanded))),
                Good("$dgp_gx_brokkr_block", "$dgp_tt_brokkr_block", WeaponMatch.OfType(GearIds.Mask(TwoHanded))),
                Good("$dgp_gx_brokkr_crossbow", "$dgp_tt_brokkr_crossbow", Skill(Crossbows))
            }), "$dgp_tt_move_titan");
            // Eir and Freyja share one shape: a sword and spear Best rule, Good fallbacks, the
            // shared Valkyrie throw tip and the shield rule, and the eagle movement tip. Only Eir
            // adds a light-armour rule.
            g["eir"] = Capped(Of(new[]
            {
                Best("$dgp_gx_eir_blade", "$dgp_wk_swords_spears", "$dgp_tt_eir_blade",
                    Skill(Spears, Swords)),
                Good("$dgp_gx_eir_melee", "$dgp_tt_eir_melee", Skill(Axes, Clubs, Polearms)),
                Good("$dgp_gx_eir_arrows", "$dgp_tt_eir_arrows", Skill(Bows, Crossbows)),
                Good("$dgp_gx_eir_throw", "$dgp_tt_valkyrie_throw", Skill(Spears)),
                Valkyrie()
            }, Light("$dgp_gx_eir_purity", "$dgp_tt_eir_purity")), "$dgp_tt_move_eagle");
            // Fenrir is not Capped, so its Movement stays at the default. Its Best and Cost rules
            // match the same unarmed mask and differ only in the second flag, Yes against No.
            g["fenrir"] = Of(new[]
            {
                Best("$dgp_gx_fenrir_claws", "$dgp_wk_bare", null,
                    WeaponMatch.Of(GearIds.Mask(Unarmed), AnyMask, Tri.Any, Tri.Yes, Tri.Any, Tri.Any)),
                Cost("$dgp_gx_fenrir_fist", "$dgp_tt_fenrir_fist",
                    WeaponMatch.Of(GearIds.Mask(Unarmed), AnyMask, Tri.Any, Tri.No, Tri.Any, Tri.Any)),
                Good("$dgp_gx_fenrir_arrows", "$dgp_tt_fenrir_arrows", Skill(Bows, Crossbows)),
                Good("$dgp_gx_fenrir_staff", "$dgp_tt_fenrir_staff",
                    WeaponMatch.Of(GearIds.Mask(ElementalMagic), AnyMask, Tri.Any, Tri.Any, Tri.Yes, Tri.Any))
            }, Light("$dgp_gx_fenrir_frostbody", "$dgp_tt_fenrir_frostbody"),
               Light("$dgp_gx_fenrir_speed", "$dgp_tt_fenrir_speed"),
               new ArmorRule(ArmorNeed.SetFenris, "$dgp_gx_fenrir_set_fenris", "$dgp_tt_fenrir_set_fenris"),
               new ArmorRule(ArmorNeed.SetBerserker, "$dgp_gx_fenrir_set_berserker", "$dgp_tt_fenrir_set_berserker"));
            // Freyja has no armour rules, so Armor returns an empty list for her.
            g["freyja"] = Capped(Of(new[]
            {
                Best("$dgp_gx_freyja_blade", "$dgp_wk_swords_spears", "$dgp_tt_freyja_blade",
                    Skill(Spears, Swords)),
                Good("$dgp_gx_freyja_melee", "$dgp_tt_freyja_melee", Skill(Axes, Clubs, Polearms)),
                Good("$dgp_gx_freyja_arrows", "$dgp_tt_freyja_arrows", Skill(Bows, Crossbows)),
                Good("$dgp_gx_freyja_throw", "$dgp_tt_valkyrie_throw", Skill(Spears)),
                Valkyrie()
            }), "$dgp_tt_move_eagle");
            // Hel goes into a local rather than through Capped, so its Movement can be set below.
            // Its Best rule takes two matches: a two-handed axe, sword or polearm with the first
            // flag No, and a knives skill match.
            var hel = Of(new[]
            {
                Best("$dgp_gx_hel_great", "$dgp_wk_great_knives", "$dgp_tt_hel_great",
                    WeaponMatch.Of(GearIds.Mask(Axes, Swords, Polearms), GearIds.Mask(TwoHanded), Tri.No, Tri.Any, Tri.Any, Tri.Any),
                    Skill(Knives)),
                Good("$dgp_gx_hel_himminafl", "$dgp_tt_hel_himminafl",
                    WeaponMatch.Of(GearIds.Mask(Polearms), GearIds.Mask(TwoHanded), Tri.Yes, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_hel_melee", "$dgp_tt_hel_melee",
                    WeaponMatch.Of(GearIds.Mask(Swords, Axes, Polearms), GearIds.AllBut(TwoHanded), Tri.Any, Tri.Any, Tri.Any, Tri.Any),
                    Skill(Clubs, Spears))
            }, Light("$dgp_gx_hel_regen", "$dgp_tt_hel_regen"),
               Light("$dgp_gx_hel_shroud", "$dgp_tt_hel_shroud"));
            // ArmorFree is the one movement ForChangedKit can keep without a tip, and only when
            // keepArmorFree is passed.
            hel.Movement = Movement.ArmorFree;
            g["hel"] = hel;
            // Hraesvelgr's three Quick rules and its wind When rule, built with speed true, are
            // all skipped while noSpeed is on.
            g["hraesvelgr"] = Capped(Of(new[]
            {
                Best("$dgp_gx_hraesvelgr_burst", "$dgp_wk_swords_polearms", "$dgp_tt_hraesvelgr_burst",
                    Skill(Swords, Polearms)),
                Quick("$dgp_gx_hraesvelgr_sword1", "$dgp_tt_hraesvelgr_sword1",
                    WeaponMatch.Of(GearIds.Mask(Swords), GearIds.Mask(OneHanded), Tri.Any, Tri.Any, Tri.Any, Tri.Any)),
                Quick("$dgp_gx_hraesvelgr_sword2", "$dgp_tt_hraesvelgr_sword2",
                    WeaponMatch.Of(GearIds.Mask(Swords), GearIds.Mask(TwoHanded), Tri.Any, Tri.Any, Tri.Any, Tri.Any)),
                Quick("$dgp_gx_hraesvelgr_polearm", "$dgp_tt_hraesvelgr_polearm",
                    Skill(Polearms)),
                Good("$dgp_gx_hraesvelgr_melee", "$dgp_tt_hraesvelgr_melee", Skill(Axes, Clubs, Knives, Spears)),
                Good("$dgp_gx_hraesvelgr_bow", "$dgp_tt_hraesvelgr_bow",
                    Skill(Bows)),
                Good("$dgp_gx_hraesvelgr_crossbow", "$dgp_tt_hraesvelgr_crossbow",
                    Skill(Crossbows)),
                When("$dgp_gx_hraesvelgr_wind", "$dgp_tt_hraesvelgr_wind", true,
                    Skill(Axes, Pickaxes))
            }), "$dgp_tt_move_eagle");
            // Kvasir has two Best rules, so a match on either sets Favoured, and Weapon then
            // clears the other from Missing.
            g["kvasir"] = Of(new[]
            {
                Best("$dgp_gx_kvasir_arrows", "$dgp_wk_bows", "$dgp_tt_kvasir_arrows",
                    Skill(Bows, Crossbows)),
                Best("$dgp_gx_kvasir_knives", "$dgp_wk_knives", "$dgp_tt_kvasir_knives",
                    Skill(Knives)),
                Good("$dgp_gx_kvasir_fist", "$dgp_tt_kvasir_fist",
                    WeaponMatch.Of(GearIds.Mask(Unarmed), AnyMask, Tri.Any, Tri.No, Tri.Any, Tri.Any),
                    WeaponMatch.Of(GearIds.Mask(Unarmed), AnyMask, Tri.Any, Tri.Any, Tri.Any, Tri.Yes)),
                When("$dgp_gx_kvasir_drawlight", "$dgp_tt_kvasir_draw", false,
                    Skill(Bows)),
                When("$dgp_gx_kvasir_reloadlight", "$dgp_tt_kvasir_reload", false,
                    Skill(Crossbows))
            }, Light("$dgp_gx_kvasir_flesh", "$dgp_tt_kvasir_flesh"),
               Light("$dgp_gx_kvasir_draw", "$dgp_tt_kvasir_drawoff"));
            // Njord's Best and himminafl rules both match polearms and differ in the first flag,
            // No against Yes.
            g["njord"] = Capped(Of(new[]
            {
                Best("$dgp_gx_njord_blade", "$dgp_wk_axes_swords_polearms", "$dgp_tt_njord_blade",
                    WeaponMatch.Of(GearIds.Mask(Axes, Swords, Polearms), AnyMask, Tri.No, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_njord_himminafl", "$dgp_tt_njord_himminafl",
                    WeaponMatch.Of(GearIds.Mask(Polearms), AnyMask, Tri.Yes, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_njord_melee", "$dgp_tt_njord_melee", Skill(Clubs, Spears)),
                Good("$dgp_gx_njord_arrows", "$dgp_tt_njord_arrows", Skill(Bows, Crossbows)),
                Quick("$dgp_gx_njord_polearm", "$dgp_tt_njord_polearm", Skill(Polearms)),
                Quick("$dgp_gx_njord_sledge", "$dgp_tt_njord_sledge",
                    WeaponMatch.Of(GearIds.Mask(Clubs), GearIds.Mask(TwoHanded), Tri.Any, Tri.Any, Tri.Any, Tri.Any)),
                When("$dgp_gx_njord_watershield", "$dgp_tt_njord_watershield", true,
                    Skill(Pickaxes)),
                Bear()
            }), "$dgp_tt_move_bear");
            // Surtr repeats the match shapes of Njord's first four rules with its own texts, drops
            // the speed and pickaxe rules, and ends with the shared Bear rule.
            g["surtr"] = Capped(Of(new[]
            {
                Best("$dgp_gx_surtr_blade", "$dgp_wk_axes_swords_polearms", "$dgp_tt_surtr_blade",
                    WeaponMatch.Of(GearIds.Mask(Axes, Swords, Polearms), AnyMask, Tri.No, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_surtr_himminafl", "$dgp_tt_surtr_himminafl",
                    WeaponMatch.Of(GearIds.Mask(Polearms), AnyMask, Tri.Yes, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_surtr_melee", "$dgp_tt_surtr_melee", Skill(Clubs, Spears)),
                Good("$dgp_gx_surtr_arrows", "$dgp_tt_surtr_arrows", Skill(Bows, Crossbows)),
                Bear()
            }), "$dgp_tt_move_bear");
            // Thor has three Best rules, and any one of them favours him. Both aura When rules are
            // speed rules, and his TwoHeavy armour rule is the only one in the table.
            g["thor"] = Capped(Of(new[]
            {
                Best("$dgp_gx_thor_club1h", "$dgp_wk_clubs", "$dgp_tt_thor_club1h",
                    WeaponMatch.Of(GearIds.Mask(Clubs), GearIds.AllBut(TwoHanded), Tri.Any, Tri.Any, Tri.Any, Tri.Any)),
                Best("$dgp_gx_thor_sledge", "$dgp_wk_clubs", "$dgp_tt_thor_sledge",
                    WeaponMatch.Of(GearIds.Mask(Clubs), GearIds.Mask(TwoHanded), Tri.Any, Tri.Any, Tri.Any, Tri.Any)),
                Best("$dgp_gx_thor_himminafl", "$dgp_wk_himminafl", "$dgp_tt_thor_himminafl",
                    WeaponMatch.Of(GearIds.Mask(Polearms), AnyMask, Tri.Yes, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_thor_burst", "$dgp_tt_thor_burst",
                    Skill(Axes, Clubs)),
                Good("$dgp_gx_thor_axes", "$dgp_tt_thor_axes",
                    Skill(Axes)),
                Good("$dgp_gx_thor_melee", "$dgp_tt_thor_melee",
                    WeaponMatch.Of(GearIds.Mask(Swords, Polearms, Spears), AnyMask, Tri.No, Tri.Any, Tri.Any, Tri.Any)),
                Good("$dgp_gx_thor_arrows", "$dgp_tt_thor_arrows", Skill(Bows, Crossbows)),
                Bear(),
                When("$dgp_gx_thor_aura2h", "$dgp_tt_thor_aura2h", true,
                    WeaponMatch.Of(AnyMask, GearIds.Mask(TwoHanded), Tri.Any, Tri.No, Tri.Any, Tri.Any)),
                When("$dgp_gx_thor_aura1h", "$dgp_tt_thor_aura1h", true,
                    WeaponMatch.Of(AnyMask, GearIds.Mask(OneHanded, TwoHandedLeft, Torch), Tri.Any, Tri.Any, Tri.Any, Tri.Any))
            }, new ArmorRule(ArmorNeed.TwoHeavy, "$dgp_gx_thor_heavy", "$dgp_tt_thor_heavy")), "$dgp_tt_move_bear");
            // Ullr has two Best rules and draw and reload When rules like Kvasir's, with spear and
            // axe rules instead of a fist rule. It has two light-armour rules and, like Kvasir, is
            // not Capped.
            g["ullr"] = Of(new[]
            {
                Best("$dgp_gx_ullr_arrows", "$dgp_wk_bows", "$dgp_tt_ullr_arrows",
                    Skill(Bows, Crossbows)),
                Best("$dgp_gx_ullr_knives", "$dgp_wk_knives", "$dgp_tt_ullr_knives",
                    Skill(Knives)),
                Good("$dgp_gx_ullr_spears", "$dgp_tt_ullr_spears", Skill(Spears)),
                Quick("$dgp_gx_ullr_axes", "$dgp_tt_ullr_axes", Skill(Axes)),
                When("$dgp_gx_ullr_drawlight", "$dgp_tt_ullr_draw", false,
                    Skill(Bows)),
                When("$dgp_gx_ullr_reloadlight", "$dgp_tt_ullr_reload", false,
                    Skill(Crossbows))
            }, Light("$dgp_gx_ullr_fur", "$dgp_tt_ullr_fur"), Light("$dgp_gx_ullr_draw", "$dgp_tt_ullr_drawoff"));

            return g;
        }

        /// <summary>
        /// Build runs once and every For call shares its instances. The constants Build reads are
        /// compile-time, so this field's position in the class does not matter.
        /// </summary>
        static readonly Dictionary<string, GodGear> Gods = Build();
    }
}
