/*
 * Bundles one god's defaults with its index, key, display name and disabled flag.
 */
using NorseDemigods;

namespace DemigodPanel.Nd
{
    // One god, as seen here.
    internal sealed class GodInfo
    {
        public DemigodDefaults Defaults;
        public int Index;
        public string Key;
        public string DisplayName;
        public bool Disabled;
    }
}
