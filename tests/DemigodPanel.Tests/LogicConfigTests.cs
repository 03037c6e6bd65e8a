/*
 * Unit tests of two pure helpers. ConfigUpgrade reads the plug-in version from a config's first
 * line and decides whether Runestone is turned on. SettingValue reads a boxed setting as a number
 * or as a position in a list of choices.
 */
using System;
using DemigodPanel.Logic;
using Xunit;

namespace DemigodPanel.Tests
{
    // Reading settings as numbers, and the upgrade rule for config files from older builds.
    public class LogicConfigTests
    {
        /// <summary>
        /// The first line a config carries, minus its version; each case appends one.
        /// </summary>
        private const string Header = "## Settings file was created by plugin DemigodPanel v";

        /// <summary>
        /// 0.9.20 turns Runestone on, although as text it sorts after 0.11.5. 0.11.5 itself does
        /// not turn it on, and a true second argument stops it for 0.11.4.
        /// </summary>
        [Theory]
        [InlineData("0.9.20", false, true)]   // compared as numbers, not as text
        [InlineData("0.11.5", false, false)]
        [InlineData("0.11.4", true, false)]
        public void RunestoneTurnsOnForFilesFromBeforeItsBuild(string version, bool current, bool turnOn)
            => Assert.Equal(turnOn, ConfigUpgrade.TurnRunestoneOn(Header + version, current));

        [Theory]
        [InlineData("[General]")]
        [InlineData(null)]
        public void UnknownFirstLineChangesNothing(string line)
        {
            Assert.False(ConfigUpgrade.TurnRunestoneOn(line, false));
            Assert.False(ConfigUpgrade.TryLastSavedVersion(line, out _));
        }

        [Fact]
        public void SavedVersionKeepsThreeParts()
        {
            Assert.True(ConfigUpgrade.TryLastSavedVersion(Header + "0.11.4.9-beta", out var v));
            Assert.Equal(new Version(0, 11, 4), v);
        }

        /// <summary>
        /// A bool reads as 1, an enum reads as its underlying value (Tuesday is 2), and a char is
        /// refused with 0.
        /// </summary>
        [Theory]
        [InlineData(true, true, 1.0)]
        [InlineData(7, true, 7.0)]
        [InlineData(DayOfWeek.Tuesday, true, 2.0)]
        [InlineData('c', false, 0.0)]
        public void SettingReadsAsANumber(object boxed, bool ok, double value)
        {
            Assert.Equal(ok, SettingValue.TryToDouble(boxed, out var d));
            Assert.Equal(value, d);
        }

        [Fact]
        public void NonNumericConvertiblesAreRefused()
        {
            Assert.False(SettingValue.TryToDouble(DateTime.Now, out _));
        }

        /// <summary>
        /// The match is case-sensitive. A miss on a string gives -1, and a value that is not a
        /// string gives 0.
        /// </summary>
        [Theory]
        [InlineData("Hard", true, 2.0)]
        [InlineData("hard", false, -1.0)]
        [InlineData(5, false, 0.0)]
        public void ChoiceReadsAsItsPosition(object boxed, bool ok, double value)
        {
            Assert.Equal(ok, SettingValue.TryChoiceIndex(boxed, new[] { "Easy", "Normal", "Hard" }, out var d));
            Assert.Equal(value, d);
        }

        [Fact]
        public void AChoiceWithNoListIsRefused()
            => Assert.False(SettingValue.TryChoiceIndex("Hard", null, out _));
    }
}
