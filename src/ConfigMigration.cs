using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;

namespace DemigodPanel
{
    /// <summary>
    /// Moves settings that an older release wrote under another section or key over to the
    /// entries this build declares.
    /// </summary>
    /// <remarks>
    /// ConfigFile keeps a line for every setting it read but that no entry declared
    /// (OrphanedEntries), so the old values are still in memory even though the new entries
    /// start at their defaults. Move() puts the old text into the entry only when that entry
    /// was not already in the file at the start of the run, so a hand-written setting is not
    /// overridden. DropSections deletes whole orphaned sections.
    /// </remarks>
    internal sealed class ConfigMigration
    {
        private readonly Dictionary<ConfigDefinition, string> _orphans;
        private readonly HashSet<ConfigDefinition> _inFileAtStart = new();

        public ConfigMigration(ConfigFile config)
        {
            // OrphanedEntries is not public on ConfigFile, so it is read by reflection; when it
            // cannot be found, migration does nothing and the moved entries keep their defaults.
            _orphans = AccessTools.Property(typeof(ConfigFile), "OrphanedEntries")
                ?.GetValue(config) as Dictionary<ConfigDefinition, string>;
            if (_orphans == null)
            {
                Plugin.Log.LogWarning("Could not read old config lines; moved settings start at their defaults.");
                return;
            }
            // Snapshot taken before any Move removes keys, so later calls can still tell which new
            // entries the file already held.
            _inFileAtStart.UnionWith(_orphans.Keys);
        }

        public bool CanRead => _orphans != null;
        public bool InFile(string section, string key) =>
            _orphans != null && _orphans.ContainsKey(new ConfigDefinition(section, key));

        /// <summary>
        /// Each old line is used at most once: it is removed from the orphans even when the new
        /// entry is kept, so it is not written back as a leftover line.
        /// </summary>
        public void Move(string oldSection, string oldKey, ConfigEntryBase entry)
        {
            var oldDefinition = new ConfigDefinition(oldSection, oldKey);
            if (_orphans == null || entry == null || !_orphans.TryGetValue(oldDefinition, out var value))
                return;

            _orphans.Remove(oldDefinition);
            if (_inFileAtStart.Contains(entry.Definition))
                return;   // a hand-written setting in the new file is not overridden

            entry.SetSerializedValue(value);
            Plugin.Log.LogInfo($"Config: moved [{oldSection}] {oldKey} to [{entry.Definition.Section}] {entry.Definition.Key}.");
        }

        /// <summary>Deletes whole orphaned sections.</summary>
        public void DropSections(params string[] sections)
        {
            if (_orphans == null) return;
            // Keys are collected first because removing from a dictionary while enumerating it
            // throws.
            var doomed = new List<ConfigDefinition>();
            foreach (var key in _orphans.Keys)
                if (System.Array.IndexOf(sections, key.Section) >= 0)
                    doomed.Add(key);
            foreach (var key in doomed)
                _orphans.Remove(key);
        }
    }
}
