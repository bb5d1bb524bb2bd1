using System;
using System.Linq;
using System.Text;

namespace Connect.Tools
{
    /// <summary>
    /// Same behaviour as StringUtil for the bit strings and readable text. Only the marker builder
    /// takes a marker character.
    /// </summary>
    public class TextUtils
    {
        public static string GetBitString(ulong val, int length, bool lsbFirst, bool insertSpaces, bool addBitNumbers)
        {
            StringBuilder sb = new StringBuilder();

            // The separator is one space up to 8 bits. From 9 bits on it is two spaces, but only
            // when bit numbers are shown.
            string space = "";
            if (addBitNumbers || insertSpaces)
            {
                if (length < 9)
                {
                    space = " ";
                }
                else if (addBitNumbers)
                {
                    space = "  ";
                }
            }

            // Bit 0 is the least significant bit. Value 5 with length 4 gives "0101" MSB first.
            for (int i = 0; i < length; i++)
            {
                if (lsbFirst == true)
                {
                    sb.Append(((val & (1UL << (i))) != 0) ? "1" : "0");
                }
                else
                {
                    sb.Append(((val & (1UL << ((length - 1) - i))) != 0) ? "1" : "0");
                }

                if (insertSpaces == true)
                {
                    sb.Append(space);
                }
            }

            // The second line holds two-digit bit numbers, ascending for LSB first and descending
            // for MSB first.
            if (addBitNumbers == true)
            {
                sb.Append("\n");

                for (int i = length - 1; i >= 0; i--)
                {
                    if (lsbFirst == true)
                    {
                        sb.Append((length - i - 1).ToString("D02"));
                        sb.Append(" ");
                    }
                    else
                    {
                        sb.Append(i.ToString("D02"));
                        sb.Append(" ");
                    }
                }
            }

            return sb.ToString();
        }

        public static string ToHumanReadable(string data)
        {
            int t, tl;
            return ToHumanReadable(BinTools.GetBytesFromString(data), 0, out t, out tl);
        }

        public static string ToHumanReadable(byte[] data)
        {
            int t, tl;
            return ToHumanReadable(data, 0, out t, out tl);
        }

        public static string ToHumanReadable(byte[] data, int start, int length)
        {
            int t, tl;
            DataBuffer dbu = new DataBuffer(data);
            return ToHumanReadable(dbu.GetContent(start, length), 0, out t, out tl);
        }

        public static string ToHumanReadable(byte[] data, int start, int length, int sourceIndex, out int targetIndex, out int targetIndexLength)
        {
            DataBuffer dbu = new DataBuffer(data);
            return ToHumanReadable(dbu.GetContent(start, length), sourceIndex, out targetIndex, out targetIndexLength);
        }

        public static string ToHumanReadable(string data, int sourceIndex, out int targetIndex, out int targetIndexLength)
        {
            return ToHumanReadable(BinTools.GetBytesFromString(data), sourceIndex, out targetIndex, out targetIndexLength);
        }

        /// <summary>
        /// Returns the string build of the byte values. Values that are printable chars aren't replaced. 
        /// Non printable chars are replaced with following format '0xNN' e.g. 0x55.
        /// This method returns also the current position of the target char (parameter targetIndex). 
        /// This is helpful when printing marker lines using the sorucece data byte array.
        /// The parameter sourceIndex is the start position of the string, as the string can contain non prinatble chars too.
        /// You can ignore these bytes, so the string starts at the position you need.
        /// </summary>
        public static string ToHumanReadable(byte[] data, int sourceIndex, out int targetIndex, out int targetIndexLength)
        {
            // A byte counts as printable only when its code, cast to char, appears in this list.
            string allowedChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZäÄöÖüÜ0123456789^°!\"§$%&/{([)]=}ß?\\´`+*~#',;.:-_<>|@ ";
            targetIndex = 0;
            targetIndexLength = 0;

            StringBuilder sb = new StringBuilder();
            bool isCurrentPrintable = false;
            bool isLastPrintable;
            string s = "";
            int delta = 0;

            // Printable runs are joined, and other pieces get a leading space unless they come
            // first. For example, 'A','B',0x01 give "AB 0x01".
            for (int i = 0; i < data.Length; i++)
            {
                isLastPrintable = isCurrentPrintable;

                if ( allowedChars.IndexOf((char)data[i]) >= 0)
                {
                    isCurrentPrintable = true;
                    if (isLastPrintable == true || sb.Length == 0)
                    {
                        s = ((char)data[i]) + "";
                    }
                    else
                    {
                        s = " " + ((char)data[i]);
                    }
                }
                else
                {
                    if (isLastPrintable == true || sb.Length > 0)
                    {
                        s = " 0x" + data[i].ToString("X02");
                    }
                    else
                    {
                        s = "0x" + data[i].ToString("X02");
                    }
                    isCurrentPrintable = false;
                }

                sb.Append(s);

                // Counts output length up to the source position. delta removes the extra width of
                // hex pieces, so the comparison stays in source byte units.
                if (targetIndex - delta < sourceIndex)
                {
                    targetIndexLength = s.Length;
                    targetIndex = (targetIndex + s.Length);
                    if (s.Length > 1)
                    {
                        delta += s.Length - 1;
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds a text marker consisting of whitespaces (used as index pointer for index to length) and the marker char.
        /// Used to mark texts in output streams for logging.
        /// </summary>
        public static string BuildTextMarker(int index, int length, char marker)
        {
            // Pads an empty string to index spaces, then fills with marker up to index+length. For
            // example, 3, 2 and '^' give "   ^^".
            return String.Format("{0," + index.ToString() + "}", "").PadRight(index + length, marker);
        }
    }
}
