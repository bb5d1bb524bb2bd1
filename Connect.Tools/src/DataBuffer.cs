using System;
using System.Collections;
using System.Text;

namespace Connect.Tools
{
    /// <summary>
    /// This class provides a Data Buffer which can be used for easy and
    /// efficient construction of massive bytearrays. It provides several
    /// methods to append bytes of data. The Buffer grows as needed. The byte
    /// arrays of the size defined by startSize are more or less the building blocks
    /// of this data buffer.
    /// </summary>
    public class DataBuffer : IEnumerable
    {
        /// <summary>
        /// Converts to a new copy of the used content, not to the backing array. A null buffer
        /// throws.
        /// </summary>
        public static implicit operator byte[](DataBuffer buff)
        {
            return buff.Content;
        }

        /// <summary>
        /// Starting capacity of the backing array. The content length is tracked separately.
        /// </summary>
        private const int _startSize = 100;
        private byte[] _contentBuff = new byte[_startSize];
        private int _contentLength;

        /// <summary>
        /// Mode of endianess for the values and byte arrays inserted
        /// in the buffer.
        /// </summary>
        public EEndianess Endianess { get; set; }

        /// <summary>
        /// Handlingencoding for Strings
        /// </summary>
        public Encoding StringEncoding { get; set; }

        /// <summary>
        /// Default constructor with MSB first as endianess.
        /// </summary>
        public DataBuffer() : this(EEndianess.MSBFirst)
        {
        }

        /// <summary>
        /// Constructor with configurable endianess.
        /// </summary>
        /// <param name="endianess"></param>
        public DataBuffer(EEndianess endianess)
        {
            this.Endianess = endianess;
            // The capacity starts at 100 bytes with no content.
            this._contentBuff = new byte[_startSize];
            this._contentLength = 0;
        }

		/// <summary>
		/// Constructor with MSB First endianess and the provided content
		/// </summary>
		/// <param name="content">The content of the Databuffer</param>
        public DataBuffer(byte[] content) : this(content, EEndianess.MSBFirst)
        {
        }
		
        /// <summary>
        /// Constructor with configurable endianess and preassigned content.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="endianess"></param>
        public DataBuffer(byte[] content, EEndianess endianess) : this(content, content.Length, endianess)
        {
        }

        /// <summary>
        /// Constructor with configurable endianess and preassigned content limited by limit.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="dataLength"></param>
        /// <param name="endianess"></param>
        public DataBuffer(byte[] content, int dataLength, EEndianess endianess)
        {
            this.Endianess = endianess;
            // This constructor does not chain to the default one, so the field initializer
            // provides the backing array. The content goes through AppendByteArray, so with
            // LSBFirst the stored bytes are the reverse of content.
            this.AppendByteArray(content, 0, dataLength);
        }

        /// <summary>
        /// Indexer to access the bytes in the buffer.
        /// </summary>
        public byte this[int offset]
        {
            // The indexer reaches the whole backing array, including capacity past Length, with no
            // check against the content length.
            get { return _contentBuff[offset]; }
            set { _contentBuff[offset] = value; }
        }

        /// <summary>
        /// Retrieve the length of the buffer.
        /// </summary>
        public int Length
        {
            get { return _contentLength; }
        }

		/// <summary>
		/// Property to access the buffer's content.
		/// </summary>
		public byte[] Content
		{
		    // Returns a copy of the used part, so changes to the returned array do not affect the
		    // buffer.
		    get { return BinTools.SubBytes(_contentBuff, 0, _contentLength); }
		}
		
        /// <summary>
        /// Get an ASCII string from the content.
        /// </summary>
        /// <returns></returns>
        public string GetString()
        {
            return GetString(0, _contentLength);
        }

        /// <summary>
        /// Get a part of the buffer as an ASCII string.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public string GetString(int start, int length)
        {
            // Checks the end against the content length rather than the capacity, so unused bytes
            // are never read.
            if (start + length > _contentLength)
            {
                throw new Exception("The start + length exceeds the buffer's content length of " + _contentLength +
                                    " bytes");
            }
            var retVal = new StringBuilder();
            for (int i = start; i < start + length; i++)
            {
                retVal.Append((char)(_contentBuff[i]));
            }
            return retVal.ToString();
        }

