using System;
using System.Collections.Generic;
using System.Globalization;

namespace DemigodPanel.Logic
{
    /// <summary>
    /// How a setting value becomes a number.
    /// </summary>
    public static class SettingValue
    {
        /// <summary>Box → double for the numeric kinds; anything else stays out. char is not a number; Enum is.</summary>
        public static bool TryToDouble(object boxed, out double value)
        {
            // Value stays 0 on every false path.
            value = 0;
            switch (boxed)
            {
                case null:
                case string _:
                // Strings and chars are refused before the IConvertible case, which would
                // otherwise accept char as a number.
                case char _:
                    return false;
                // Bools map to 1 and 0 so toggles can share the numeric path.
                case bool b:
                    value = b ? 1 : 0;
                    return true;
                // Enums are IConvertible with a non-numeric type code, so they need their own
                // case; this gives the underlying integer.
                case Enum e:
                    value = Convert.ToDouble(e, CultureInfo.InvariantCulture);
                    return true;
                // Only type codes SByte through Decimal pass; DateTime and other convertibles fall
                // to the default.
                case IConvertible c when IsNumeric(c.GetTypeCode()):
                    value = c.ToDouble(CultureInfo.InvariantCulture);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The stored string's index among <paramref name="choices"/>; false when there are no choices
        /// or the stored value is not one of them.
        /// </summary>
        public static bool TryChoiceIndex(object boxed, IList<string> choices, out double value)
        {
            value = 0;
            // Only string values can be choices; a null list refuses rather than throwing.
            if (!(boxed is string s) || choices == null) return false;
            // IndexOf matches exactly and case-sensitively; with duplicate choices the first index
            // wins.
            int i = choices.IndexOf(s);
            // On a miss value is left at -1 while the result is false.
            value = i;
            return i >= 0;
        }

        /// <summary>
        /// Relies on TypeCode ordering SByte, Byte, Int16 … Double, Decimal as one contiguous run.
        /// </summary>
        private static bool IsNumeric(TypeCode code) => code >= TypeCode.SByte && code <= TypeCode.Decimal;
    }
}
