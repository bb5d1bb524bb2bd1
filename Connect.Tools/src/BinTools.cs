using System;
using System.Text;
using System.Globalization;
using Connect.Tools.Logging;
using System.Collections.Generic;

namespace Connect.Tools
{
	/// <summary>
	/// Field endianess
	/// </summary>
	public enum EEndianess
	{
		/// <summary>
		/// Most significant bit first endianess
		/// </summary>
		MSBFirst,
		
		/// <summary>
		/// Least significant bit first endianess
		/// </summary>
		LSBFirst
	};
	
	/// <summary>
	/// This class provides lots of conversion methods and some more useful stuff related
	/// to handling binaries (arrays of bytes) of all kinds. The code is implemented from
	/// scratch and without any use of bit converters etc.
	/// <br/><br/>
	/// Note: This class holds the hex to byte conversion in lookup tables which are accessed
	/// upon every conversion request.
	/// <br/><br/>
	/// (INFO: In case you need the deeper meaning of the term endianess:
	/// http://www.yale.edu/cis/comp-resources/hardware/INTEL-PWS-adminguide/winnt/ch07history.htm)
	/// </summary>
	public class BinTools
	{
		#region fields

		/// <summary>
		/// Only StringToByteArray takes this lock, so it serializes calls to that one method and
		/// nothing else.
		/// </summary>
		private static readonly object mutexLock = new object();
		private static ILog _logger = LogManager.GetLogger(typeof(BinTools));
		
		#endregion
		
		#region private static methods
	
		/// <summary>
		/// The hextobyte conversion hashtable
		/// </summary>
		private static Dictionary<char, byte> hexToByteTbl =
		    		new Dictionary<char, byte>()
				                  {
            {'0', 0x00},
            {'1', 0x01},
            {'2', 0x02},
            {'3', 0x03}, 
            {'4', 0x04},
            {'5', 0x05},
            {'6', 0x06},
            {'7', 0x07}, 
            {'8', 0x08},
            {'9', 0x09},
            {'A', 0x0A},
            {'B', 0x0B}, 
            {'C', 0x0C},
            {'D', 0x0D},
            {'E', 0x0E},
            {'F', 0x0F}, 
        };
		
		/// <summary>
		/// The bytetohex conversion hashtable
		/// </summary>
		private static Dictionary<byte, char> byteToHexTbl =
					new Dictionary<byte, char>()
		                 {
            {0x00, '0'}, 
            {0x01, '1'},
            {0x02, '2'},
            {0x03, '3'}, 
            {0x04, '4'},
            {0x05, '5'},
            {0x06, '6'},
            {0x07, '7'}, 
            {0x08, '8'},
            {0x09, '9'},
            {0x0A, 'A'},
            {0x0B, 'B'}, 
            {0x0C, 'C'},
            {0x0D, 'D'},
            {0x0E, 'E'},
            {0x0F, 'F'}, 
        };
		
		#endregion
		
        /// <summary>
        /// Convert a comma separated list of signed 16 bit integer values into an array of short ints
        /// </summary>
        /// <param name="data"></param>
        /// <param name="separatorChars"></param>
        /// <returns></returns>
        public static short[] ArrayFromStringSigned(string data, char[] separatorChars)
        {
			// Both arguments are checked before Split so that a null fails with a named parameter
			// rather than a NullReferenceException from inside Split.
			if (data == null)
			{
			    throw new ArgumentNullException("data", "The input string s must not be null");
			}
			if (separatorChars == null)
			{
			    throw new ArgumentNullException("separatorChars", "The separatorChars must not be null");
			}

            // RemoveEmptyEntries drops empty tokens, so "1,,2" gives two values and the array is
            // sized to the tokens that remain.
            var s = data.Split( separatorChars, StringSplitOptions.RemoveEmptyEntries );
            var outArray = new short[ s.Length ];
            var i = 0;
            foreach ( var item in s )
            {
                // On a failed parse the slot stays 0 and i still advances, so each slot keeps the
                // position of its token. The log message contains the whole input string, not just
                // the failing token.
                if(!short.TryParse( item, out outArray[i++]))
				{
					_logger.Error("Error converting value "+ data + " to a 16 bit integer" );
				}
            }
            return outArray;
        }
		    
