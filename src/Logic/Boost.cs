/*
 * A byte-backed flag set of seven boost bits, so several boosts combine in one value.
 */
using System;

namespace DemigodPanel.Logic
{
    [Flags]
    public enum Boost : byte
    {
        None = 0,
        LiquidFrost = 1 << 0,
        MorgenHeart = 1 << 1,
        ServerDamage = 1 << 2,
        ServerHealing = 1 << 3,
        ServerAttackSpeed = 1 << 4,
        ServerJump = 1 << 5,
        ServerMovement = 1 << 6,
    }
}
