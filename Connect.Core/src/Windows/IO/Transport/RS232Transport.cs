/*
 * Wraps a serial (RS-232) port behind the ITransport contract, keeping the line settings in fields
 * until Connect copies them onto a freshly created port. Connect runs Disconnect, then Init, Open
 * and AfterOpen. Open exposes the port's stream as TransportStream and builds a stream receiver of
 * the chosen StreamReceiverType over it. Disconnect runs BeforeClose and then Close, which
 * disposes the receiver and clears TransportStream. Write, StartReading and StopReading all work
 * through that stream and receiver, so they need a successful Connect first. Open, Close and
 * Disconnect serialize on a lock that is shared by every instance of the class.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Ports;
using Connect.Core.Devices.Configuration;
using Connect.Core.IO.StreamReceiver;
using Connect.Core.IO.Transport;
using SerialPort = Connect.Core.IO.Transport.NativeRS232.SerialPort;
using Connect.Core.Windows.IO.StreamReceiver;
using Connect.Tools.Logging;
using Connect.Tools.Serialization;

namespace Connect.Core.Windows.IO.Transport
{
    /// <summary>
    /// The MEF export registers the class as an ITransport part, and with no importing constructor
    /// it is built through the parameterless constructor.
    /// </summary>
    [Export(typeof (ITransport))]
    public class RS232Transport : ISerialTransport
    {
        private static readonly ILog _logger = Tools.Logging.LogManager.GetLogger(typeof (RS232Transport));

        /// <summary>
        /// Set to a new port object on every Init and cleared only by Dispose; it stays null before
        /// the first Connect.
        /// </summary>
        private SerialPort _rs232Port;

        private int _baudRate;
        private Handshake _flowControl;
        private StopBits _stopBits;
        private Parity _parity;
        private byte _dataBits;
        private bool _dtrEnable;
        private bool _rtsEnable;
        /// <summary>
        /// Read timeout in milliseconds; it is copied onto the port in Init and again whenever
        /// ReceiveTimeout is set.
        /// </summary>
        private int _receiveTimeout;
        private IStreamReceiver _streamReceiver;

        /// <summary>
        /// Static, so a Disconnect, Open or Close on one transport waits for the same calls on any
        /// other transport; Disconnect takes it again inside Close, which works because Monitor
        /// locks are reentrant.
        /// </summary>
        private static readonly object _serialPortLock = new object();

        /// <summary>
        /// Defaults are COM1, Baud9600, eight data bits, no handshake, no parity, one stop bit,
        /// with DTR and RTS both on.
        /// </summary>
        public RS232Transport()
            : this(
                "COM1",
                EBaudRate.Baud9600,
                EDataBits.Databits8,
                EHandshake.Off,
                EParity.NoParity,
                EStopBits.StopBits1,
                true, true
                )
        {
        }

        public RS232Transport(string portName, EBaudRate baudrate)
            : this(
                portName,
                baudrate,
                EDataBits.Databits8,
                EHandshake.Off,
                EParity.NoParity,
                EStopBits.StopBits1,
                true, true
                )
        {
        }

        public RS232Transport(string portName, EBaudRate baudrate, EDataBits dataBits)
            : this(
                portName,
                baudrate,
                dataBits,
                EHandshake.Off,
                EParity.NoParity,
                EStopBits.StopBits1,
                true, true
                )
        {
        }

        public RS232Transport(string portName, EBaudRate baudrate, EDataBits dataBits, EHandshake handshake)
            : this(
                portName,
                baudrate,
                dataBits,
                handshake,
                EParity.NoParity,
                EStopBits.StopBits1,
                true, true
                )
        {
        }

        public RS232Transport(string portName, EBaudRate baudrate, EDataBits dataBits, EHandshake handshake,
                              EParity parity)
            : this(
                portName,
                baudrate,
                dataBits,
                handshake,
                parity,
                EStopBits.StopBits1,
                true, true
                )
        {
        }

        /// <summary>
        /// Only DTR comes from the caller here; RTS is still forced on.
        /// </summary>
        public RS232Transport(string portName, EBaudRate baudrate, EDataBits dataBits, EHandshake handshake,
                              EParity parity, bool dtrEnable)
            : this(
                portName,
                baudrate,
                dataBits,
                handshake,
                parity,
                EStopBits.StopBits1,
                dtrEnable, true
                )
        {
        }

        /// <summary>
        /// All the shorter constructors end up here; the settings only go into fields, and no port
        /// is created or opened until Connect.
        /// </summary>
        public RS232Transport(string portName, EBaudRate baudrate, EDataBits dataBits, EHandshake handshake,
                              EParity parity, EStopBits stopBits, bool dtrEnable, bool rtsEnable)
        {
            // Async is the default mode, so AfterOpen clears the buffers once and BeforeWrite does
            // nothing unless a caller switches to Sync.
            StreamReceiverType = EStreamReceiverType.Async;
            _logger.Diag("RS232Transport()");
            PortName = portName;
            _baudRate = (int) baudrate;
            DataBits = dataBits;
            FlowControl = handshake;
            ParityType = parity;
            StopBits = stopBits;
            // Ten seconds, which the ReceiveTimeout getter reports as a TimeSpan of 00:00:10.
            _receiveTimeout = 1000*10; //10 seconds
            _rtsEnable = rtsEnable;
            _dtrEnable = dtrEnable;
        }

        /// <summary>
        /// Null until the first Open; Close disposes the receiver but keeps the reference, and
        /// Dispose clears it.
        /// </summary>
        [DevicePropertyAttribute(Visibility = DevicePropertyVisibility.Readonly)]
        public IStreamReceiver StreamReceiver
        {
            get { return _streamReceiver; }
        }

        [DevicePropertyAttribute(Visibility = DevicePropertyVisibility.Basic)]
        public EStreamReceiverType StreamReceiverType { get; set; }

        public string Name
        {
            get { return "RS232"; }
        }

        /// <summary>
        /// True from the moment Open assigns the port's stream until Close clears it, whatever the
        /// physical line is doing.
        /// </summary>
        public bool IsConnected
        {
            get { return TransportStream != null; }
        }

        public Stream TransportStream { get; set; }

        public bool DSRHolding
        {
            get
            {
                return _rs232Port.DsrHolding;
            }
        }

        public bool CTSHolding
        {
            get
            {
                return _rs232Port.CtsHolding;
            }
        }

        public bool CDHolding
        {
            get
            {
                return _rs232Port.CDHolding;
            }
        }

        /// <summary>
        /// Reports 0 instead of touching the port when no port exists yet or it is closed.
        /// </summary>
        public int BytesAvailable
        {
            get { return (_rs232Port != null && _rs232Port.IsOpen) ? _rs232Port.BytesToRead : 0; }
        }

        [DevicePropertyAttribute(Visibility = DevicePropertyVisibility.Basic)]
        public bool PerformProbeConnection { get; set; }

        [DevicePropertyAttribute(Visibility = DevicePropertyVisibility.Readonly)]
        public SerializableTimeSpan ReceiveTimeout
        {
            get { return new SerializableTimeSpan(TimeSpan.FromMilliseconds(_receiveTimeout)); }
            // Unlike BaudRate, the new value is pushed onto any existing port, open or closed, and
            // it is also stored for the next Init.
            set
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to even, so 2.5
                // ms becomes 2; a span longer than Int32.MaxValue milliseconds throws
                // OverflowException.
                _receiveTimeout = Convert.ToInt32(value.Value.TotalMilliseconds);
                if (_rs232Port != null)
                {
                    _rs232Port.ReadTimeout = _receiveTimeout;
                }
            }
        }

        /// <summary>
        /// Prints the raw System.IO.Ports enum names, e.g. "COM1, &lt;baud&gt; Baud, Databits8
        /// databits, parity None, stopbits One, flowControl None", with the baud given as its
        /// stored integer.
        /// </summary>
        public string ConnectionInfo
        {
            get
            {
                return PortName + ", " + _baudRate + " Baud, " + DataBits + " databits, parity " + _parity +
                       ", stopbits " +
                       _stopBits + ", flowControl " + _flowControl;
            }
        }

        [DevicePropertyAttribute(Visibility = DevicePropertyVisibility.Basic)]
        public string PortName { get; set; }

        /// <summary>
        /// The enum's numeric value is used directly as the baud rate handed to the port.
        /// </summary>
        [DevicePropertyAttribute(Visibility = DevicePropertyVisibility.Basic)]
        public EBaudRate BaudRate
        {
            get { return (EBaudRate) _baudRate; }
            set
            {
                _baudRate = (int) value;
                // When the port is closed, only the field changes, and the next Init applies it.
                if (_rs232Port != null && _rs232Port.IsOpen)
                {
                    _rs232Port.BaudRate = (int) value;
                }
            }
        }

        /// <summary>
        /// The enum's numeric value is what Init passes to the port as its data-bit count.
        /// </summary>
        [DevicePropertyAttribute(Visibility = DevicePropertyVisibility.Basic)]
        public EDataBits DataBits
        {
            // A stored 0, which is the field's default, reads back as Databits8.
            get { return _dataBits == 0 ? EDataBits.Databits8 : (EDataBits) _dataBits; }
            set { _dataBits = (byte) value; }
        }

        /// <summary>
        /// Converts between EHandshake and System.IO.Ports.Handshake; RtsCts corresponds to
        /// Handshake.RequestToSend.
        /// </summary>
        [DevicePropertyAttribute(Visibility = DevicePropertyVisibility.Basic)]
        public EHandshake FlowControl
        {
            get
            {
                switch (_flowControl)
                {
                    case Handshake.None:
                        return EHandshake.Off;
                    case Handshake.RequestToSend:
                        return EHandshake.RtsCts;
                    case Handshake.RequestToSendXOnXOff:
                        return EHandshake.RtsXOnXOff;
                    case Handshake.XOnXOff:
                        return EHandshake.XOnXOff;
                    default:
                        return EHandshake.Off;
                }
            }
            // A value outside the four listed cases leaves the stored handshake as it was; the
            // change only reaches a port at the next Init.
            set
            {
                switch (value)
                {
                    case EHandshake.Off:
                        _flowControl = Handshake.None;
                        break;
                    case EHandshake.RtsCts:
                        _flowControl = Handshake.RequestToSend;
                        break;
                    case EHandshake.RtsXOnXOff:
                        _flowControl = Handshake.RequestToSendXOnXOff;
                        break;
                    case EHandshake.XOnXOff:
                        _flowControl = Handshake.XOnXOff;
                        break;
                }
            }
        }

        /// <summary>
        /// Maps EStopBits onto System.IO.Ports.StopBits; unlisted values are ignored by the setter
        /// and read back as StopBits0.
        /// </summary>
        [DevicePropertyAttribute(Visibility = DevicePropertyVisibility.Basic)]
        public EStopBits StopBits
        {
            get
            {
                switch (_stopBits)
                {
                    case System.IO.Ports.StopBits.None:
                        return EStopBits.StopBits0;
                    case System.IO.Ports.StopBits.One:
                        return EStopBits.StopBits1;
                    case System.IO.Ports.StopBits.OnePointFive:
                        return EStopBits.StopBits15;
                    case System.IO.Ports.StopBits.Two:
                        return EStopBits.StopBits2;
                    default:
                        return EStopBits.StopBits0;
                }
            }
            set
            {
                switch (value)
                {
                    case EStopBits.StopBits0:
                        _stopBits = System.IO.Ports.StopBits.None;
                        break;
                    case EStopBits.StopBits1:
                        _stopBits = System.IO.Ports.StopBits.One;
                        break;
                    case EStopBits.StopBits15:
                        _stopBits = System.IO.Ports.StopBits.OnePointFive;
                        break;
                    case EStopBits.StopBits2:
                        _stopBits = System.IO.Ports.StopBits.Two;
                        break;
                }
            }
        }

        /// <summary>
        /// Maps EParity onto System.IO.Ports.Parity, one case per member; unlisted values leave the
        /// field unchanged and read back as NoParity.
        /// </summary>
        [DevicePropertyAttribute(Visibility = DevicePropertyVisibility.Basic)]
        public EParity ParityType
        {
            get
            {
                switch (_parity)
                {
                    case Parity.None:
                        return EParity.NoParity;
                    case Parity.Even:
                        return EParity.Even;
                    case Parity.Odd:
                        return EParity.Odd;
                    case Parity.Mark:
                        return EParity.Mark;
                    case Parity.Space:
                        return EParity.Space;
                    default:
                        return EParity.NoParity;
                }
            }
            set
            {
                switch (value)
                {
                    case EParity.NoParity:
                        _parity = Parity.None;
                        break;
                    case EParity.Even:
                        _parity = Parity.Even;
                        break;
                    case EParity.Odd:
                        _parity = Parity.Odd;
                        break;
                    case EParity.Mark:
                        _parity = Parity.Mark;
                        break;
                    case EParity.Space:
                        _parity = Parity.Space;
                        break;
                }
            }
        }

        /// <summary>
        /// Stored for the next Init and pushed onto the line at once only while the port is open;
        /// RTSEnable below does the same.
        /// </summary>
        [DevicePropertyAttribute(Visibility = DevicePropertyVisibility.Basic)]
        public bool DTREnable
        {
            get { return _dtrEnable; }
            set
            {
                _dtrEnable = value;
                if (_rs232Port != null && _rs232Port.IsOpen)
                {
                    _rs232Port.DtrEnable = value;
                }
            }
        }

        [DevicePropertyAttribute(Visibility = DevicePropertyVisibility.Basic)]
        public bool RTSEnable
        {
            get { return _rtsEnable; }
            set
            {
                _rtsEnable = value;
                if (_rs232Port != null && _rs232Port.IsOpen)
                {
                    _rs232Port.RtsEnable = value;
                }
            }
        }

        /// <summary>
        /// Any failure in Init, Open or AfterOpen is wrapped in TransportConnectException naming
        /// the port; a failing Disconnect is only logged, so it cannot stop a reconnect.
        /// </summary>
        public void Connect()
        {
            try
            {
                _logger.Debug("RS232Transport::Connect()");

                try
                {
                    // Closes any earlier connection first, because Init below replaces the port
                    // object unconditionally.
                    Disconnect();
                }
                catch (Exception e)
                {
                    _logger.Diag("Error during disconnect", e);
                }


                Init();
                Open();
                AfterOpen();
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception.
                throw new TransportConnectException("Port " + PortName + " could not be opened.", ex);
            }
        }

        /// <summary>
        /// Both steps swallow and log their exceptions, so Disconnect itself does not throw from
        /// them and still reaches Close when BeforeClose fails.
        /// </summary>
        public void Disconnect()
        {
            lock (_serialPortLock)
            {
                try
                {
                    BeforeClose();
                }
                catch (Exception e)
                {
                    _logger.Diag("Error calling beforeClose() in RS232Transport", e);
                }

                try
                {
                    Close();
                }
                catch (Exception e)
                {
                    _logger.Diag("Error closing rs232 port", e);
                }
            }
        }

        /// <summary>
        /// In Sync mode both port buffers are flushed before every write, so bytes left over from
        /// earlier traffic are dropped before the request goes out; errors are logged and rethrown
        /// to Write.
        /// </summary>
        public void BeforeWrite()
        {
            if (StreamReceiverType == EStreamReceiverType.Sync)
            {
                try
                {
                    if (_rs232Port.IsOpen)
                    {
                        _rs232Port.DiscardInBuffer();
                        _rs232Port.DiscardOutBuffer();
                    }
                }
                catch (Exception e)
                {
                    _logger.Debug("Error calling BeforeWrite() in RS232Transport", e);
                    throw;
                }
            }
        }

        public void AfterWrite()
        {
        }

        /// <summary>
        /// Copies every stored setting onto a new port; the write timeout is fixed at 1000 ms.
        /// </summary>
        private void Init()
        {
            try
            {
                _logger.Debug("RS232Transport::Init()");
                _rs232Port = new SerialPort();
                _rs232Port.PortName = PortName;
                _rs232Port.DataBits = (int) DataBits;
                _rs232Port.BaudRate = _baudRate;
                _rs232Port.Handshake = _flowControl;
                _rs232Port.Parity = _parity;
                _rs232Port.StopBits = _stopBits;
                _rs232Port.DtrEnable = _dtrEnable;
                _rs232Port.RtsEnable = _rtsEnable;
                // Goes through the ReceiveTimeout property, so it ends up with the same rounded
                // millisecond value as _receiveTimeout.
                _rs232Port.ReadTimeout = Convert.ToInt32(ReceiveTimeout.Value.TotalMilliseconds);
                _rs232Port.WriteTimeout = 1000;
            }
            catch (Exception e)
            {
                _logger.Diag("Init", e);
                throw;
            }
        }

        /// <summary>
        /// Under the shared lock, opens the port, publishes its stream, and creates the receiver
        /// for the current StreamReceiverType.
        /// </summary>
        private void Open()
        {
            lock (_serialPortLock)
            {
                _logger.Debug("RS232Transport::Open()");
                try
                {
                    _rs232Port.Open();
                    // Assigning the stream is what makes IsConnected true.
                    TransportStream = _rs232Port.BaseStream;

                    // The receiver is built over the port's stream, so a change to
                    // StreamReceiverType only takes effect on the next Connect.
                    _streamReceiver = StreamReceiverFactory.CreateStreamReceiver(this.StreamReceiverType,
                                                                                 TransportStream);
                }
                catch (Exception e)
                {
                    // An InvalidOperationException is logged and swallowed, so Connect carries on
                    // to AfterOpen; every other exception is logged by type and rethrown.
                    if (e is InvalidOperationException)
                    {
                        _logger.Info("Tried to open a port which is already open. Exception will be ignored.");
                    }
                    else if (e is ArgumentException)
                    {
                        _logger.Info(
                            "The port name does not begin with 'COM' or the file type of the port is not supported.");
                        throw;
                    }
                    else if (e is ArgumentOutOfRangeException)
                    {
                        _logger.Info("One or more of the properties for this instance are invalid.");
                        throw;
                    }
                    else if (e is IOException)
                    {
                        _logger.Info("The port is in an invalid state or an attempt to set the state of " +
                                     "the underlying port failed.");
                        throw;
                    }
                    else if (e is UnauthorizedAccessException)
                    {
                        _logger.Info("Access is denied to the port.");
                        throw;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Each step has its own try, so a failure while disposing the receiver still lets the port
        /// close.
        /// </summary>
        private void Close()
        {
            lock (_serialPortLock)
            {
                try
                {
                    // The receiver is disposed but not set to null, so StreamReceiver still
                    // returns the disposed object afterwards.
                    if (StreamReceiver != null)
                    {
                        StreamReceiver.Dispose();
                    }
                }
                catch (Exception e)
                {
                    _logger.Debug("Error during disposing stream receiver", e);
                }

                try
                {
                    if (_rs232Port != null)
                        _rs232Port.Close();
                    // This runs only when closing succeeded; if Close throws, the stream reference
                    // stays and IsConnected keeps reporting true.
                    TransportStream = null;
                }
                catch (Exception e)
                {
                    _logger.Debug("Error closing the rs232 port", e);
                }
            }
        }

        /// <summary>
        /// Async mode clears both buffers once, right after opening, while Sync mode does it before
        /// each write in BeforeWrite.
        /// </summary>
        private void AfterOpen()
        {
            try
            {
                _logger.Debug("RS232Transport::AfterOpen()");
                if (StreamReceiverType == EStreamReceiverType.Async)
                {
                    if (_rs232Port.IsOpen)
                    {
                        _rs232Port.DiscardInBuffer();
                        _rs232Port.DiscardOutBuffer();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Debug("AfterOpen", e);
                throw;
            }
        }

        /// <summary>
        /// Raises both port timeouts to Int32.MaxValue before Close; errors are logged and
        /// rethrown, and Disconnect catches them.
        /// </summary>
        private void BeforeClose()
        {
            _logger.Debug("RS232Transport::BeforeClose()");

            try
            {
                if (_rs232Port != null && _rs232Port.IsOpen)
                {
                    _rs232Port.ReadTimeout = System.Int32.MaxValue;
                    _rs232Port.WriteTimeout = System.Int32.MaxValue;
                }
            }
            catch (Exception e)
            {
                _logger.Debug("BeforeClose", e);
                throw;
            }
        }

        /// <summary>
        /// Disposes the receiver before Disconnect runs, so Close finds StreamReceiver null and
        /// does not dispose it a second time.
        /// </summary>
        public void Dispose()
        {
            if (_streamReceiver != null)
            {
                _streamReceiver.Dispose();
                _streamReceiver = null;
            }
            _logger.Debug("RS232Transport::Dispose()");
            // Disconnect runs only while the port is open, and the port object is always disposed
            // and cleared after it.
            if (_rs232Port != null && _rs232Port.IsOpen)
            {
                Disconnect();
            }
            if (_rs232Port != null)
            {
                _rs232Port.Dispose();
                _rs232Port = null;
            }
        }

        /// <summary>
        /// Needs a prior successful Connect, because a null TransportStream makes the Write call
        /// throw; each write is flushed before AfterWrite runs.
        /// </summary>
        public void Write(byte[] data, int offset, int length)
        {
            BeforeWrite();
            TransportStream.Write(data, offset, length);
            TransportStream.Flush();
            AfterWrite();
        }

        /// <summary>
        /// Does nothing before the first Connect, when no receiver exists yet.
        /// </summary>
        public void StartReading()
        {
            if (StreamReceiver != null)
                StreamReceiver.Start();
        }

        /// <summary>
        /// Does nothing when no receiver exists; the two log lines bracket the Stop call.
        /// </summary>
        public void StopReading()
        {
            if (StreamReceiver != null)
            {
                _logger.Debug("Trying to stop receiver");
                StreamReceiver.Stop();
                _logger.Diag("Receiver stopped");
            }
        }
    }
}
