/*
 * Gathers the framework TryParse methods under one name, so the overload is chosen by the type of
 * the out variable alone. Each overload forwards straight to that type's TryParse(string, out T),
 * which uses the current culture and default number styles. It returns false on null, empty,
 * malformed or out-of-range text, and then leaves result at the type's default, such as 0, false
 * or DateTime.MinValue.
 */
using System;

namespace Connect.Tools
{
    public static class ParseAssistant
    {
        public static bool TryParse(string s, out Int32 result)
        {
            return Int32.TryParse(s, out result);
        }
        public static bool TryParse(string s,out Byte result)
        {
            return Byte.TryParse(s, out result);
        }
        public static bool TryParse(string s, out Int16 result)
        {
            return Int16.TryParse(s, out result);
        }
        public static bool TryParse(string s, out Int64 result)
        {
            return Int64.TryParse(s, out result);
        }
        public static bool TryParse(string s, out Decimal result)
        {
            return Decimal.TryParse(s, out result);
        }
        public static bool TryParse(string s, out Single result)
        {
            return Single.TryParse(s, out result);
        }
        public static bool TryParse(string s, out Double result)
        {
            return Double.TryParse(s, out result);
        }
        /// <summary>
        /// SByte accepts -128 to 127, so "200" fails here but succeeds through the Byte overload.
        /// </summary>
        public static bool TryParse(string s, out SByte result)
        {
            return SByte.TryParse(s, out result);
        }
        public static bool TryParse(string s, out UInt32 result)
        {
            return UInt32.TryParse(s, out result);
        }
        public static bool TryParse(string s, out UInt64 result)
        {
            return UInt64.TryParse(s, out result);
        }
        public static bool TryParse(string s, out UInt16 result)
        {
            return UInt16.TryParse(s, out result);
        }
        /// <summary>
        /// Date text is read with the current culture, so the same day-month text can parse
        /// differently on machines with different cultures.
        /// </summary>
        public static bool TryParse(string s, out DateTime result)
        {
            return DateTime.TryParse(s, out result);
        }
        /// <summary>
        /// Accepts "true" or "false" in any letter case and ignores surrounding whitespace; "1" and
        /// "yes" fail.
        /// </summary>
        public static bool TryParse(string s, out bool result)
        {
            return bool.TryParse(s, out result);
        }
    }
}