        /// <summary>
        /// Clear the bufferes contents.
        /// </summary>
        public void Clear()
        {
            // Zeroes the whole backing array but keeps its capacity.
            Array.Clear(_contentBuff, 0, _contentBuff.Length);
            _contentLength = 0;
        }

        /// <summary>
        /// Enlarge the buffer by the given amount of bytes.
        /// </summary>
        /// <param name="amount">Amount of bytes by which to enlarge the buffer</param>
        private void enlarge(int amount)
        {
            int enlargement = 0;

            // Returns without growing when amount is negative or the sum overflows.
            if (_contentLength > _contentLength + amount)
            {
                return;
            }
            // Small buffers get a fixed 100-byte array.
            if (_contentLength < 20 && _contentLength + amount < 80)
            {
                enlargement = _startSize;
            }
            else if (_contentLength + amount < _contentLength * 2)
            {
                // When the growth fits within double the length, the buffer doubles. For example,
                // length 150 plus 50 gives a capacity of 300.
                enlargement = amount < _contentLength * 2 ? _contentLength * 2 : _contentLength + amount;
            }
            else
            {
                // A larger request grows to exactly the needed size. For example, length 150 plus
                // 200 gives 350.
                enlargement = _contentLength + amount;
            }

            byte[] buff = new byte[enlargement];
            // Only the used bytes are copied, and the rest of the new array starts at 0.
            Array.Copy(_contentBuff, buff, _contentLength);
            _contentBuff = null;
            _contentBuff = buff;
        }

        /// <summary>
        /// Inserts a byte value according to the set endianess.
        /// </summary>
        /// <param name="b"></param>
        public void AppendByte(byte b)
        {
            AppendByteArray(new[] { b });
        }

        public void AppendSByte(sbyte b)
        {
            AppendByteArray(new[] { (byte)b });
        }

        /// <summary>
        /// Inserts a byte array according to the set endianess.
        /// </summary>
        /// <param name="data"></param>
        public void AppendByteArray(byte[] data)
        {
            // Grows only when the free capacity is too small for data.
            if (_contentBuff.Length < _contentLength + data.Length)
            {
                enlarge(data.Length);
            }
            for (int i = 0; i < data.Length; i++)
            {
                // With LSBFirst the whole appended array is written in reverse. A single byte is
                // unaffected.
                if (Endianess == EEndianess.MSBFirst)
                {
                    _contentBuff[_contentLength + i] = data[i];
                }
                else
                {
                    _contentBuff[_contentLength + i] = data[data.Length - 1 - i];
                }
            }
            // The length is updated only after all bytes are written.
            _contentLength += data.Length;
        }

        public void AppendByteArray(byte[] data, int start, int length)
        {
            // Copies the slice first, so an out-of-range start or length throws before anything is
            // appended.
            AppendByteArray(BinTools.SubBytes(data, start, length));
        }

        /// <summary>
        /// Insert a string according to the buffer's default endianess.
        /// </summary>
        /// <param name="data"></param>
        public void AppendString(string data)
        {
            AppendString(data, Endianess);
        }

        /// <summary>
        /// Insert a string with the specified endianess.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="endianess"></param>        
        public void AppendString(string data, EEndianess endianess)
        {
            // Swaps the endianess for this one append and restores it afterwards. This is not
            // thread-safe when other threads use the same buffer.
            EEndianess previousEndianess = Endianess;

            Endianess = endianess;
            AppendByteArray(BinTools.GetBytesFromString(data));
            Endianess = previousEndianess;
        }

        /// <summary>
        /// Insert a ushort value according to the set endianess.
        /// </summary>
        /// <param name="value"></param>
        public void AppendUInt16(ushort value)
        {
            // Each AppendByte call writes one byte, so the reversal in AppendByteArray has no
            // effect and the order comes from here. With MSBFirst the low byte comes first, so
            // 0x1234 is stored as {0x34,0x12}.
            if (Endianess == EEndianess.MSBFirst)
            {
                AppendByte((byte)(value & 0xFF));
                AppendByte((byte)((value >> 8) & 0xFF));
            }
            else
            {
                AppendByte((byte)((value >> 8) & 0xFF));
                AppendByte((byte)(value & 0xFF));
            }
        }

