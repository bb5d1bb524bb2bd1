/*
 * Moves protocol messages between a device and its callers over the device's transport. Received
 * bytes collect in a buffer that the parser cuts into frames. Each parsed frame goes to the
 * notification queue if it is a Notify message and to the response queue otherwise. SendRequest
 * writes under a request lock and waits on the response queue; ReceiveNotification reads the other
 * queue on its own. Start needs a connected transport, and it can be called again because it first
 * detaches any earlier subscription.
 */
using System;
using System.Collections.Generic;
using Connect.Core.Devices;
using Connect.Core.IO.Protocol;
using Connect.Core.IO.Transport;
using Connect.Tools;
using Connect.Tools.Logging;

namespace Connect.Core.Communication
{
    /// <summary>
    /// Talks to a device over its transport: writes requests, cuts the received bytes into frames
    /// with the device's parser, hands each Response to the request waiting for it and queues
    /// Notify messages for ReceiveNotification. One request is outstanding at a time.
    /// </summary>
    public class CommandDispatcher
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CommandDispatcher));
        private readonly IDevice _device;
        private readonly IMessageParser _parser;
        private readonly GenericBlockingQueue<ProtocolMessage> _responses;
        private readonly GenericBlockingQueue<ProtocolMessage> _notifications;
        private readonly object _requestLock = new object();
        /// <summary>
        /// Holds bytes received but not yet cut into frames; they are kept across DataReceived
        /// events because a frame can arrive in pieces.
        /// </summary>
        private readonly List<byte> _received = new List<byte>();
        private ITransport _transport;
        /// <summary>
        /// The marker of the latest request, which is passed to the parser with every received
        /// frame.
        /// </summary>
        private object _marker;

        public CommandDispatcher(IDevice device, IMessageParser parser, string name, EProtocolFormat format, EProtocolLogtype logtype)
        {
            _device = device;
            _parser = parser;
            Name = name;
            ProtocolFormat = format;
            ProtocolLogtype = logtype;
            _responses = new GenericBlockingQueue<ProtocolMessage>(name + " responses");
            _notifications = new GenericBlockingQueue<ProtocolMessage>(name + " notifications");
        }

        public string Name { get; private set; }
        public EProtocolFormat ProtocolFormat { get; private set; }
        public EProtocolLogtype ProtocolLogtype { get; private set; }

        /// <summary>
        /// Starts reading the device's transport, which must be connected.
        /// </summary>
        public void Start()
        {
            // Stopping first keeps a restart from adding a second DataReceived subscription.
            Stop();
            // Leftover bytes from before a restart would misalign the first new frame, so they are
            // dropped.
            lock (_received)
                _received.Clear();
            _transport = _device.Transport;
            _transport.StreamReceiver.DataReceived += OnDataReceived;
            _transport.StartReading();
        }

        public void Stop()
        {
            var transport = _transport;
            // Cleared before unsubscribing, so a second Stop returns at once.
            _transport = null;
            if (transport == null || transport.StreamReceiver == null)
                return;
            transport.StreamReceiver.DataReceived -= OnDataReceived;
            try
            {
                transport.StopReading();
            }
            catch (Exception ex)
            {
                _logger.Debug(Name + ": error stopping the reader", ex);
            }
        }

        /// <summary>
        /// Sends the request and returns the response to it; each of the attempts waits timeoutMs.
        /// </summary>
        public ProtocolMessage SendRequest(ProtocolMessage request, int timeoutMs, int attempts)
        {
            lock (_requestLock)
            {
                for (var attempt = 1; attempt <= attempts; attempt++)
                {
                    // Drops responses already queued, such as a late answer to an earlier attempt,
                    // before writing again.
                    _responses.Clear();
                    _marker = request.Marker;
                    Write(request);
                    // Null means timeoutMs passed with no response; for example, timeoutMs 1000
                    // and attempts 3 write the request up to three times over about 3 s.
                    var response = _responses.Dequeue(timeoutMs);
                    if (response != null)
                        return response;
                    _logger.Debug(Name + ": no response to " + request.GetType().Name + " within " + timeoutMs + " ms (attempt " + attempt + ")");
                }
                // Reached when every attempt timed out; with attempts of 0 or less it is thrown
                // without writing anything.
                throw new DeviceException("The device " + _device.Name + " did not answer " + request.GetType().Name + ".");
            }
        }

        /// <summary>
        /// Sends a message without waiting for an answer.
        /// </summary>
        public void SendMessage(ProtocolMessage message)
        {
            lock (_requestLock)
                Write(message);
        }

        /// <summary>
        /// The next notification the device sent, or null when none arrives within timeoutMs.
        /// </summary>
        public ProtocolMessage ReceiveNotification(int timeoutMs)
        {
            return _notifications.Dequeue(timeoutMs);
        }

        private void Write(ProtocolMessage message)
        {
            // Writes through the device's current transport, between that transport's BeforeWrite
            // and AfterWrite calls.
            var transport = _device.Transport;
            var data = message.RawData;
            LogFrame("->", data);
            transport.BeforeWrite();
            transport.Write(data, 0, data.Length);
            transport.AfterWrite();
        }

        private void OnDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (_received)
            {
                _received.AddRange(e.Data);
                while (_received.Count > 0)
                {
                    // The parser sees the whole buffer each time and reports where the next frame
                    // starts, whether it is complete and how long it is.
                    var result = _parser.DelimitStream(_received.ToArray());
                    // For example, with 10 bytes buffered and Start 3, the first 3 bytes are
                    // dropped and the remaining 7 are delimited again.
                    if (result.Start > 0)
                    {
                        // Bytes before a frame's start belong to no frame.
                        _received.RemoveRange(0, Math.Min(result.Start, _received.Count));
                        continue;
                    }
                    // An incomplete frame stays in the buffer until more bytes arrive.
                    if (!result.Complete || result.Length > _received.Count)
                        return;
                    // For example, with 7 bytes buffered and Length 5, a 5-byte frame is
                    // dispatched and 2 bytes stay to begin the next pass.
                    var frame = _received.GetRange(0, result.Length).ToArray();
                    _received.RemoveRange(0, result.Length);
                    // Dispatch runs on the receiving thread while _received is still locked.
                    Dispatch(frame);
                }
            }
        }

        private void Dispatch(byte[] frame)
        {
            LogFrame("<-", frame);
            ProtocolMessage message;
            try
            {
                // A frame that fails to parse is logged as hex and dropped, and a null result is
                // ignored, so neither reaches a queue.
                message = _parser.ParseMessage(new DataBuffer(frame), _marker);
            }
            catch (Exception ex)
            {
                _logger.Warn(Name + ": frame could not be parsed: " + BinTools.GetHexString(frame, true), ex);
                return;
            }
            if (message == null)
                return;
            if (message.MessageType == EMessageType.Notify)
                _notifications.Enqueue(message);
            else
                _responses.Enqueue(message);
        }

        private void LogFrame(string direction, byte[] frame)
        {
            // With logging off, the frame is never converted to text.
            if (ProtocolLogtype == EProtocolLogtype.None)
                return;
            var text = ProtocolFormat == EProtocolFormat.Binary ? BinTools.GetHexString(frame, true) : BinTools.GetASCIIString(frame, 0, frame.Length);
            _logger.Debug(Name + " " + direction + " " + text);
        }
    }
}
