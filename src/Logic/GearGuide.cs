/*
 * Sorts a god's weapon rules into the guide's tiers and names the weapon families that no rule
 * covers. Each WeaponRule holds several WeaponMatch shapes and applies when any one of them
 * matches a WeaponProbe. A match tests skill and item type against bit masks built by GearIds,
 * then checks four three-way flags. GearGuide.For files every rule of a GodGear by tier, then
 * tests each entry of Families against every shape it lists, and any family that none of the kept
 * rules match goes into NoBonus. Both passes apply the same noSpeed filter, so a dropped speed
 * rule cannot count as covering a family.
 */
using System.Collections.Generic;

namespace DemigodPanel.Logic;

// One weapon shape a rule applies to.
public readonly struct WeaponMatch
{
    public readonly int Skills;      // id bit per skill
    public readonly int ItemTypes;   // id bit per item type, -1 = any
    /// <summary>
    /// Three-way conditions on the probe's flags: Tri.Any ignores the flag, Tri.Yes needs the flag
    /// true, and any other value needs it false.
    /// </summary>
    public readonly Tri Himminafl;
    public readonly Tri Bare;
    public readonly Tri FrostStaff;
    public readonly Tri HandsFull;

    private WeaponMatch(int skills, int itemTypes, Tri himminafl, Tri bare, Tri frostStaff, Tri handsFull)
    {
        Skills = skills;
        ItemTypes = itemTypes;
        Himminafl = himminafl;
        Bare = bare;
        FrostStaff = frostStaff;
        HandsFull = handsFull;
    }

    /// <summary>
    /// Item types default to GearIds.All, so a rule given only a skill mask matches every item type
    /// of those skills.
    /// </summary>
    public static WeaponMatch Of(int skills, int itemTypes = GearIds.All,
        Tri himminafl = Tri.Any, Tri bare = Tri.Any, Tri frostStaff = Tri.Any, Tri handsFull = Tri.Any)
        => new WeaponMatch(skills, itemTypes, himminafl, bare, frostStaff, handsFull);

    // Any skill, the given item types.
    public static WeaponMatch OfType(int itemTypes)
        => new WeaponMatch(GearIds.All, itemTypes, Tri.Any, Tri.Any, Tri.Any, Tri.Any);

    /// <summary>
    /// All six tests must pass for the shape to match.
    /// </summary>
    public bool Matches(in WeaponProbe p)
        => GearIds.In(Skills, p.Skill)
           && GearIds.In(ItemTypes, p.ItemType)
           && Check(Himminafl, p.Himminafl)
           && Check(Bare, p.Bare)
           && Check(FrostStaff, p.FrostStaff)
           && Check(HandsFull, p.HandsFull);

    /// <summary>
    /// This parses as (want == Tri.Yes) == have, so a want other than Any matches only when have
    /// equals whether want is Yes; for example, want Yes with have false fails.
    /// </summary>
    private static bool Check(Tri want, bool have) => want == Tri.Any || want == Tri.Yes == have;
}

/// <summary>
/// One line of a god's guide: its tier, text and tooltip, and the shapes it covers, with Kind
/// carried as given.
/// </summary>
public sealed class WeaponRule
{
    public readonly Tier Tier;
    public readonly string Line;
    public readonly string Kind;
    public readonly bool Speed;  // about attack speed
    public readonly string Tip;
    private readonly WeaponMatch[] _any;
    internal WeaponMatch[] Any => _any;

    public WeaponRule(Tier tier, string line, string kind, bool speed, string tip, params WeaponMatch[] any)
    {
        Tier = tier;
        Line = line;
        Kind = kind;
        Speed = speed;
        Tip = tip;
        _any = any;
    }

    /// <summary>
    /// True when any shape matches. A rule built with no shapes never matches, so it is still
    /// listed under its tier but covers no family.
    /// </summary>
    public bool Matches(in WeaponProbe probe)
    {
        for (var i = 0; i < _any.Length; i++)
            if (_any[i].Matches(probe)) return true;
        return false;
    }
}