        /// <summary>
        /// Insert a ushort value
        /// </summary>
        /// <param name="value">16bit unsigned int to insert</param>
        /// <param name="endianess">Specified endianess</param>
        public void AppendUInt16(ushort value, EEndianess endianess)
        {
            // Same order as the parameterless overload, but it uses the given endianess instead of
            // the property.
            if (endianess == EEndianess.MSBFirst)
            {
                AppendByte((byte)(value & 0xFF));
                AppendByte((byte)((value >> 8) & 0xFF));
            }
            else
            {
                AppendByte((byte)((value >> 8) & 0xFF));
                AppendByte((byte)(value & 0xFF));
            }
        }

        /// <summary>
        /// Insert a uint value according to the set endianess.
        /// </summary>
        /// <param name="value"></param>
        public void AppendUInt32(uint value)
        {
            // With MSBFirst the bytes are written from low to high. For example, 0x11223344 is
            // stored as {0x44,0x33,0x22,0x11}.
            if (Endianess == EEndianess.MSBFirst)
            {
                AppendByte((byte)(value & 0xFF));
                AppendByte((byte)((value >> 8) & 0xFF));
                AppendByte((byte)((value >> 16) & 0xFF));
                AppendByte((byte)((value >> 24) & 0xFF));
            }
            else
            {
                AppendByte((byte)((value >> 24) & 0xFF));
                AppendByte((byte)((value >> 16) & 0xFF));
                AppendByte((byte)((value >> 8) & 0xFF));
                AppendByte((byte)(value & 0xFF));
            }
        }

        /// <summary>
        /// Insert a uint value according to the set endianess.
        /// </summary>
        /// <param name="value"></param>
        public void Append24Bit(uint value)
        {
            // Only the low 24 bits of value are written, and bits 24 to 31 are dropped.
            if (Endianess == EEndianess.MSBFirst)
            {
                AppendByte((byte)(value & 0xFF));
                AppendByte((byte)((value >> 8) & 0xFF));
                AppendByte((byte)((value >> 16) & 0xFF));
            }
            else
            {
                AppendByte((byte)((value >> 16) & 0xFF));
                AppendByte((byte)((value >> 8) & 0xFF));
                AppendByte((byte)(value & 0xFF));
            }
        }

        /// <summary>
        /// Insert a ulong value according to the set endianess.
        /// </summary>
        /// <param name="value"></param>
        public void AppendUInt64(ulong value)
        {
            // Eight bytes are written, from low to high with MSBFirst and from high to low
            // otherwise.
            if (Endianess == EEndianess.MSBFirst)
            {
                AppendByte((byte)(value & 0xFF));
                AppendByte((byte)((value >> 8) & 0xFF));
                AppendByte((byte)((value >> 16) & 0xFF));
                AppendByte((byte)((value >> 24) & 0xFF));
                AppendByte((byte)((value >> 32) & 0xFF));
                AppendByte((byte)((value >> 40) & 0xFF));
                AppendByte((byte)((value >> 48) & 0xFF));
                AppendByte((byte)((value >> 56) & 0xFF));
            }
            else
            {
                AppendByte((byte)((value >> 56) & 0xFF));
                AppendByte((byte)((value >> 48) & 0xFF));
                AppendByte((byte)((value >> 40) & 0xFF));
                AppendByte((byte)((value >> 32) & 0xFF));
                AppendByte((byte)((value >> 24) & 0xFF));
                AppendByte((byte)((value >> 16) & 0xFF));
                AppendByte((byte)((value >> 8) & 0xFF));
                AppendByte((byte)(value & 0xFF));
            }
        }

        /// <summary>
        /// Get a ushort value from a specified index in the DataBuffer according
        /// to the specified endianess.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ushort GetUInt16(int index)
        {
            // Reads in the same order as AppendUInt16: with MSBFirst, index holds the low byte.
            // For example, {0x34,0x12} gives 0x1234.
            if (Endianess == EEndianess.MSBFirst)
            {
                return
                    (ushort)(((_contentBuff[index + 1] << 8) & 0xFF00) + (_contentBuff[index] & 0xFF));
            }
            else
            {
                return
                    (ushort)(((_contentBuff[index] << 8) & 0xFF00) + (_contentBuff[index + 1] & 0xFF));
            }
        }

