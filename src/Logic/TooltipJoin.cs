using System;

namespace DemigodPanel.Logic
{
    /// <summary>
    /// Joining a section onto a tooltip.
    /// </summary>
    internal static class TooltipJoin
    {
        /// <summary>
        /// <paramref name="section"/> appended after <paramref name="text"/> with its trailing whitespace
        /// trimmed; the section without leading newlines when there is no text, and the text unchanged
        /// when there is no section.
        /// </summary>
        public static string After(string text, string section)
        {
            // A null or empty section returns text as given, null included.
            if (string.IsNullOrEmpty(section)) return text;
            // With no text, leading newlines would leave a blank gap at the top of the tooltip;
            // only '\n' is trimmed, not other whitespace.
            if (string.IsNullOrEmpty(text)) return section.TrimStart('\n');

            // Trailing whitespace of the text is dropped so the section's own leading newlines set
            // the spacing: "Heal\n\n" + "\nCost" gives "Heal\nCost".
            int end = text.Length;
            while (end > 0 && char.IsWhiteSpace(text[end - 1])) end--;
            // The text is returned without a copy when it has no trailing whitespace.
            return (end == text.Length ? text : text.Substring(0, end)) + section;
        }
    }
}