		/// <summary>
		/// Set a number of bits in a 64 bit ulong from the right
		/// </summary>
		/// <param name="howMany">how many bits to set from the right</param>
		/// <returns></returns>
		public static ulong FillBitsFromRight( int howMany )
		{
			// Zero or a negative howMany gives 0. For example, 3 gives 0x7 and 16 gives 0xFFFF.
			ulong retVal = 0;
			for( int i = 0; i < howMany; i++ )
			{
				// The cast to ulong comes before the shift so bits 32 to 63 can be set. An int
				// shift would wrap at 32.
				retVal |= (ulong)1<<i;
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Extract the bits defined by the given start index and bitLength from 
		/// the given binary array and return the result in a 64 bit unsigned integer.
		/// </summary>
		/// <param name="data">The binary array from which to extract the bits</param>
		/// <param name="start">The index of the first bit</param>
		/// <returns></returns>
		public static ulong GetUInt64Bits(byte[] data, int start)
		{
			// The field runs from start to the last bit of the array.
			return GetUInt64Bits(data, start, (data.Length*8)-start);
		}

		/// <summary>
		/// Extract the bits defined by the given start index and bitLength from 
		/// the given binary array and return the result in a 64 bit unsigned integer.
		/// </summary>
		/// <param name="data">The binary array from which to extract the bits</param>
		/// <param name="start">The index of the first bit</param>
		/// <param name="length">The length in bits</param>
		/// <returns></returns>
		public static ulong GetUInt64Bits(byte[] data, int start, int length)
		{
			// Bit 0 is the most significant bit of data[0]. For start 10 and length 9: startByte
			// 1, startBit 2, endByte 2, endBit 3.
			int startByte = start/8;
			int startBit = start % 8;
			int endByte = (start+length) / 8;
			int endBit = (start+length) % 8;

			ulong retVal;
			
			// Here the whole field lies inside one byte. The left shift and mask drop the leading
			// bits, and the right shift aligns the field to bit 0. For example, 0b10110110 with
			// start 2 and length 3 becomes 0b11011000, then 0b110, which is 6.
			if( startByte == endByte && startBit < endBit )
			{
				retVal = ( (ulong)data[startByte] << startBit & 0xFF) >> 8-length;
			}
			else
			{
				int shiftCounter;

				retVal = 0;
				
				// Takes the low 8-startBit bits of the first partial byte and places them above
				// the remaining length-(8-startBit) bits.
				if( startBit > 0 )
				{	
					shiftCounter = length-(8-startBit);
					retVal = ( (ulong)data[startByte] << startBit & 0xFF) >> startBit << shiftCounter;
					
					startByte++;
				}
				else
				{
					shiftCounter = length;
				}
				
				// Each whole byte between the partial edges fills the next 8 bits down. For
				// {0xAB,0xCD} with start 4 and length 12: 0xB is shifted up by 8 to give 0xB00,
				// then 0xCD is added for 0xBCD.
				for( int i=startByte; i < endByte; i++ )
				{
					shiftCounter -= 8;
					retVal += ( (ulong)data[i] << shiftCounter ); 
				}
			
				// When start+length is a multiple of 8, endByte points one past the field and is
				// not read. Otherwise the top endBit bits of endByte form the lowest bits of the
				// result.
				if( endBit > 0 )
				{
					retVal += ( (ulong)data[endByte] >> ( 8-endBit ) );
				}
			}	
			
			return retVal;

		}
	
        /// <summary>
        /// Extract a signed int from a certain position with a certain bit endianess
        /// </summary>
        /// <param name="data">Byte array containing the value</param>
        /// <param name="start">The index of the first byte</param>
        /// <param name="endianess">Field endianess</param>
        /// <returns></returns>
        public static short GetInt16(byte[] data, int start, EEndianess endianess = EEndianess.MSBFirst)
        {
			// With MSBFirst, data[start] is the high byte, so {0x12,0x34} gives 0x1234. With
			// LSBFirst the same bytes give 0x3412. The cast to short makes values from 0x8000
			// upward negative.
			if( endianess == EEndianess.MSBFirst )
			{
				return (short)( ( ( data[start] << 8 ) & 0xFF00 )
					| ( data[start+1] & 0xFF ));
			}
			else
			{
				return (short)( ( ( data[start+1] << 8 ) & 0xFF00 )
					| ( data[start] & 0xFF ));			
			}
        }
		
        /// <summary>
        /// Extract an unsigned int from a certain position with a certain bit endianess
        /// </summary>
        /// <param name="data">Byte array containing the value</param>
        /// <param name="start">The index of the first byte</param>
        /// <param name="endianess">Field endianess</param>
        /// <returns></returns>
        public static ushort GetUInt16(byte[] data, int start, EEndianess endianess = EEndianess.MSBFirst)
        {
			// Same byte order as GetInt16 without the sign. {0xFF,0xFE} in MSBFirst gives 65534.
			if( endianess == EEndianess.MSBFirst )
			{
				return (ushort)( ( ( data[start] << 8 ) & 0xFF00 )
					| ( data[start+1] & 0xFF ));
			}
			else
			{
				return (ushort)( ( ( data[start+1] << 8 ) & 0xFF00 )
					| ( data[start] & 0xFF ));			
			}
        }

        /// <summary>
        /// Extract an unsigned int from a certain position with a certain bit endianess
        /// </summary>
        /// <param name="data">Byte array containing the value</param>
        /// <param name="start">The index of the first byte</param>
        /// <param name="endianess">Field endianess</param>
        /// <returns></returns>
        public static uint GetUInt32From24Bit(byte[] data, int start, EEndianess endianess = EEndianess.MSBFirst)
        {
			// Reads three bytes, so the top byte of the result is always 0. With MSBFirst,
			// {0x01,0x02,0x03} gives 0x010203.
			if( endianess == EEndianess.MSBFirst )
			{
				return (uint)( ( ( data[start]<<16 ) & 0xFF0000 )
				              + ( ( data[start+1]<<8 ) & 0xFF00 )
				              + ( data[start+2] & 0xFF ));
			}
			else
			{
				return (uint)( ( ( data[start+2]<<16 ) & 0xFF0000 )
				              + ( ( data[start+1]<<8 ) & 0xFF00 )
				              + ( data[start] & 0xFF ));		
			}
        }
		
        /// <summary>
        /// Extract an unsigned int from a certain position with a certain bit endianess
        /// </summary>
        /// <param name="data">Byte array containing the value</param>
        /// <param name="start">The index of the first byte</param>
        /// <param name="endianess">Field endianess</param>
        /// <returns></returns>
        public static uint GetUInt32(byte[] data, int start, EEndianess endianess = EEndianess.MSBFirst)
        {
			// The four masked parts do not overlap, so adding them works like OR. With MSBFirst,
			// data[start] ends up in bits 24 to 31.
			if( endianess == EEndianess.MSBFirst )
			{
				return (uint)( ( ( data[start]<<24 ) & 0xFF000000 )
				              + ( ( data[start+1]<<16 ) & 0xFF0000 )
				              + ( ( data[start+2]<<8 ) & 0xFF00 )
				              + ( data[start+3] & 0xFF ));
			}
			else
			{
				return (uint)( ( ( data[start+3]<<24 ) & 0xFF000000 )
				              + ( ( data[start+2]<<16 ) & 0xFF0000 )
				              + ( ( data[start+1]<<8 ) & 0xFF00 )
				              + ( data[start] & 0xFF ));		
			}
        }
		
		/// <summary>
		/// Extract an unsigned long integer from a certain position with a certain bit endianess
		/// </summary>
		/// <param name="data">Byte array containing the value</param>
		/// <param name="start">The index of the first byte</param>
		/// <param name="endianess">Field endianess</param>
		/// <returns></returns>
		public static ulong GetUInt64(byte[] data, int start, EEndianess endianess = EEndianess.MSBFirst)
		{
			// Each byte is widened to ulong before shifting. An int shift by 32 or more would wrap
			// and lose the upper bytes.
			if( endianess == EEndianess.MSBFirst )
			{
				return
					( ( (ulong)data[start] << 56 )  |
				    ( (ulong)data[start+1] << 48 )  |
				    ( (ulong)data[start+2] << 40 )  |
				    ( (ulong)data[start+3] << 32 )  |
				    ( (ulong)data[start+4] << 24 )  |
				    ( (ulong)data[start+5] << 16 )  |
				    ( (ulong)data[start+6] << 8 )  |
				       data[start+7] );
			}
			else
			{
				return
					( ( (ulong)data[start+7] << 56 ) |
				    ( (ulong)data[start+6] << 48 )   |
				    ( (ulong)data[start+5] << 40 )   |
				    ( (ulong)data[start+4] << 32 )   |
				    ( (ulong)data[start+3] << 24 )   |
				    ( (ulong)data[start+2] << 16 )   |
				    ( (ulong)data[start+1] << 8 )    |
				       data[start] );	
			}
		}

        /// <summary>
        /// Get the minimum number of bytes needed to represent bits.
        /// </summary>
        /// <param name="bits">The bits for which to calculate the number of bytes representing them</param>
        /// <returns></returns>
        public static int BytesUsed( int bits )
        {
            // Rounds up to whole bytes. 9 bits gives 2, 16 gives 2, and 0 gives 0.
            return bits/8 + (bits%8 == 0 ? 0 : 1 );
        }

        /// <summary>
        /// Transform an ASCII string into a byte array.
        /// </summary>
        /// <param name="data">The string to convert to byte array</param>
        /// <returns>String as byte array</returns>
        public static byte[] StringToByteArray(string data)
        {
			byte[] retVal;
            lock(mutexLock)
            {
				// Each char is cut to its low 8 bits. Characters up to 0xFF survive unchanged, and
				// higher ones lose their upper byte.
				retVal = new byte[data.Length];
				for( int i = 0; i < data.Length; i++ )
				{
					retVal[i] = (byte)data[i];		
				}
            }
            return retVal;
        }
		
        /// <summary>
        /// Convert a byte array of arbitrary length into it's hex string representation.
        /// </summary>
        /// <param name="data">The data to build the hex string for</param>
        /// <param name="offset">The starting offset of for the conversion</param>
        /// <param name="length">The maximum length of data to process</param>
        /// <param name="appendSpace">If true, appends a space every 2 chars</param>
        /// <returns></returns>
        public static string GetHexString(byte[] data, int offset, int length, bool appendSpace)
        {
            // The slice is copied first, so an offset or length outside data throws before any
            // formatting.
            return BinTools.GetHexString( BinTools.SubBytes( data, offset, length ), appendSpace );
        }

        /// <summary>
        /// Convert a byte array of arbitrary length into it's hex string representation.
        /// </summary>
        /// <param name="data">The data to build the hex string for</param>
        /// <param name="offset">The starting offset of for the conversion</param>
        /// <param name="length">The maximum length of data to process</param>
        /// <returns></returns>
        public static string GetHexString(byte[] data, int offset, int length)
        {
		    // This overload always separates bytes with spaces.
		    return BinTools.GetHexString( BinTools.SubBytes( data, offset, length ), true );
		}
        
		/// <summary>
		/// Convert a DataBuffer to a hex string
		/// </summary>
		/// <param name="data">The data to convert into a hex string</param>
		/// <returns></returns>
		public static string GetHexString(DataBuffer data)
		{
			// The DataBuffer overloads format only the buffer's used content, not its spare
			// capacity.
			return BinTools.GetHexString(data, true);	
		}
		
		
		/// <summary>
		/// Convert a byte array of arbitrary length into it's upper case hex string 
		/// representation.
		/// </summary>
		/// <param name="hexData">Input of several bytes in hex string format</param>
		/// <returns></returns>
		public static string GetHexString(char[] hexData)
		{
			return BinTools.GetHexString(hexData,false);
		}
		
		/// <summary>
		/// Convert a byte array of arbitrary length into it's upper case hex string 
		/// representation.
		/// </summary>
		/// <param name="hexData">Input of several bytes in hex string format</param>
		/// <param name="appendSpace">If true, appends a space every 2 chars</param>
		/// <returns>The conversion result in upper case hex string format</returns>
		public static string GetHexString(char[] hexData, bool appendSpace)
		{
		    // The hex text is parsed into bytes and formatted again, which yields upper case, for
		    // example "0a1b" becomes "0A1B". The input must meet the rules of
		    // GetBytesFromHexString.
		    string s = new string(hexData);
		    return BinTools.GetHexString(BinTools.GetBytesFromHexString(s), appendSpace );
		}

		/// <summary>
		/// Convert a byte array of arbitrary length into it's hex string representation.
		/// </summary>
		/// <param name="data">The data to build the hex string for</param>
		/// <returns>The conversion result in upper case hex string format</returns>
		public static string GetHexString(byte[] data)
		{
			return BinTools.GetHexString(data, false);
		}

        /// <summary>
        /// Convert a databuffer to a hex string
        /// </summary>
        /// <param name="data"></param>
        /// <param name="appendSpace"></param>
        /// <returns></returns>
		public static string GetHexString(DataBuffer data, bool appendSpace)
		{
			return GetHexString(data.Content, appendSpace);
		}

		/// <summary>
		/// Convert a byte array of arbitrary length into it's hex string representation.
		/// </summary>
		/// <param name="data">The data to build the hex string for</param>
		/// <param name="appendSpace">If true, appends a space every 2 chars</param>
		/// <returns>The conversion result in hex string format</returns>
		public static string GetHexString(byte[] data, bool appendSpace)
        {
            // Each byte becomes exactly two upper case digits from the lookup table, so 0x3C gives
            // "3C".
            StringBuilder sb = new StringBuilder();
			
			for( int i = 0; i < data.Length; i++ )
			{                 
				// High nibble first, then low nibble. Both are in the range 0 to 15, so the table
				// lookup never misses.
				sb.Append( byteToHexTbl[ (byte)( ( data[i] & 0xF0 ) >> 4 ) ] );
				sb.Append( byteToHexTbl[ (byte)( data[i] & 0x0F ) ] );
				if( appendSpace && i < data.Length - 1 )
				{
					sb.Append(' ');
				}
			} 
			
			return sb.ToString();
        }

		
		#region Subset methods

		/// <summary>
		/// The named method subsets a given source byte array by using the given
		/// pointers into the array. It returns the byte array matching the given subset.
		/// </summary>
		/// <param name="source">The byte[] wich is queried</param>
		/// <param name="offset">Where in the source array to start retrieving</param>
		/// <param name="length">the amount of bytes to retrieve starting from offset</param>
		/// <returns>Subset of the source byte[] containing the data within the given parameters</returns>
		public static byte[] SubBytes(byte[] source, int offset, int length)
		{
			// Copies exactly length bytes into a new array, and the source is never altered. A
			// range past the end of source throws IndexOutOfRangeException, and a length of 0
			// gives an empty array.
			byte[] retVal = new byte[length];
			
			for( int i = offset; i < offset+length; i++ )
			{
				retVal[ i-offset ] = source[ i ];
			}
			
			return retVal;
		}

		
		#endregion
		
		#region ByteDataTools
		
		/// <summary>
		/// Transforms a byte array to an String containing the actual character value of the
		/// corresponding bytes. Eg. bytearray 0x30,0x32,0x31 (48,50,49) --->transforn---> Stringvalue "021"
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static string GetASCIIString(byte[] data)
		{
			// An empty array throws here, because the start check in the next overload rejects 0
			// when Length is 0.
			return BinTools.GetASCIIString( data, 0 );
		}
		
		/// <summary>
		/// Transforms a byte array to a String containing the actual character value of the
		/// corresponding bytes. Eg. bytearray 0x30,0x32,0x31 (48,50,49) --->transforn---> Stringvalue "021"
		/// </summary>
		/// <param name="data">The byte array to convert to a String</param>
		/// <param name="start">The index to start the conversion at</param>
		/// <returns>Stringvalue</returns>
		public static string GetASCIIString(byte[] data, int start)
		{
		    // Start must be a valid index. This means an empty array always throws.
		    if (start > data.Length-1)
		    {
		        throw new Exception("The start index must be smaller than the datalength - 1");
		    }
			StringBuilder sb = new StringBuilder();
			
			for( int i = start; i < data.Length; i++ )
			{
				// Each byte maps to the char with the same code, 0 to 255, with no decoding of
				// multi-byte sequences.
				sb.Append( (char)data[i] );		
			}
			
			return sb.ToString();
		}
		
		/// <summary>
		/// Transforms a byte array to a String containing the actual character value of the
		/// corresponding bytes. Eg. bytearray 0x30,0x32,0x31 (48,50,49) --->transforn---> Stringvalue "021"
		/// </summary>
		/// <param name="data">The byte array to convert to an ASCII String</param>
		/// <param name="start">The index to start the conversion at</param>
		/// <param name="len">The amount of bytes to convert to string</param>
		/// <returns>Stringvalue</returns>
		public static string GetASCIIString(byte[] data, int start, int len)
		{
			// Only the upper bound is checked. The range must end within the array.
			if( start+len > data.Length)
			{
				throw new Exception("Subset has to be within the binary array.");
			}
			
			StringBuilder sb = new StringBuilder();
			
			for( int i = start; i < start+len; i++ )
			{
				sb.Append( (char)data[i] );		
			}
			
			return sb.ToString();
		}
		
		/// <summary>
		/// Convert AVR (7-Bit packing) or AVM (8-Bit packing) strings to a printable 8 bit ASCII string representation
		/// with use of the bitpacking algorithm used in AVR or AVM protocol.
		/// </summary>
		/// <param name="binaryString"></param>
		/// <param name="packing">Amount of bits to build with the bitpacking algorithm</param>
		/// <returns></returns>
		public static string GetASCIIString(string binaryString, int packing)
		{
			StringBuilder sb = new StringBuilder();
			int length = binaryString.Length;
			// The string length should be a multiple of packing; otherwise the last Substring runs
			// past the end and throws. Each chunk is parsed as base 2, so "1000001" with packing 7
			// gives 'A'. A chunk above 255 overflows Convert.ToByte.
			for( int i = 0; i < length; i+=packing )
			{
                int iValue = Convert.ToByte(binaryString.Substring(i, packing ), 2 );
				sb.Append((char)iValue);
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Transforms a string to a byte array
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static byte[] GetBytes(string s)
		{
			byte[] chars = new byte[s.Length];
			for(int i=0;i<s.Length;i++)
			{
				// Same truncation to the low 8 bits as StringToByteArray and GetBytesFromString.
				chars[i]=(byte)s[i];
			}
			
			return chars;
		}
		
		/// <summary>
		/// Converts a hex string into the byte array it represents
		/// http://support.microsoft.com/default.aspx?scid=kb;en-us;Q306072
		/// </summary>
		/// <param name="hexString">Hex string represented as String</param>
		/// <returns>Byte array wich represents* the given hex string</returns>
		public static byte[] GetBytesFromHexString(string hexString)
		{
			// The input must have an even length and contain only 0 to 9 and A to F in either
			// case. An odd length makes the read of hexString[i+1] throw, and any other character
			// makes the table lookup throw KeyNotFoundException. "0a1B" gives {0x0A,0x1B}.
			byte[] retVal = new byte[ ( hexString.Length + 1 ) / 2 ];

			int j = 0;
			for( int i = 0; i < hexString.Length; i+=2 )
			{
				// The first char of each pair is the high nibble.
				retVal[ j++ ] = (byte)( ( hexToByteTbl[ Char.ToUpper( hexString[ i ] ) ] << 4 ) + 
				hexToByteTbl[ Char.ToUpper( hexString[ i + 1 ] ) ] );
			}

			return retVal;
		}
		
		/// <summary>
		/// Converts a string into a byte array, one byte per character.
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static byte[] GetBytesFromString(string s)
		{
			byte[] retVal = new byte[s.Length];
			
			for( int i = 0; i < s.Length; i++ )
			{
				// One byte per char, keeping only the low 8 bits, which is the inverse of
				// GetASCIIString for chars up to 0xFF.
				retVal[i] = (byte)s[i];
			}
			
			return retVal;
		}

        /// <summary>
        /// Returns a byte array from a string that represents a binary value in string form
        /// </summary>
        /// <param name="binaryString"></param>
        /// <param name="endianess"></param>
        /// <returns></returns>		
		public static byte[] GetBytesFromBinaryString(string binaryString, EEndianess endianess)
		{
			// An empty string returns an empty array instead of a zero-length loop over one byte.
			if( binaryString.Length == 0 )
			{
				return new byte[0];
			}
			
			// Rounds up to whole bytes, and bits missing from the last byte stay 0. "101" gives
			// one byte.
			int len = binaryString.Length/8;
			if( binaryString.Length%8 != 0)
			{
				len++;
			}
			
			byte[] retVal = new byte[len];
			
			int byteIndex = 0;
			int bitIndex = 0;
			
			foreach( char c in binaryString)
			{
				// Any character other than '1' counts as a 0 bit, including spaces and separators.
				if( c =='1' )
				{
					// With MSBFirst the first character fills bit 7 of each byte; with LSBFirst it
					// fills bit 0. "10000000" gives 0x80 in MSBFirst and 0x01 in LSBFirst, the
					// inverse of GetBinaryString without and with lsbFirst.
					if( endianess == EEndianess.MSBFirst )
					{
						retVal[ byteIndex ] |= (byte)( 1 << ( 7 - bitIndex ) );						
					}
					else //LSBFirst
					{
						retVal[ byteIndex ] |= (byte)( 1 << bitIndex );						
					}
				}
				// Every 8 characters move on to the next byte.
				bitIndex++;
				if( bitIndex == 8)
				{
					bitIndex = 0;
					byteIndex++;
				}
			}
			
			return retVal;
		}

        
        /// <summary>
        /// Gets a string that represents a number in binary form
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="lsbFirst">If true, reverses the oder of bits per byte</param>
        /// <returns></returns>		
		public static string GetBinaryString(byte[] bytes, bool lsbFirst)
		{
			return GetBinaryString(bytes, 0, bytes.Length, lsbFirst);
		}

        private const int bitValue = 1;
        private const int BYTE_SIZE = 8;

        /// <summary>
        /// Returns an array that represents a binary value in string form
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="start"></param>
        /// <param name="len"></param>
        /// <param name="lsbFirst"></param>
        ///<returns></returns>
        public static string GetBinaryString(byte[] bytes, int start, int len, bool lsbFirst)
		{
            // Capacity is based on the whole array even when only start..start+len is printed.
            var retVal = new StringBuilder(bytes.Length * BYTE_SIZE);            
            for (int i = start; i < start + len; i++)
            {
                for (int j = 0; j < BYTE_SIZE; j++ )
                {

                    // With lsbFirst, bit 0 is printed first, so 0x01 gives "10000000". Without it,
                    // 0x01 gives "00000001".
                    var shift = lsbFirst ? j : 7 - j;
                    retVal.AppendFormat(CultureInfo.InvariantCulture.NumberFormat,
                                        (bytes[i] & (bitValue << shift)) != 0 ? "1" : "0");
                }
            }
		    return retVal.ToString();
		}

        /// <summary>
        /// Converts a string of ascii values to a binary string using 7Bit or 8Bit packing
        /// </summary>
        /// <param name="byteString"></param>
        /// <param name="packing"></param>
        /// <returns></returns>	
		public static string GetBinaryString(string byteString, int packing)
		{
			StringBuilder sb = new StringBuilder();
			int length = byteString.Length;
			ASCIIEncoding ae = new ASCIIEncoding();
			byte[] stringAsBytes = ae.GetBytes( byteString );
			for( int i=0; i < length; i++ )
            {
                if( packing == 7 )
                {
                    // With packing 7, % 128 keeps the low 7 bits, so 'A' (65) gives "1000001".
                    // Packing values other than 7 and 8 append nothing.
                    sb.Append( Convert.ToString( stringAsBytes[i] % 128, 2 ).PadLeft( 7, '0' ) );
                }
                if( packing == 8 )
                {
                    sb.Append( Convert.ToString( stringAsBytes[i], 2 ).PadLeft( 8, '0' ) );
                }
            }
			return sb.ToString();
		}

        /// <summary>
        /// Check for byte at start index
        /// </summary>
        /// <param name="where"></param>
        /// <param name="what"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static int FindByte(byte[] where, byte what, int start)
        {
            // Returns the index of the first match at or after start, or -1. A start at or past
            // the end returns -1.
            int j = start;
            while (j < where.Length)
            {
                if (where[j] != what)
                {
                    j++;
                }
                else
                {
                    return j;
                }
            }
            return -1;
        }

        /// <summary>
        /// Check for byte array in a byte array
        /// </summary>
        /// <param name="where"></param>
        /// <param name="what"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static int FindBytes(byte[] where, byte[] what, int start = 0)
        {
            // LIMIT is the last index where what still fits completely, so the inner compares
            // never read past where.
            int LIMIT = where.Length - what.Length;

            int j = start, k = 0;

            while (j <= LIMIT) // byte[] is found before we hit the end of where
            {
                // k stays 0 here, so this compares against the first byte of what.
                if (where[j] != what[k])
                {
                    j = j + 1;
                }
                else
                {
                    int k1;
                    bool theSame = true;
                    // Compares the rest of what. On the first mismatch the search moves on by one
                    // position and starts over.
                    for (k1 = 1; k1 < what.Length && theSame != false; k1++)
                    {
                        if (where[j + k1] != what[k + k1])
                        {
                            j = j + 1;
                            k = 0;
                            theSame = false;
                        }
                    }
                    if (theSame)
                    {
                        // Returns the first offset at or after start where every byte matches.
                        return j; // i.e. what is within where
                    }
                }
            }
            return -1; // i.e. what was not within where
        }

        /// <summary>
        /// Compares to byte arrays
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool Compare(byte[] a, byte[] b)
        {

            // Two nulls are equal, and one null against a non-null is unequal. Only after both
            // checks is it certain that neither array is null.
            if (a == null && b == null)
            {
                return true;
            }

            if (a == null && b != null || a != null && b == null)
            {
                return false;
            }

            // Different lengths are unequal without looking at the content.
            if (a.Length != b.Length)
            {
                return false;
            }

            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares to DataBuffers and sets an error on a difference
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static bool Compare(DataBuffer a, DataBuffer b, out string error)
        {
            // Only a's length drives the loop. A longer b whose start matches all of a counts as
            // equal.
            for (int i = 0; i < a.Length; i++)
            {
                if (i >= b.Length)
                {
                    error = "Buffer b is smaller than buffer a";
                    return false;
                }
                if (a[i] != b[i])
                {
                    var prependLength = 30;
                    var partLength = 100;

                    // The report window starts up to 30 bytes before the difference and is at most
                    // 100 bytes long. For a difference at index 50, the window is bytes 20 to 119,
                    // trimmed to each buffer's length.
                    var srcStart = i > prependLength ? i - prependLength : 0;
                    var srcLen = (srcStart + partLength) < a.Length ? partLength : a.Length - srcStart;
                    var targetLen = (srcStart + partLength) < b.Length ? partLength : b.Length - srcStart;
                    int srcMarkupIndex;
                    int srcMarkupLen;
                    int targetMarkupIndex;
                    int targetMarkupLen;
                    // i - srcStart is the position of the difference inside the window, which
                    // ToHumanReadable uses to place the marker.
                    string acontent = TextUtils.ToHumanReadable(a.GetContent(srcStart, srcLen), i - srcStart, out srcMarkupIndex, out srcMarkupLen);
                    string bcontent = TextUtils.ToHumanReadable(b.GetContent(srcStart, targetLen), i - srcStart, out targetMarkupIndex, out targetMarkupLen);
                    // The caret lines sit under each rendered line at the marked position, so the
                    // two differing spots line up in the message.
                    string astrmarkup = TextUtils.BuildTextMarker(srcMarkupIndex, srcMarkupLen, '^');
                    string bstrmarkup = TextUtils.BuildTextMarker(targetMarkupIndex, targetMarkupLen, '^');

                    error = "Buffers differ at index " + i + "; the different contents:\r\n" +
                    acontent + "\r\n" + astrmarkup + "\r\n" + bcontent + "\r\n" + bstrmarkup + "\r\n";
                    return false;
                }
            }

            error = "All OK";
            return true;
        }
        #endregion
	}
}
