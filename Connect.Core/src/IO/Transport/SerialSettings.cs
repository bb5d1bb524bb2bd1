namespace Connect.Core.IO.Transport
{
    /// <summary>
    /// Baud rates; each value is the number the serial port gets.
    /// </summary>
    public enum EBaudRate
    {
        Baud1200 = 1200,
        Baud2400 = 2400,
        Baud4800 = 4800,
        Baud9600 = 9600,
        Baud19200 = 19200,
        Baud38400 = 38400,
        Baud57600 = 57600,
        Baud115200 = 115200,
        Baud230400 = 230400,
        Baud460800 = 460800,
        Baud921600 = 921600,
    }

    /// <summary>
    /// Data bits per character; each value is the bit count.
    /// </summary>
    public enum EDataBits
    {
        Databits5 = 5,
        Databits6 = 6,
        Databits7 = 7,
        Databits8 = 8,
    }

    public enum EHandshake
    {
        Off,
        RtsCts,
        RtsXOnXOff,
        XOnXOff,
    }

    public enum EParity
    {
        NoParity,
        Even,
        Odd,
        Mark,
        Space,
    }

    public enum EStopBits
    {
        StopBits0,
        StopBits1,
        StopBits15,
        StopBits2,
    }
}
