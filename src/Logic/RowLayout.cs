using System;
using System.Collections.Generic;

namespace DemigodPanel.Logic
{
    /// <summary>
    /// The modifier rows' layout question: whether the laid-out shape changed, so the window must be
    /// fitted again.
    /// </summary>
    public static class RowLayout
    {
        /// <summary>
        /// True when the panel holds a shape and its per-row types are unchanged. Per-row type
        /// sequences are compared, not a multiset: a reordering is still a change of shape.
        /// </summary>
        public static bool Same(IReadOnlyList<Type> shown, IReadOnlyList<Type> now)
        {
            // An empty shown list counts as no shape yet, so the window is always fitted after the
            // first build.
            if (shown == null || now == null || shown.Count == 0 || shown.Count != now.Count)
                return false;
            // Types are compared position by position by reference, so a swap of two rows reads as
            // a change.
            for (int i = 0; i < shown.Count; i++)
                if (shown[i] != now[i]) return false;
            return true;
        }
    }
}
