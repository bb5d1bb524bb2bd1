using Connect.Core.Devices;
using Connect.Core.Devices.Configuration;
using Connect.Core.IO.Transport;

namespace Connect.Devices.RFEmbeddedPURReader
{
    /// <summary>
    /// An RF-Embedded PUR reader (PUR Dongle, PUR Desktop Q) on its USB virtual COM port.
    /// </summary>
    [Device("RF-Embedded PUR Reader")]
    [SerialTransport("COM1", EBaudRate.Baud115200, EDataBits.Databits8, EHandshake.Off, EParity.NoParity, EStopBits.StopBits1, false, false)]
    public class RFEmbeddedPURReader : AbstractRFEmbeddedReader
    {
        public RFEmbeddedPURReader()
        {
        }

        [DeviceProperty("Reader Sensitivity", "Radio Frequency", "The reader sensitivity in dBm.", "-90", DevicePropertyVisibility.Read_Write)]
        public override short ReaderSensitivity { get; set; }
    }
}
