using System;
using System.Text.RegularExpressions;

namespace DemigodPanel.Logic;

/// <summary>
/// The one place that decides what an older config file means for a newer build.
/// Kept apart from the plugin class so the version parsing can be tested on its own.
/// </summary>
public static class ConfigUpgrade
{
    /// <summary>
    /// The build from which the runestone setting is on. A file saved by an earlier
    /// build is recognised by the version written on its first line.
    /// </summary>
    public static readonly Version RunestoneOnSince = new Version(0, 11, 5);

    /// <summary>
    /// Matches only the BepInEx header line and keeps just three numeric parts; a fourth part or a
    /// suffix is ignored.
    /// </summary>
    private static readonly Regex Header = new Regex(
        "^## Settings file was created by plugin .* v(\\d+)\\.(\\d+)\\.(\\d+)",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// True if the setting is off and the file's first line names a version before
    /// <see cref="RunestoneOnSince"/>. Needs the raw file, since the loaded values do
    /// not say which build wrote them.
    /// </summary>
    public static bool TurnRunestoneOn(string firstLine, bool current)
        => !current && TryLastSavedVersion(firstLine, out var saved) && saved < RunestoneOnSince;

    public static bool TryLastSavedVersion(string firstLine, out Version version)
    {
        version = null;
        var m = firstLine != null ? Header.Match(firstLine) : null;
        if (m == null || !m.Success) return false;

        // int.Parse throws on a digit run too long for int, since the regex has no bound on
        // length.
        version = new Version(
            int.Parse(m.Groups[1].Value),
            int.Parse(m.Groups[2].Value),
            int.Parse(m.Groups[3].Value));
        return true;
    }
}