// An armour requirement with its line and tooltip.
public sealed class ArmorRule
{
    public readonly ArmorNeed Need;
    public readonly string Line;
    public readonly string Tip;

    public ArmorRule(ArmorNeed need, string line, string tip)
    {
        Need = need;
        Line = line;
        Tip = tip;
    }
}

// One weapon family's row in the guide: the shapes that resolve to it, named once.
public sealed class WeaponFamily
{
    public readonly string Name;
    public readonly WeaponProbe[] Shapes;

    public WeaponFamily(string name, params WeaponProbe[] shapes)
    {
        Name = name;
        Shapes = shapes;
    }
}

// A god's weapon rules split by tier, plus the families none of them reach.
public sealed class GearGuideResult
{
    /// <summary>
    /// Only GearGuide.For fills these, each list in the order the rules appear in GodGear.Weapons.
    /// The capacities are starting sizes, not limits.
    /// </summary>
    public readonly List<WeaponRule> Best = new List<WeaponRule>(4);
    public readonly List<WeaponRule> Good = new List<WeaponRule>(6);
    public readonly List<WeaponRule> When = new List<WeaponRule>(4);
    public readonly List<WeaponRule> Costs = new List<WeaponRule>(2);
    public readonly List<string> NoBonus = new List<string>(8);
}

public static class GearGuide
{
    /// <summary>
    /// Skill ids kept next to GearIds, which has no blocking or blood magic entry.
    /// </summary>
    private const int Blocking = 6;
    private const int BloodMagic = 10;

    /// <summary>
    /// A probe with every flag left false, so it only meets rules whose three-way flags are Any or
    /// ask for false.
    /// </summary>
    private static WeaponProbe P(int skill, int itemType) => new WeaponProbe { Skill = skill, ItemType = itemType };

    /// <summary>
    /// A null gear gives an empty result, NoBonus included, because the family pass is skipped as
    /// well. With noSpeed set, speed rules are left out of every tier and cannot mark a family as
    /// covered.
    /// </summary>
    public static GearGuideResult For(GodGear gear, bool noSpeed = false)
    {
        var r = new GearGuideResult();
        if (gear == null) return r;
        foreach (var w in gear.Weapons)
        {
            if (noSpeed && w.Speed) continue;
            // Anything not Best, Good or When counts as a cost.
            switch (w.Tier)
            {
                case Tier.Best: r.Best.Add(w); break;
                case Tier.Good: r.Good.Add(w); break;
                case Tier.When: r.When.Add(w); break;
                default: r.Costs.Add(w); break;
            }
        }
        // Runs after the tiering and adds the name strings to NoBonus in Families order.
        foreach (var f in Families)
            if (!Touched(gear, f, noSpeed)) r.NoBonus.Add(f.Name);
        return r;
    }

