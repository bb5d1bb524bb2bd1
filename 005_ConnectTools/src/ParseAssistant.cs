using System;

namespace Connect.Tools
{
    /// <summary>
    /// Thin wrappers that return the framework TryParse result unchanged. They use the current
    /// culture, and on failure result holds the type's default value.
    /// </summary>
    public static class ParseAssistant
    {
        public static bool TryParse(string s, out Int32 result)
        {
            bool ret = false;

            // Null, empty or out-of-range text returns false with result 0.
            ret = Int32.TryParse(s, out result);

            return ret;
        }
        /// <summary>
        /// Accepts only 0..255. Text such as "256" or "-1" returns false.
        /// </summary>
        public static bool TryParse(string s,out Byte result)
        {
            bool ret = false;

            ret = Byte.TryParse(s, out result);

            return ret;
        }
        public static bool TryParse(string s, out Int16 result)
        {
            bool ret = false;
            
            ret = Int16.TryParse(s, out result);

            return ret;
        }
        public static bool TryParse(string s, out Int64 result)
        {
            bool ret = false;
            
            ret = Int64.TryParse(s, out result);

            return ret;
        }
        public static bool TryParse(string s, out Decimal result)
        {
            bool ret = false;
            
            ret = Decimal.TryParse(s, out result);
            
            return ret;
        }
        public static bool TryParse(string s, out Single result)
        {
            bool ret = false;
            
            ret = Single.TryParse(s, out result);
            
            return ret;
        }
        public static bool TryParse(string s, out Double result)
        {
            bool ret = false;
            
            ret = Double.TryParse(s, out result);

            return ret;
        }
        public static bool TryParse(string s, out SByte result)
        {
            bool ret = false;
            
            ret = SByte.TryParse(s, out result);
            
            return ret;
        }
        public static bool TryParse(string s, out UInt32 result)
        {
            bool ret = false;
            
            ret = UInt32.TryParse(s, out result);
            
            return ret;
        }
        public static bool TryParse(string s, out UInt64 result)
        {
            bool ret = false;
            
            ret = UInt64.TryParse(s, out result);
            
            return ret;
        }
        public static bool TryParse(string s, out UInt16 result)
        {
            bool ret = false;
            
            ret = UInt16.TryParse(s, out result);
            
            return ret;
        }
        /// <summary>
        /// Parsing depends on the current culture, so the same text can give different dates on
        /// different machines.
        /// </summary>
        public static bool TryParse(string s, out DateTime result)
        {
            bool ret = false;
            
            ret = DateTime.TryParse(s, out result);
            
            return ret;
        }
        /// <summary>
        /// Accepts only "True" or "False" in any case, with surrounding whitespace allowed. "1" or
        /// "yes" returns false.
        /// </summary>
        public static bool TryParse(string s, out bool result)
        {
            bool ret = false;
            
            ret = bool.TryParse(s, out result);
            
            return ret;
        }
    }
}
