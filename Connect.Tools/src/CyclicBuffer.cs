/*
 * Keeps a byte queue in a fixed array used as a ring. startOfData and endOfData mark the first and
 * last stored byte, inclusive, and DataLength counts the bytes between them. Appends write just
 * after endOfData and wrap to index 0 at the array end, setting overlapped. RemoveFront moves
 * startOfData forward. GetBytes copies a range counted from startOfData, joining two pieces when
 * the range crosses the array end. The single-byte and whole-array appends throw when capacity
 * would be exceeded, while the offset overload clears the buffer first.
 */
using System;
using System.Text;
using Connect.Tools.Logging;

namespace Connect.Tools
{
    /// <summary>
    /// <para>It provides a circular buffer of data, ensures that:</para>
    /// <para>1. data never goes through an overall cycle</para>
    /// <para>2. if there's more data passed than buffer size, data is cleared and 
    /// only data that is greater than buffer size is fed into it</para>
    /// <para> Additional: all methods are synchronised - it is safe to use this class from multiple threads</para>
    /// </summary>
    public sealed class CyclicBuffer : IDisposable
    {
        #region private fields

        /// <summary>
        /// Every public mutator, GetBytes and ToString lock on this object; ToRawString reads
        /// without it.
        /// </summary>
        private readonly object bufferLock = new object();
        private readonly byte[] rawData;
        private byte[] retBuff;

        /// <summary>
        /// True while the stored bytes wrap past the array end, so that endOfData sits before
        /// startOfData. Every read and removal picks its index arithmetic from this flag.
        /// </summary>
        private bool overlapped;
        /// <summary>
        /// Array index of the oldest stored byte.
        /// </summary>
        private int startOfData;
        /// <summary>
        /// Inclusive index of the newest stored byte. For example, after a first append of 3 bytes
        /// it is 2, not 3.
        /// </summary>
        private int endOfData;
        /// <summary>
        /// False after construction or Clear. The next append then writes from index 0 and resets
        /// both indices, so a cleared buffer always restarts at the array start.
        /// </summary>
        private bool initialized;

        private ILog _logger = LogManager.GetLogger(typeof(CyclicBuffer));

        #endregion private fields

        #region constructors

        /// <summary>
        /// The size fixes the capacity for the buffer's whole lifetime; nothing here ever grows the
        /// array.
        /// </summary>
        public CyclicBuffer(string name, int size)
        {
            Name = name;
            rawData = new byte[size];
            retBuff = new byte[size];
            Array.Clear(rawData, 0, rawData.Length);
            DataLength = 0;
        }

        #endregion constructors

        #region public properties

        /// <summary>
        /// Gets the actual length of data stored
        /// </summary>
        public int DataLength { get; internal set; }

        /// <summary>
        /// Gets the total size of internal buffer
        /// </summary>
        public int BufferSize 
        {
            // This is the capacity; the number of bytes actually held is DataLength.
            get { return rawData.Length; }
        }

        /// <summary>
        /// Device name to which the buffer is assigned
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Name of the buffer
        /// </summary>
        public string Name { get; set; }

        #endregion public properties

        #region public methods

        /// <summary>
        /// Removes all data from the buffer
        /// </summary>
        public void Clear()
        {
            // Resetting initialized makes the next append restart at index 0. Zeroing the array
            // only changes what ToRawString prints.
            lock (bufferLock)
            {
                initialized = false;
                overlapped = false;
                startOfData = 0;
                endOfData = 0;
                DataLength = 0;
                Array.Clear(rawData, 0, rawData.Length);
            }
        }

        /// <summary>
        /// Appends data at the end of the buffer
        /// </summary>
        /// <param name="what"></param>
        public void Append(byte what)
        {
            lock (bufferLock)
            {
                // Throws ArgumentOutOfRangeException before any index moves if the buffer is
                // already full, so a failed call leaves the state unchanged.
                AssertAppendLength(what);
                if (!initialized)
                {
                    rawData[0] = what;
                    startOfData = 0;
                    endOfData = 0;
                    initialized = true;
                }
                else if (endOfData + 1 < rawData.Length)
                {
                    rawData[endOfData + 1] = what;
                    endOfData++;
                }
                else
                {
                    // There is no room after endOfData, so the byte goes to index 0 and the data
                    // now wraps.
                    rawData[0] = what;
                    endOfData = 0;
                    overlapped = true;
                }
                DataLength += 1;
            }
        }