        /// <summary>
        /// Get a 24Bit wide unsigned value from a specified index in the DataBuffer according
        /// to the specified endianess.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public uint GetUInt24(int index)
        {
            if (Endianess == EEndianess.MSBFirst)
            {
                return (uint)(((_contentBuff[index + 2] << 16) & 0xFF0000)
                    + ((_contentBuff[index + 1] << 8) & 0xFF00) + (_contentBuff[index] & 0xFF));
            }
            else
            {
                return (uint) (((((uint) _contentBuff[index]) << 16) & 0xFF0000)
                               + ((((uint) _contentBuff[index + 1]) << 8) & 0xFF00)
                               + (_contentBuff[index + 2] & 0xFF));
            }
        }		

        /// <summary>
        /// Get a uint value from a specified index in the DataBuffer according
        /// to the specified endianess.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public uint GetUInt32(int index)
        {
            // With MSBFirst, index + 3 holds the high byte, which mirrors AppendUInt32.
            if (Endianess == EEndianess.MSBFirst)
            {
                return
                    (uint)
                    (((_contentBuff[index + 3] << 24) & 0xFF000000) +
                     ((_contentBuff[index + 2] << 16) & 0xFF0000) + ((_contentBuff[index + 1] << 8) & 0xFF00) +
                     (_contentBuff[index] & 0xFF));
            }
            else
            {
                return
                    (uint)
                    (((_contentBuff[index] << 24) & 0xFF000000) + ((_contentBuff[index + 1] << 16) & 0xFF0000) +
                     ((_contentBuff[index + 2] << 8) & 0xFF00) + (_contentBuff[index + 3] & 0xFF));
            }
        }

        /// <summary>
        /// Get a ulong value from a specified index in the DataBuffer according
        /// to the specified endianess.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ulong GetUInt64(int index)
        {
            // The bytes are cast to ulong before shifting, which keeps shifts of 32 and more from
            // wrapping.
            if (Endianess == EEndianess.MSBFirst)
            {
                return
                    ((((ulong)_contentBuff[index + 7] << 56) & 0xFF00000000000000) +
                     (((ulong)_contentBuff[index + 6] << 48) & 0xFF000000000000) +
                     (((ulong)_contentBuff[index + 5] << 40) & 0xFF0000000000) + (((ulong)_contentBuff[index + 4] << 32) & 0xFF00000000) +
                     (((ulong)_contentBuff[index + 3] << 24) & 0xFF000000) + (((ulong)_contentBuff[index + 2] << 16) & 0xFF0000) +
                     (((ulong)_contentBuff[index + 1] << 8) & 0xFF00) + (_contentBuff[index] & 0xFFUL));
            }
            else
            {
                return
                    ((((ulong)_contentBuff[index] << 56) & 0xFF00000000000000) + (((ulong)_contentBuff[index + 1] << 48) & 0xFF000000000000) +
                     (((ulong)_contentBuff[index + 2] << 40) & 0xFF0000000000) + (((ulong)_contentBuff[index + 3] << 32) & 0xFF00000000) +
                     (((ulong)_contentBuff[index + 4] << 24) & 0xFF000000) + (((ulong)_contentBuff[index + 5] << 16) & 0xFF0000) +
                     (((ulong)_contentBuff[index + 6] << 8) & 0xFF00) + (_contentBuff[index + 7] & 0xFFUL));
            }
        }

        public override string ToString()
        {
            // Hex dump of only the used bytes, with a space between bytes.
            return BinTools.GetHexString(_contentBuff, 0, _contentLength);
        }
		
        /// <summary>
        /// Get the buffer's content.
        /// </summary>
        /// <returns></returns>
        public byte[] GetContent()
        {
            // The same copy as Content.
            return GetContent(0, Length);
        }

        /// <summary>
        /// Get a part of the buffer starting at specified index with given length
        /// as a byte array.
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public byte[] GetContent(int offset, int length)
        {
            // Bounds are checked against the backing array, not against Length.
            return BinTools.SubBytes(_contentBuff, offset, length);
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates the used content only, not the unused capacity past Length.
            return GetContent().GetEnumerator();
        }

        /// <summary>
        /// Check for byte at start index 
        /// </summary>
        /// <param name="what"></param>
        /// <returns></returns>
        public int FindByte(byte what)
        {
            // Searches the used content only, so the unused capacity past Length is never found.
            return FindByte(GetContent(), what, 0);
        }

        public int FindByte(byte[] where, byte what, int start)
        {
            // Returns the first index at or after start that holds what, or -1.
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
    }
}
