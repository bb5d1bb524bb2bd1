/*
 * Wraps the *Impl methods that each device supplies in one lifecycle: Init, Connect, Activate,
 * Deactivate, Disconnect and Dispose. Connect opens the transport and starts the command
 * dispatcher if CreateCommandDispatcher made one. It then runs ConnectImpl and starts a poller
 * that probes the link and repeats that sequence when the probe fails. Requests go through the
 * dispatcher, so a device that sends them must create it before Connect. The constructor uses
 * reflection to fill each [DeviceProperty] property from its default string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using Connect.Core.Communication;
using Connect.Core.Devices.Configuration;
using Connect.Core.IO.Protocol;
using Connect.Core.IO.Transport;
using Connect.Tools.Logging;
using Connect.Tools.Serialization;

namespace Connect.Core.Devices
{
    /// <summary>
    /// The device base. The lifecycle methods call the *Impl methods a device overrides; Connect
    /// opens the transport first, and after it a connection monitor calls ProbeConnectionStatus
    /// every ConnectionStatusPollInterval and reconnects a device that fails it.
    /// A new device gets the DefaultString of each of its [DeviceProperty] properties.
    /// </summary>
    public abstract class AbstractDevice : IDevice
    {
        /// <summary>
        /// Timeout of SendDeviceRequest when none is given, in ms.
        /// </summary>
        protected const int DefaultRequestTimeout = 1000;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(AbstractDevice));
        /// <summary>
        /// Created by Connect; Disconnect and Dispose dispose it first, so it cannot reconnect a
        /// device that is being torn down.
        /// </summary>
        private DevicePoller _connectionMonitor;
        /// <summary>
        /// True from a completed Activate until Deactivate; it drives reactivation after a
        /// reconnect and deactivation on Dispose.
        /// </summary>
        private bool _active;

        protected AbstractDevice()
        {
            // Runs in the base constructor, before a derived constructor's body, so a derived
            // constructor can still override these defaults; GetType() already returns the derived
            // type.
            ApplyDefaultStrings();
        }

        public string Name { get; set; }

        [XmlIgnore]
        public ITransport Transport { get; set; }

        [XmlIgnore]
        public CommandDispatcher CommandDispatcher { get; private set; }

        [XmlIgnore]
        public string DeviceVersion { get; private set; }

        [XmlIgnore]
        public bool IsConnected { get; private set; }

        [DeviceProperty("Connection Status Poll Interval", "Connection", "How often the connection is probed once connected (ms).", "5000", DevicePropertyVisibility.Advanced)]
        public SerializableTimeSpan ConnectionStatusPollInterval { get; set; }

        public virtual string SerialNumber
        {
            get { return null; }
        }

        public virtual EProtocolFormat ProtocolFormat
        {
            get { return EProtocolFormat.Binary; }
        }

        public virtual EProtocolLogtype ProtocolLogtype
        {
            get { return EProtocolLogtype.None; }
        }

        public virtual bool IsResettable
        {
            get { return false; }
        }

        public void Init()
        {
            InitImpl();
        }

        public void Connect()
        {
            // The transport opens before the dispatcher reads it, and both happen before
            // ConnectImpl, which can then send requests.
            Transport.Connect();
            if (CommandDispatcher != null)
                CommandDispatcher.Start();
            ConnectImpl();
            // IsConnected becomes true only after ConnectImpl returns; if ConnectImpl throws, no
            // monitor is started.
            IsConnected = true;
            _connectionMonitor = new DevicePoller(MonitorConnection, ConnectionStatusPollInterval);
            _connectionMonitor.Start();
            _logger.Info("Device " + Name + " connected over " + Transport.ConnectionInfo);
        }

        public void Activate()
        {
            ActivateImpl();
            _active = true;
        }

        public void Deactivate()
        {
            _active = false;
            DeactivateImpl();
        }

        public void Disconnect()
        {
            // The monitor stops first, so it cannot reconnect while the device is disconnecting.
            StopConnectionMonitor();
            // DisconnectImpl is skipped if Connect never completed, but the dispatcher and the
            // transport are still stopped.
            if (IsConnected)
                DisconnectImpl();
            IsConnected = false;
            if (CommandDispatcher != null)
                CommandDispatcher.Stop();
            Transport.Disconnect();
        }

        public void Reset()
        {
            ResetImpl();
        }

        public void Dispose()
        {
            // Deactivate and Disconnect run only as far as the device got; DisposeImpl follows,
            // and the transport is disposed last.
            StopConnectionMonitor();
            if (_active)
                Deactivate();
            if (IsConnected)
                Disconnect();
            DisposeImpl();
            if (Transport != null)
                Transport.Dispose();
        }

        protected virtual void InitImpl()
        {
        }

        protected abstract void ConnectImpl();
        protected abstract void ActivateImpl();
        protected abstract void DeactivateImpl();
        protected abstract void DisconnectImpl();
        protected abstract void ResetImpl();

        protected virtual void DisposeImpl()
        {
        }

        /// <summary>
        /// Whether the device still answers; the default asks the transport.
        /// </summary>
        protected virtual bool ProbeConnectionStatus()
        {
            return Transport.IsConnected;
        }

        protected CommandDispatcher CreateCommandDispatcher(IMessageParser parser, string name)
        {
            // Stored in the property so that Connect, Disconnect and the reconnect path can start
            // and stop it.
            CommandDispatcher = new CommandDispatcher(this, parser, name, ProtocolFormat, ProtocolLogtype);
            return CommandDispatcher;
        }

        protected ProtocolMessage SendDeviceRequest(ProtocolMessage request)
        {
            return SendDeviceRequest(request, DefaultRequestTimeout);
        }

        protected ProtocolMessage SendDeviceRequest(ProtocolMessage request, int timeoutMs)
        {
            return SendDeviceRequest(request, timeoutMs, 1);
        }

        /// <summary>
        /// Sends the request up to attempts times, each waiting timeoutMs for the response.
        /// </summary>
        protected ProtocolMessage SendDeviceRequest(ProtocolMessage request, int timeoutMs, int attempts)
        {
            // Throws DeviceException when every attempt times out.
            return CommandDispatcher.SendRequest(request, timeoutMs, attempts);
        }

        protected void SendDeviceMessage(ProtocolMessage message)
        {
            CommandDispatcher.SendMessage(message);
        }

        protected void SetDeviceVersion(string version)
        {
            DeviceVersion = version;
        }

        private void MonitorConnection()
        {
            // A passing probe does nothing; a failing one runs the whole reconnect below on the
            // poller's call.
            if (ProbeConnectionStatus())
                return;
            _logger.Warn("Device " + Name + " lost its connection, reconnecting");
            try
            {
                // DisconnectImpl can fail on a lost link, so its error is only logged and the
                // reconnect continues.
                try
                {
                    DisconnectImpl();
                }
                catch (Exception ex)
                {
                    _logger.Debug("Error disconnecting device " + Name, ex);
                }
                if (CommandDispatcher != null)
                    CommandDispatcher.Stop();
                Transport.Disconnect();
                Transport.Connect();
                if (CommandDispatcher != null)
                    CommandDispatcher.Start();
                ConnectImpl();
                // Restores the active state the device had before the link dropped.
                if (_active)
                    ActivateImpl();
                _logger.Info("Device " + Name + " reconnected");
            }
            catch (Exception ex)
            {
                // The failure is only logged; IsConnected stays true, so a later probe can try
                // again.
                _logger.Warn("Reconnecting device " + Name + " failed, trying again", ex);
            }
        }

        private void StopConnectionMonitor()
        {
            if (_connectionMonitor != null)
                _connectionMonitor.Dispose();
            _connectionMonitor = null;
        }

        private void ApplyDefaultStrings()
        {
            foreach (var property in GetType().GetProperties())
            {
                var attribute = property.GetCustomAttributes(typeof(DevicePropertyAttribute), true)
                                        .Cast<DevicePropertyAttribute>().FirstOrDefault();
                // Skips a property that has no attribute, has an empty default or has no setter.
                if (attribute == null || string.IsNullOrEmpty(attribute.DefaultString) || !property.CanWrite)
                    continue;
                property.SetValue(this, ParseDefaultString(property.PropertyType, attribute.DefaultString), null);
            }
        }

        /// <summary>
        /// Enums by member name, time spans as a number of milliseconds, everything else as
        /// invariant-culture text.
        /// </summary>
        private static object ParseDefaultString(Type type, string text)
        {
            // For example, a DefaultString of "5000" on ConnectionStatusPollInterval becomes a
            // 5-second span, and "3" on an int becomes 3 whatever the machine's culture.
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(SerializableTimeSpan))
                return new SerializableTimeSpan(TimeSpan.FromMilliseconds(double.Parse(text, CultureInfo.InvariantCulture)));
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