        /// <summary>
        /// Appends data at the end of the buffer
        /// </summary>
        /// <param name="what"></param>
        public void Append(byte[] what)
        {
            lock (bufferLock)
            {
                // Throws when DataLength plus the array length exceeds capacity, so the wrap
                // branch below never overwrites unread bytes.
                AssertAppendLength(what);
                if (!initialized)
                {
                    Array.Copy(what, rawData, what.Length);
                    startOfData = 0;
                    endOfData = what.Length - 1;
                    initialized = true;
                }
                else if (endOfData + what.Length < rawData.Length)
                {
                    Array.Copy(what, 0, rawData, endOfData + 1, what.Length);
                    endOfData += what.Length;
                }
                else
                {
                    // The first copy fills the tail after endOfData and the second puts the
                    // remainder at index 0. For example, with size 8, endOfData 5 and 4 bytes,
                    // indexes 6 and 7 are filled, then 0 and 1, and endOfData becomes 4 - 2 - 1 =
                    // 1.
                    Array.Copy(what, 0, rawData, endOfData + 1, rawData.Length - endOfData - 1);
                    Array.Copy(what, rawData.Length - endOfData - 1, rawData, 0,
                                  what.Length - (rawData.Length - endOfData - 1));
                    endOfData = what.Length - (rawData.Length - endOfData - 1) - 1;
                    overlapped = true;
                }
                DataLength += what.Length;
            }
        }

        /// <summary>
        /// Appends data at the end of the buffer
        /// </summary>
        /// <param name="what"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        public void Append(byte[] what, int start, int length)
        {
            lock (bufferLock)
            {
                // This overload logs and clears instead of throwing, so existing data is dropped
                // in favour of the incoming block; of a block longer than the buffer only its last
                // BufferSize bytes are kept.
                AssertAppendLength(length);
                // This trimming is only reached after AssertAppendLength has cleared the buffer.
                // For example, with size 8 and length 10 from start 0, start becomes 2 and length
                // 8, so the last 8 bytes land from index 0.
                if (length > rawData.Length)
                {
                    start += length - rawData.Length;
                    length = rawData.Length;
                }
                if (!initialized)
                {
                    Array.Copy(what, start, rawData, 0, length);
                    startOfData = 0;
                    endOfData = length - 1;
                    initialized = true;
                }
                else if (endOfData + length < rawData.Length)
                {
                    Array.Copy(what, start, rawData, endOfData + 1, length);
                    endOfData += length;
                }
                else
                {
                    Array.Copy(what, start, rawData, endOfData + 1, rawData.Length - endOfData - 1);
                    Array.Copy(what, start + (rawData.Length - endOfData - 1), rawData, 0,
                                  length - (rawData.Length - endOfData - 1));
                    // This is the same result as the byte-array overload written another way. With
                    // size 8, endOfData 5 and length 4, it gives 4 - (8 - 5) = 1.
                    endOfData = length - (rawData.Length - endOfData);
                    overlapped = true;
                }
                DataLength += length;
            }
        }

        /// <summary>
        /// Removes data from the beginning of the buffer
        /// </summary>
        /// <param name="length"></param>
        public void RemoveFront(int length)
        {
            lock (bufferLock)
            {
                // Removing more than is stored throws before anything moves. Removing exactly
                // DataLength leaves startOfData one past endOfData, where the next append writes.
                if (length > DataLength)
                    throw new ArgumentOutOfRangeException(length + " bytes can't be removed from a buffer with length " +
                                                          DataLength);
                if (!overlapped)
                {
                    startOfData += length;
                }
                else
                {
                    // When a removal runs past the array end, the start wraps and the data stops
                    // wrapping. For example, with size 8, startOfData 6 and 3 bytes removed,
                    // startOfData becomes 3 - 2 = 1.
                    if (startOfData + length > rawData.Length)
                    {
                        startOfData = length - (rawData.Length - startOfData);
                        overlapped = false;
                    }
                    else
                    {
                        startOfData += length;
                    }
                }
                DataLength -= length;
            }
        }

