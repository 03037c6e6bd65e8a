using System;
using System.Collections.Generic;

namespace DemigodPanel.Logic;

/// <summary>
/// What the trophy tiers say about a level cap at the current level.
/// </summary>
public readonly struct CapState
{
    public CapState(int tier, int cap, int nextTier, int nextCap, bool capped)
    {
        Tier = tier;
        Cap = cap;
        NextTier = nextTier;
        NextCap = nextCap;
        Capped = capped;
    }

    public int Tier { get; } // highest trophy owned, 0 = none
    public int Cap { get; } // cap of the highest tier, 0 = none
    public int NextTier { get; } // tier that raises the cap, -1 = none
    public int NextCap { get; } // cap the next tier unlocks, 0 = n/a
    public bool Capped { get; } // the player has hit Cap
}

public static class CapTiers
{
    // The cap in force is the one of the highest tier whose trophy is owned.
    public static CapState Evaluate(
        IReadOnlyList<string> trophies, IReadOnlyList<int> caps, Func<string, bool> known,
        float level, bool capsEnabled)
    {
        // Mismatched or empty lists give "no cap" rather than throwing on an index.
        if (trophies == null || caps == null || trophies.Count == 0 || trophies.Count != caps.Count)
            return new CapState(0, 0, -1, 0, false);

        // Index 0 is the tier without a trophy, so the search stops above it.
        var owned = 0;
        // Walks down from the top tier, so owning a higher trophy outranks any lower one; tiers
        // with empty trophy names are skipped.
        for (var i = trophies.Count - 1; i > 0; i--)
            if (!string.IsNullOrEmpty(trophies[i]) && known(trophies[i])) { owned = i; break; }

        // With caps off the owned tier is still reported, but the cap and next tier are not.
        if (!capsEnabled) return new CapState(owned, 0, -1, 0, false);

        var cap = caps[owned];
        // A cap of 0 means uncapped, so there is no next tier to show. With caps {0,30,60}, owning
        // tier 1 at level 30 gives cap 30, next tier 2 with cap 60, and Capped.
        var nextTier = cap > 0 && owned + 1 < trophies.Count ? owned + 1 : -1;
        var nextCap = nextTier >= 0 ? caps[nextTier] : 0;
        return new CapState(owned, cap, nextTier, nextCap, cap > 0 && level >= cap);
    }
}
