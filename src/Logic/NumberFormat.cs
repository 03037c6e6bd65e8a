using System;
using System.Globalization;

namespace DemigodPanel.Logic
{
    /// <summary>
    /// Numbers with a unit, one place for every readout on the panel. Pure; no UnityEngine.
    /// </summary>
    public static class NumberFormat
    {
        /// <summary>The value's digits with its unit's sign and suffix.</summary>
        public static string Format(double value, Unit unit)
        {
            // The digits are computed once from the raw value; the sign test below also uses the
            // raw value, so a tiny negative such as -0.001 prints as "0" under Plus, with no sign,
            // because it is compared, not rounded.
            string d = Digits(value);
            switch (unit)
            {
                // Negative values already carry their minus from Digits, so only non-negative
                // values get a leading plus.
                case Unit.Plus: return value >= 0 ? "+" + d : d;
                case Unit.Percent: return d + "%";
                case Unit.PlusPercent: return (value >= 0 ? "+" : string.Empty) + d + "%";
                case Unit.Seconds: return d + " s";
                case Unit.Meters: return d + " m";
                case Unit.Hp: return d + " HP";
                case Unit.HpPerSecond: return d + " HP/s";
                case Unit.Times: return d + "×";
                // Number and any unlisted unit fall here and print bare digits.
                default: return d;
            }
        }

        /// <summary>
        /// The value with no unit: up to two decimals between 0.005 and 0.995 in magnitude, otherwise
        /// one, or none when it rounds whole; "?" for NaN or infinity.
        /// </summary>
        public static string Digits(double value)
        {
            // NaN and infinity would otherwise print framework text; "?" keeps the readout short.
            if (double.IsNaN(value) || double.IsInfinity(value)) return "?";
            // Rounding to four places first trims float noise such as 0.99499999 before the band
            // test, so it lands where its printed form belongs.
            double mag = Math.Round(value, 4);
            // Outside the band (near zero, or one and above in magnitude) one decimal is enough;
            // within it two are kept so values like 0.25 do not collapse to 0.3.
            if (Math.Abs(mag) < 0.005 || Math.Abs(mag) >= 0.995)
            {
                // Adding 0d turns a negative zero from rounding into positive zero, so -0.01
                // prints "0" and not "-0". For example 2.96 gives 3.0 here.
                double one = Math.Round(mag, 1, MidpointRounding.AwayFromZero) + 0d;
                // Whole results drop the decimal: 3.0 prints "3", while 1.25 prints "1.3".
                double oneWhole = Math.Round(one);
                return Math.Abs(one - oneWhole) < 1e-9
                    ? oneWhole.ToString("0", CultureInfo.InvariantCulture)
                    : one.ToString("0.0", CultureInfo.InvariantCulture);
            }
            // Same negative-zero guard. For example 0.125 becomes 0.13 with away-from-zero
            // rounding, and "0.0#" prints 0.5 as "0.5" and 0.13 as "0.13".
            double rounded = Math.Round(mag, 2, MidpointRounding.AwayFromZero) + 0d;
            return rounded.ToString("0.0#", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Maps the short suffix keys to units; an unknown or null suffix gives null so the caller
        /// can choose a fallback.
        /// </summary>
        public static Unit? ParseUnit(string suffix)
        {
            switch (suffix)
            {
                case "n": return Unit.Number;
                case "+n": return Unit.Plus;
                case "pct": return Unit.Percent;
                case "+pct": return Unit.PlusPercent;
                case "s": return Unit.Seconds;
                case "m": return Unit.Meters;
                case "hp": return Unit.Hp;
                case "hps": return Unit.HpPerSecond;
                case "x": return Unit.Times;
                default: return null;
            }
        }
    }
}
