using System;

namespace Connect.Tools
{
    /// <summary>
    /// Class providing some useful conversion functions for use in generic tools
    /// </summary>
    public static class ConvertUtil
    {
        /// <summary>
        /// Convert a value in "current" dots per inch to dots per inch of the destination 
        ///      toDots = fromDots * (DestinationDPI / CurrentDPI)
        /// </summary>
        /// <param name="dpi1">Source values current dots per inch</param>
        /// <param name="dpi2">Destination values dots per inch</param>
        /// <param name="mm">The value in currentDPI which should be converted to destination value</param>
        /// <returns>The value in destination dots per inch</returns>
        public static int DPI1ToDPI2(int dpi1, int dpi2, int mm)
        {
            // The ratio is computed in double, and the cast truncates toward zero rather than
            // rounding. For example 100 at 203 dpi to 300 dpi gives 147.78, which becomes 147. A
            // dpi1 of 0 yields infinity or NaN before the cast, not a DivideByZeroException.
            return (int)(mm * ((double)dpi2 / dpi1));
        }

        /// <summary>
        /// Convert a value in dots to millimetres
        /// </summary>
        /// <param name="dpi">Dots per inch which are the source of the value</param>
        /// <param name="dots">Dots which should be converted to mm</param>
        /// <returns>The value in millimetres</returns>
        public static double DotsToMM(int dpi, int dots)
        {
            // 25.4 mm per inch forces double division, so an integer dpi does not truncate. At 203
            // dpi one dot is about 0.1251 mm. A dpi of 0 gives infinity per dot.
            double mmPerDot = 1 / (dpi / 25.4);
            return (dots * mmPerDot);
        }

        /// <summary>
        /// Convert a value in millimetres into dots (inverse function of DotsToMM)
        /// </summary>
        /// <param name="dpi">Dots per inch which are the destination of the value</param>
        /// <param name="mm">Millimetres which should be converted</param>
        /// <returns>The value in dots for the given dpi</returns>
        public static int MMToDots(int dpi, double mm)
        {
            // This truncates rather than rounds, so MMToDots(dpi, DotsToMM(dpi, n)) can come back
            // one below n. For example 10 mm at 203 dpi is 79.92, which becomes 79.
            return (int)((dpi / 25.4) * mm);
        }

        // convert mW values to different units

        /// <summary>
        /// Convert mW value to dB
        /// </summary>
        /// <param name="mw">The value in milliwatts to convert</param>
        /// <returns>The value converted to dB</returns>
        public static int MW2dB(int mw)
        {
            // Rounded to the nearest whole dB, so 2 mW gives 3. For 0 mW, Log10 returns negative
            // infinity, and the int cast of that is not a meaningful result. Negative input gives
            // NaN.
            return (int)Math.Round(Math.Log10(mw) * 10.0);
        }

        /// <summary>
        /// Convert mW value to dB (using double input and output
        /// </summary>
        /// <param name="mw">The value in milliwatts to convert</param>
        /// <returns>The value converted to dB</returns>
        public static double MW2dB(double mw)
        {
            return (Math.Log10(mw) * 10.0);
        }

        /// <summary>
        /// Convert mW value to cdBm
        /// </summary>
        /// <param name="mw">The value in milliwatts to convert</param>
        /// <returns>The value converted to cdBm</returns>
        public static int MW2cdBm(int mw)
        {
            // This is hundredths of a dB, so 2 mW gives 301. It keeps two more digits than MW2dB.
            return (int)Math.Round(Math.Log10(mw) * 1000.0);
        }

        /// <summary>
        /// Convert mW value to ddBm
        /// </summary>
        /// <param name="mw">The value in milliwatts to convert</param>
        /// <returns>The value converted to ddBm</returns>
        public static int MW2ddBm(int mw)
        {
            // This is tenths of a dB, so 2 mW gives 30.
            return (int)Math.Round(Math.Log10(mw) * 100.0);
        }

        /// <summary>
        /// Convert dB value to mW (inverse of the MW2dB function
        /// </summary>
        /// <param name="dB">The value in dB to convert</param>
        /// <returns>The value converted to mW</returns>
        public static int DB2mW(int dB)
        {
            // Dividing by 10.0 keeps fractional exponents, so 3 dB gives 1.995, which rounds to 2
            // mW. Negative dB values below about -3 round to 0.
            return (int)Math.Round(Math.Pow(10.0, dB / 10.0));
        }

        /// <summary>
        /// Convert dB value to mW (using double input and output)
        /// </summary>
        /// <param name="dB">The value in dB to convert</param>
        /// <returns>-The value converted to mW</returns>
        public static int DB2mW(double dB)
        {
            // Unlike the int overload, this truncates. 3.0 dB gives 1.995, which becomes 1, not 2.
            return (int)Math.Pow(10.0, dB / 10.0);
        }

        /// <summary>
        /// Convert ddBm value to mW
        /// </summary>
        /// <param name="ddBm">The value in ddBm to convert</param>
        /// <returns>The value converted to mW</returns>
        public static int ddBm2mW(int ddBm)
        {
            // Inverse of MW2ddBm. 30 ddBm gives 1.995, which rounds to 2 mW.
            return (int)Math.Round(Math.Pow(10.0, ddBm / 100.0));
        }

