namespace DemigodPanel.Logic
{
    /// <summary>
    /// Per-tab rebuild stamps. Each panel keeps its stamp: the god it was built for plus a version,
    /// and a rebuild is needed only when either moves or the tab never ran.
    /// </summary>
    public sealed class TabStamps
    {
        /// <summary>
        /// The god is compared by reference, so an equal but different instance counts as a change.
        /// </summary>
        private readonly object[] _god;
        private readonly int[] _version;

        public TabStamps(int tabs)
        {
            _god = new object[tabs];
            _version = new int[tabs];
            // A version of -1 marks a tab that never ran; Take with a real version then always
            // rebuilds. A caller passing -1 with a null god would match it and skip the first
            // build.
            for (int i = 0; i < tabs; i++) _version[i] = -1;
        }

        /// <summary>True when the tab must rebuild; afterwards the stamp is the pair just passed in.</summary>
        public bool Take(int tab, object god, int version)
        {
            // Unchanged stamp: nothing to do and the stored pair stays as it is.
            if (_god[tab] == god && _version[tab] == version) return false;
            _god[tab] = god;
            _version[tab] = version;
            return true;
        }

        /// <summary>
        /// Resets the tab to its never-built state so the next Take returns true.
        /// </summary>
        public void Forget(int tab)
        {
            _god[tab] = null;
            _version[tab] = -1;
        }
    }
}