    // The rows the guide names, by the game's skill id and item type.
    public static readonly WeaponFamily[] Families =
    {
        new WeaponFamily("$dgp_fam_swords", P(GearIds.Swords, GearIds.OneHanded), P(GearIds.Swords, GearIds.TwoHanded)),
        new WeaponFamily("$dgp_fam_axes", P(GearIds.Axes, GearIds.OneHanded), P(GearIds.Axes, GearIds.TwoHanded)),
        new WeaponFamily("$dgp_fam_clubs", P(GearIds.Clubs, GearIds.OneHanded), P(GearIds.Clubs, GearIds.TwoHanded)),
        new WeaponFamily("$dgp_fam_polearms",
            P(GearIds.Polearms, GearIds.TwoHanded),
            new WeaponProbe { Skill = GearIds.Polearms, ItemType = GearIds.TwoHanded, Himminafl = true }),
        new WeaponFamily("$dgp_fam_spears", P(GearIds.Spears, GearIds.OneHanded)),
        new WeaponFamily("$dgp_fam_knives", P(GearIds.Knives, GearIds.OneHanded), P(GearIds.Knives, GearIds.TwoHanded)),
        new WeaponFamily("$dgp_fam_fists", P(GearIds.Unarmed, GearIds.TwoHanded)),
        new WeaponFamily("$dgp_fam_bows", P(GearIds.Bows, GearIds.Bow)),
        new WeaponFamily("$dgp_fam_crossbows", P(GearIds.Crossbows, GearIds.Bow)),
        new WeaponFamily("$dgp_fam_staffs",
            P(GearIds.ElementalMagic, GearIds.TwoHanded), new WeaponProbe { Skill = GearIds.ElementalMagic, ItemType = GearIds.TwoHanded, FrostStaff = true },
            new WeaponProbe { Skill = GearIds.ElementalMagic, ItemType = GearIds.TwoHandedLeft, FrostStaff = true },
            P(BloodMagic, GearIds.TwoHanded), P(BloodMagic, GearIds.TwoHandedLeft)),
        new WeaponFamily("$dgp_fam_pickaxes", P(GearIds.Pickaxes, GearIds.TwoHanded)),
        new WeaponFamily("$dgp_fam_shields", P(Blocking, GearIds.Shield)),
    };

    /// <summary>
    /// True when any kept rule matches any of the family's shapes. For polearms, a rule limited to
    /// Himminafl = Yes still counts, through the second shape, which has Himminafl set.
    /// </summary>
    private static bool Touched(GodGear gear, WeaponFamily family, bool noSpeed)
    {
        foreach (var s in family.Shapes)
            foreach (var w in gear.Weapons)
            {
                if (noSpeed && w.Speed) continue;
                if (w.Matches(s)) return true;
            }
        return false;
    }
}

/// <summary>
/// Skill and item-type ids used to build masks. Each id is a bit position, so a mask can hold ids 0
/// to 30.
/// </summary>
public static class GearIds
{
    // Skill ids.
    public const int Swords = 1;
    public const int Knives = 2;
    public const int Clubs = 3;
    public const int Polearms = 4;
    public const int Spears = 5;
    public const int Axes = 7;
    public const int Bows = 8;
    public const int ElementalMagic = 9;
    public const int Unarmed = 11;
    public const int Pickaxes = 12;
    public const int Crossbows = 14;

    // Item types.
    public const int OneHanded = 3;
    public const int Bow = 4;
    public const int Shield = 5;
    public const int Helmet = 6;
    public const int Chest = 7;
    public const int Legs = 11;
    public const int TwoHanded = 14;
    public const int Torch = 15;
    public const int TwoHandedLeft = 22;

    public const string HimminaflName = "$item_atgeir_himminafl";

    // Movement modifier below which an item counts as heavy.
    public const float HeavyBelow = -0.045f;

    public const int All = -1;

    /// <summary>
    /// For example, -0.05 counts as heavy and -0.04 does not; exactly -0.045 is not heavy.
    /// </summary>
    public static bool IsHeavy(float movementModifier) => movementModifier < HeavyBelow;

    /// <summary>
    /// Sets one bit per id: Mask(Swords, Axes) is (1 &lt;&lt; 1) | (1 &lt;&lt; 7) = 130. Listing an
    /// id twice changes nothing.
    /// </summary>
    public static int Mask(params int[] ids)
    {
        var mask = 0;
        foreach (var id in ids) mask |= 1 << id;
        return mask;
    }

    /// <summary>
    /// The complement is negative, so besides leaving out each listed id it also lets In accept ids
    /// outside 0 to 30; for example, AllBut(Swords) is ~2 = -3.
    /// </summary>
    public static int AllBut(params int[] ids) => ~Mask(ids);

    /// <summary>
    /// An All mask (-1) has every bit set, so it accepts any id.
    /// </summary>
    internal static bool In(int mask, int id)
    {
        // An id outside the 31 usable bits is only in a negative mask, such as All.
        if (id < 0 || id >= 31) return mask < 0;
        return (mask & (1 << id)) != 0;
    }
}