        /// <summary>
        /// Convert cdBm value to mW
        /// </summary>
        /// <param name="ddBm">The value in cdBm to convert</param>
        /// <returns>The value converted to mW</returns>
        public static int cdBm2mW(int ddBm)
        {
            // Although the parameter is named ddBm, it is scaled as cdBm, the inverse of MW2cdBm.
            // 301 gives 2 mW.
            return (int)Math.Round(Math.Pow(10.0, ddBm / 1000.0));
        }


        /// <summary>
        /// Splits data on any of separatorChars, dropping empty tokens, so "1,,2," gives { 1, 2 }
        /// and an empty string gives an empty array.
        /// </summary>
        public static ushort[] ArrayFromStringUnsigned(string data, char[] separatorChars)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data", "The input string data must not be null");
            }
            // check paramter separator character
            if (separatorChars == null)
            {
                throw new System.ArgumentNullException("separatorChars", "The separatorChars must not be null");
            }

            // tokenize the string (remove empty entries)
            string[] tmp = data.Split(separatorChars, StringSplitOptions.RemoveEmptyEntries);

            // initialize new array
            ushort[] result = new ushort[tmp.Length];

            // parse each element of the input data into an unsigned short value
            int i = 0;
            foreach (string item in tmp)
            {
                // ushort.Parse uses the current culture. A token with a sign, letters or a value
                // above 65535 throws instead of being skipped, and no partial array is returned.
                result[i++] = ushort.Parse(item);
            }

            return result;
        }

        /// <summary>
        /// This joins values with separatorChar between them, none leading or trailing. An empty
        /// array gives "".
        /// </summary>
        public static string StringFromArray(short[] data, char separatorChar)
        {
            // initialize empty string
            string result = "";

            // initalize first flag
            bool isFirst = true;

            // check input array
            if (data == null)
            {
                throw new System.ArgumentNullException("data", "The array parameter must not be null");
            }

            // convert single values to string and add seperator char inbetween
            foreach (short item in data)
            {
                // if not first char add separatorChar first
                if (isFirst != true)
                {
                    // Repeated string concatenation copies the whole result on each item, so the
                    // cost grows with the square of the array length.
                    result += separatorChar;
                }

                // add the string representation of the current data
                result += item.ToString();

                // clear first flag
                isFirst = false;
            }

            return result;
            
        }

        /// <summary>
        /// This is the ushort counterpart. Its output can be read back by ArrayFromStringUnsigned
        /// when separatorChar is in the separator list.
        /// </summary>
        public static string StringFromArray(ushort[] data, char separatorChar)
        {
            // initialize empty string
            string result = "";

            // initalize first flag
            bool isFirst = true;

            // check input array
            if (data == null)
            {
                throw new System.ArgumentNullException("data", "The data parameter must not be null!");
            }

            // convert single values to string and add seperator char inbetween
            foreach (ushort item in data)
            {
                // if not first char add separatorChar first
                if (isFirst != true)
                {
                    result += separatorChar;
                }

                // add the string representation of the current data
                result += item.ToString();

                // clear first flag
                isFirst = false;
            }

            return result;
        }

        /// <summary>
        /// Build an UInt64 value from a given byte array
        /// </summary>
        /// <param name="source">The source byte array, must be 8 bytes long</param>
        /// <param name="endianess">The endianess used for the parse operation</param>
        /// <returns></returns>
        public static UInt64 ByteArrayToUInt64(byte[] source, EEndianess endianess)
        {
            // A null source throws NullReferenceException here, not ArgumentNullException. Any
            // length other than 8 throws a plain Exception.
            if (source.Length != 8)
            {
                throw new Exception("Could not convert the byte array to UInt64 because the array length must exactly be 8");
            }

            // Any value other than MSBFirst, including an undefined enum value, takes the
            // byte-reversed branch with source[0] as the lowest byte.
            if (endianess == EEndianess.MSBFirst)
            {
                // Byte 0 lands in the top 8 bits. Each shifted byte fits its own mask, so the
                // terms never overlap and + acts like |. For example { 0,0,0,0,0,0,1,2 } gives
                // 0x0102 = 258.
                return
                        ((UInt64)source[0] << (8 * 7) & 0xFF00000000000000) +
                        ((UInt64)source[1] << (8 * 6) & 0x00FF000000000000) +
                        ((UInt64)source[2] << (8 * 5) & 0x0000FF0000000000) +
                        ((UInt64)source[3] << (8 * 4) & 0x000000FF00000000) +
                        ((UInt64)source[4] << (8 * 3) & 0x00000000FF000000) +
                        ((UInt64)source[5] << (8 * 2) & 0x0000000000FF0000) +
                        ((UInt64)source[6] << (8 * 1) & 0x000000000000FF00) +
                        ((UInt64)source[7] << (8 * 0) & 0x00000000000000FF);
            }
            else
            {
                // This is the same layout with the index order reversed, so { 2,1,0,0,0,0,0,0 }
                // also gives 258.
                return
                        ((UInt64)source[7] << (8 * 7) & 0xFF00000000000000) +
                        ((UInt64)source[6] << (8 * 6) & 0x00FF000000000000) +
                        ((UInt64)source[5] << (8 * 5) & 0x0000FF0000000000) +
                        ((UInt64)source[4] << (8 * 4) & 0x000000FF00000000) +
                        ((UInt64)source[3] << (8 * 3) & 0x00000000FF000000) +
                        ((UInt64)source[2] << (8 * 2) & 0x0000000000FF0000) +
                        ((UInt64)source[1] << (8 * 1) & 0x000000000000FF00) +
                        ((UInt64)source[0] << (8 * 0) & 0x00000000000000FF);
            }
        }
    }
}
