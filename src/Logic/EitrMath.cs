using System;

namespace DemigodPanel.Logic;

// What a use takes at the least, and the most it could take.
public readonly struct EitrUse
{
    public readonly double Needed;
    public readonly double Most;
    public readonly bool ByAttack;

    public EitrUse(double needed, double most, bool byAttack)
    {
        Needed = needed;
        // Most is raised to Needed, so TakesMore is never negative.
        Most = Math.Max(needed, most);
        ByAttack = byAttack;
    }

    /// <summary>
    /// Negative costs count as free.
    /// </summary>
    public static EitrUse ByNd(double cost) => new EitrUse(Math.Max(0, cost), Math.Max(0, cost), false);
    public bool Any => Needed > 0;
    /// <summary>
    /// Differences under 0.05 are treated as equal, so rounding noise does not show as a range.
    /// </summary>
    public bool TakesMore => Most - Needed >= 0.05;

    public bool Affordable(double eitr)
        => ByAttack ? EitrMath.AttackAffordable(eitr, Needed) : EitrMath.NdAffordable(eitr, Needed);
}

// The game's arithmetic, mirrored so the panel shows what the next attack will really
// take rather than its listed price.
public static class EitrMath
{
    // The charge after the skill discount: up to 33% off at skill 100.
    public static double AttackCharge(double cost, double unarmed)
    {
        if (cost <= 0) return 0;
        // The skill is clamped to 0..100. Example: cost 30 at skill 50 costs 30 - 30·0.33·0.5 =
        // 25.05.
        var t = Math.Max(0, Math.Min(1, unarmed / 100));
        return cost - cost * 0.33 * t;
    }

    // The attack needs a little more than its charge before it goes.
    public static bool AttackAffordable(double eitr, double charge)
        => charge <= 0 || eitr > charge + 0.1;

    // Norse Demigods only needs the cost itself.
    public static bool NdAffordable(double eitr, double cost) => cost <= 0 || eitr >= cost;
}
