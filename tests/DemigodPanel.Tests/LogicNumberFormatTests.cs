/*
 * Fixes how NumberFormat writes values for the panel. Digits rounds halves away from zero (1.25 to
 * 1.3, 0.125 to 0.13). Format adds a unit's sign and suffix. ParseUnit maps a settings suffix to a
 * Unit or null.
 */
using DemigodPanel.Logic;
using Xunit;

namespace DemigodPanel.Tests
{
    public class LogicNumberFormatTests
    {
        /// <summary>
        /// A value just under one prints as 1, a tiny negative prints as 0 with no sign, and NaN
        /// prints as ?.
        /// </summary>
        [Theory]
        [InlineData(2.96, "3")]
        [InlineData(1.25, "1.3")]
        [InlineData(0.125, "0.13")]
        [InlineData(0.99499999, "1")]
        [InlineData(-0.001, "0")]
        [InlineData(double.NaN, "?")]
        public void DigitsKeepTwoPlacesOnlyBelowOne(double value, string text)
            => Assert.Equal(text, NumberFormat.Digits(value));

        /// <summary>
        /// Plus units add + only to positive values, since negatives keep their own minus. Both
        /// percent units append %.
        /// </summary>
        [Theory]
        [InlineData(5, Unit.Plus, "+5")]
        [InlineData(-5, Unit.Plus, "-5")]
        [InlineData(25, Unit.PlusPercent, "+25%")]
        [InlineData(25, Unit.Percent, "25%")]
        [InlineData(-4, Unit.Number, "-4")]
        public void FormatAddsTheUnitsSignAndSuffix(double value, Unit unit, string text)
            => Assert.Equal(text, NumberFormat.Format(value, unit));

        /// <summary>
        /// A suffix that names no unit gives null, not a default unit.
        /// </summary>
        [Theory]
        [InlineData("+pct", Unit.PlusPercent)]
        [InlineData("speed", null)]
        public void SuffixNamesTheUnit(string suffix, Unit? unit)
            => Assert.Equal(unit, NumberFormat.ParseUnit(suffix));
    }
}
