/*
 * Tests KeyLabel, which turns key names into short bar labels, optionally through a static
 * Translate hook. Each test sets or clears that hook itself, because it is shared static state.
 */
using DemigodPanel.Logic;
using Xunit;

namespace DemigodPanel.Tests
{
    public class LogicKeyLabelTests
    {
        [Theory]
        [InlineData("Mouse0", "LMB")]
        [InlineData("Alpha7", "7")]
        [InlineData("AlphaBeta", "AlphaBeta")]
        [InlineData("KeypadEnter", "NumEnter")]
        [InlineData("None", "")]
        public void KeyIsSpelledShort(string key, string label)
        {
            // Mouse0 becomes LMB, Alpha loses its prefix only when a digit follows, Keypad becomes
            // Num, and None becomes empty.
            KeyLabel.Translate = null;
            Assert.Equal(label, KeyLabel.Of(key));
        }

        [Fact]
        public void TranslateIsAskedFirstAndEmptyFallsThrough()
        {
            // An empty answer from Translate falls back to the built-in label. The finally block
            // clears the hook for later tests.
            KeyLabel.Translate = k => k == "Mouse0" ? "Links" : "";
            try
            {
                Assert.Equal("Links", KeyLabel.Of("Mouse0"));
                Assert.Equal("RMB", KeyLabel.Of("Mouse1"));
            }
            finally { KeyLabel.Translate = null; }
        }

        /// <summary>
        /// None modifiers are skipped, a None main key blanks the whole chord, and null modifiers
        /// give the key alone.
        /// </summary>
        [Theory]
        [InlineData("Alpha1", new[] { "LeftControl", "None", "LeftShift" }, "LCtrl+LShift+1")]
        [InlineData("None", new[] { "LeftShift" }, "")]
        [InlineData("Mouse3", null, "M3")]
        public void ChordPutsModifiersFirstAndSkipsEmptyOnes(string main, string[] mods, string label)
        {
            KeyLabel.Translate = null;
            Assert.Equal(label, KeyLabel.Of(main, mods));
        }
    }
}
