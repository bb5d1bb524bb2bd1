using System;
using Connect.Tools;

namespace Connect.Core.IO.Protocol
{
    /// <summary>
    /// Request: a reply is awaited. Command: sent without waiting. Response: the reply to the
    /// waiting request. Notify: a message the device sends on its own.
    /// </summary>
    public enum EMessageType
    {
        Request,
        Response,
        Command,
        Notify,
    }

    /// <summary>
    /// A message to or from a device. RawData is what goes on the wire; messages that are only
    /// received leave it empty.
    /// </summary>
    public class ProtocolMessage
    {
        public ProtocolMessage(EMessageType messageType)
        {
            MessageType = messageType;
        }

        public EMessageType MessageType { get; private set; }

        /// <summary>
        /// Set by a request so that a parser can tell what was asked; handed to ParseMessage.
        /// </summary>
        public object Marker { get; set; }

        public virtual byte[] RawData
        {
            get { return new byte[0]; }
        }
    }

    /// <summary>
    /// Finds frames in the received bytes and turns a frame into a message.
    /// </summary>
    public interface IMessageParser
    {
        DelimiterResult DelimitStream(byte[] streamData);
        ProtocolMessage ParseMessage(DataBuffer frameData, object marker);
    }

    /// <summary>
    /// Whether a whole frame is buffered, where it starts and how long it is. Bytes before Start
    /// belong to no frame.
    /// </summary>
    public class DelimiterResult
    {
        public DelimiterResult(bool complete) : this(complete, 0, 0)
        {
        }

        public DelimiterResult(bool complete, int start) : this(complete, start, 0)
        {
        }

        public DelimiterResult(bool complete, int start, int length)
        {
            Complete = complete;
            Start = start;
            Length = length;
        }

        public bool Complete { get; private set; }
        public int Start { get; private set; }
        public int Length { get; private set; }
    }

    /// <summary>
    /// Marks a field that a request puts on the wire.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MessageRequestFieldAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a field that a response decodes from the wire.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MessageResponseFieldAttribute : Attribute
    {
    }
}
