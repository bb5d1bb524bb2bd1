using System;

namespace Connect.Core.IO.Transport.NativeRS232
{
    /// <summary>
    /// The serial port RS232Transport opens: System.IO.Ports' port, which works on Windows and
    /// Linux alike.
    /// </summary>
    public class SerialPort : System.IO.Ports.SerialPort
    {
    }

    public class SerialDataReceivedEventArgs : EventArgs
    {
    }

    public class SerialErrorReceivedEventArgs : EventArgs
    {
    }

    public class SerialPinChangedEventArgs : EventArgs
    {
    }
}