        /// <summary>
        /// Gets chunk of data with item indexes in range <start; start+length)
        /// </summary>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public byte[] GetBytes(int start, int length)
        {
            lock (bufferLock)
            {
                AssertGetBytesLength(start, length);
                // Each call allocates a new array, so the caller owns the result and later appends
                // do not change it.
                retBuff = new byte[length];

                // A copy error is only logged at Debug level. The array, possibly partly filled or
                // all zeros, is still returned.
                try
                {
                    if (!overlapped)
                    {
                        Array.Copy(rawData, startOfData + start, retBuff, 0, length);
                    }
                    else
                    {
                        // The three branches follow where the requested range lies: wholly before
                        // the array end, straddling it, or wholly past the wrap.
                        if (startOfData + start + length < rawData.Length)
                        {
                            Array.Copy(rawData, startOfData + start, retBuff, 0, length);
                        }
                        else if (startOfData + start < rawData.Length)
                        {
                            // Straddling case. With size 8, startOfData 6, start 0 and length 4,
                            // two bytes come from indexes 6 and 7, then two from 0 and 1.
                            Array.Copy(rawData, startOfData + start, retBuff, 0, rawData.Length - startOfData - start);
                            Array.Copy(rawData, 0, retBuff, rawData.Length - startOfData - start,
                                          length - (rawData.Length - startOfData - start));
                        }
                        else
                        {
                            // The range starts past the array end, so its index wraps. With size
                            // 8, startOfData 6 and start 3, copying begins at index 1.
                            Array.Copy(rawData, startOfData + start - rawData.Length, retBuff, 0, length);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug("Error in cyclic buffer", ex);
                }

                return retBuff;
            }
        }

        /// <summary>
        /// Each stored byte is cast straight to a char whose code equals the byte value. Bytes are
        /// read in queue order and use the same wrap arithmetic as GetBytes.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("=================================================================\n");
            lock (bufferLock)
            {
                for (int i = 0; i < DataLength; i++)
                {
                    if (startOfData + i < rawData.Length)
                    {
                        sb.Append((char)rawData[startOfData + i]);
                    }
                    else
                    {
                        sb.Append((char)rawData[i - (rawData.Length - startOfData)]);
                    }
                }
            }

            sb.Append("\n=================================================================\n");

            return sb.ToString();
        }

        /// <summary>
        /// Dumps the whole backing array, including bytes outside the stored range. Beneath it go a
        /// line of ^ markers under both indices and an S/E line; S is printed when start and end
        /// share an index.
        /// </summary>
        public string ToRawString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("*******V**V**V* R A W **V**V**V***********************************\n");

            for (int i = 0; i < rawData.Length; i++)
            {
                sb.Append((char)rawData[i]);
            }

            sb.Append('\n');

            for (int i = 0; i < rawData.Length; i++)
            {
                if (i == startOfData || i == endOfData)
                    sb.Append("^");
                else
                    sb.Append(" ");
            }

            sb.Append('\n');

            for (int i = 0; i < rawData.Length; i++)
            {
                if (i == startOfData)
                    sb.Append("S");
                else if (i == endOfData)
                    sb.Append("E");
                else
                    sb.Append(" ");
            }

            sb.Append("\nlen: " + DataLength + ", SOD: " + startOfData + ", EOD: " + endOfData);
            sb.Append("\n*******^**^**^* R A W **^**^**^***********************************\n");

            return sb.ToString();
        }

        #endregion public methods

        #region internal methods

        /// <summary>
        /// Verifies the index invariants. Without wrap, startOfData ≤ endOfData and the count is
        /// endOfData - startOfData + 1. With wrap, the count is (size - startOfData) + endOfData +
        /// 1; for example, size 8, start 6 and end 1 give 2 + 1 + 1 = 4.
        /// </summary>
        internal void CheckIndexes()
        {
            if (!overlapped)
            {
                if (startOfData > endOfData)
                    throw new Exception("SOD > EOD");
                if (endOfData - startOfData + 1 != DataLength)
                    throw new Exception("EOD - SOD + 1 != this.length");
            }
            else
            {
                if (endOfData > startOfData)
                    throw new Exception("EOD > SOD");
                if (rawData.Length - startOfData + endOfData + 1 != DataLength)
                    throw new Exception("rawData.Length - SOD + EOD + 1 != this.length");
            }
        }

        internal void AssertAppendLength(byte data)
        {
            if (DataLength + 1 > rawData.Length)
                throw new ArgumentOutOfRangeException("Data larger than " + rawData.Length);
        }

        internal void AssertAppendLength(byte[] data)
        {
            if (DataLength + data.Length > rawData.Length)
                throw new ArgumentOutOfRangeException("Data larger than " + rawData.Length);
        }

        /// <summary>
        /// Clear is called while the caller already holds bufferLock. C# locks are re-entrant on
        /// the same thread, so this does not deadlock.
        /// </summary>
        internal void AssertAppendLength(int length)
        {
            if (DataLength + length > rawData.Length)
            {
                _logger.Warn("Device " + DeviceName + ": actual buffer data size " + DataLength + " + incoming data size " + length + " larger than whole cyclic buffer size (size: " + rawData.Length + " bytes), clearing buffer");
                Clear();
            }
        }

        internal void AssertGetBytesLength(int start, int length)
        {
            // The range is measured from the oldest byte. For example, with DataLength 5,
            // GetBytes(3, 2) passes and GetBytes(3, 3) throws.
            if (start + length > DataLength)
            {
                _logger.Debug("Device " + DeviceName + ": exception- actual dataLength: " + DataLength + ", requested: " + length);
                throw new ArgumentOutOfRangeException("Device " + DeviceName + ": the buffer size is smaller than the requested size");
            }
        }

        #endregion internal methods

        #region IDisposable implementation

        /// <summary>
        /// Externally releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="CyclicBuffer"/> is reclaimed by garbage collection.
        /// </summary>
        public void Dispose()
        {
            // Only logs the buffer name; the class holds nothing else that needs releasing.
            _logger.Debug("Disposing cyclic buffer: " + Name);
        }

        #endregion IDisposable implementation
    }
}
