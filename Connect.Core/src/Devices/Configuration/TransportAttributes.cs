/*
 * Attributes that a device class carries to give its default transport settings for TCP, USB HID
 * or a serial line. Each one stores the values its constructor receives.
 */
using System;
using Connect.Core.IO.Transport;

namespace Connect.Core.Devices.Configuration
{
    /// <summary>
    /// A device's default TCP endpoint.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TCPTransportAttribute : Attribute
    {
        /// <summary>
        /// Inherited = false on these attributes means a derived device class does not pick up its
        /// base class's transport defaults.
        /// </summary>
        public TCPTransportAttribute(string address, int port)
        {
            Address = address;
            Port = port;
        }

        public string Address { get; private set; }
        public int Port { get; private set; }
    }

    /// <summary>
    /// A device's USB HID ids, "vendor_product[ description];…" in hex, and its receive timeout.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class HIDTransportAttribute : Attribute
    {
        /// <summary>
        /// receiveTimeoutMs is stored as a TimeSpan; with the default of 5000, ReceiveTimeout is 5
        /// seconds.
        /// </summary>
        public HIDTransportAttribute(string vendorsAndProducts, int receiveTimeoutMs = 5000)
        {
            VendorsAndProducts = vendorsAndProducts;
            ReceiveTimeout = TimeSpan.FromMilliseconds(receiveTimeoutMs);
        }

        public string VendorsAndProducts { get; private set; }
        public TimeSpan ReceiveTimeout { get; private set; }
    }

    /// <summary>
    /// A device's default serial line settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SerialTransportAttribute : Attribute
    {
        /// <summary>
        /// All eight settings are required, and the constructor keeps each one unchanged for its
        /// read-only property.
        /// </summary>
        public SerialTransportAttribute(string portName, EBaudRate baudrate, EDataBits dataBits, EHandshake handshake,
                                        EParity parity, EStopBits stopBits, bool dtrEnable, bool rtsEnable)
        {
            PortName = portName;
            Baudrate = baudrate;
            DataBits = dataBits;
            Handshake = handshake;
            Parity = parity;
            StopBits = stopBits;
            DtrEnable = dtrEnable;
            RtsEnable = rtsEnable;
        }

        public string PortName { get; private set; }
        public EBaudRate Baudrate { get; private set; }
        public EDataBits DataBits { get; private set; }
        public EHandshake Handshake { get; private set; }
        public EParity Parity { get; private set; }
        public EStopBits StopBits { get; private set; }
        public bool DtrEnable { get; private set; }
        public bool RtsEnable { get; private set; }
    }
}
