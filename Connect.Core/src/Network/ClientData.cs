using System;

namespace Connect.Core.Network
{
    /// <summary>
    /// A reusable receive buffer and what it belongs to (a stream or a client, in CustomData).
    /// </summary>
    public class ClientData : IDisposable
    {
        public const int BuffSize = 10000;

        public ClientData()
        {
            DataBuffer = new byte[BuffSize];
        }

        public object CustomData { get; set; }

        public byte[] DataBuffer { get; private set; }

        public int DataSize { get; set; }

        /// <summary>
        /// Restarts the content with one byte.
        /// </summary>
        public void Set(byte value)
        {
            DataBuffer[0] = value;
            DataSize = 1;
        }

        public void Append(byte[] data, int count)
        {
            Array.Copy(data, 0, DataBuffer, DataSize, count);
            DataSize += count;
        }

        public void Clear()
        {
            DataSize = 0;
        }

        public void Dispose()
        {
            Clear();
            CustomData = null;
        }
    }
}
