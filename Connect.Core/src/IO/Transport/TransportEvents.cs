/*
 * Payloads and exceptions for transports: bytes a receiver read, read failures, and a connect
 * failure that is a kind of TransportException.
 */
using System;

namespace Connect.Core.IO.Transport
{
    /// <summary>
    /// Bytes a stream receiver has read. The receiver reuses its buffer for the next read, so the
    /// bytes are copied here.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(byte[] data, int length)
        {
            // Copies only the first length bytes, so the event owns its array; a length above
            // data.Length makes Array.Copy throw, and 0 gives an empty Data.
            Data = new byte[length];
            Array.Copy(data, Data, length);
        }

        public byte[] Data { get; private set; }
    }

    public class ReadErrorEventArgs : EventArgs
    {
        public ReadErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; private set; }
        public Exception Exception { get; private set; }
    }

    public class TransportException : Exception
    {
        public TransportException(string message) : base(message)
        {
        }

        public TransportException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// A catch for TransportException also takes this one, so code that handles connect failures
    /// apart must catch it first.
    /// </summary>
    public class TransportConnectException : TransportException
    {
        public TransportConnectException(string message) : base(message)
        {
        }

        public TransportConnectException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
