namespace Connect.Core.IO.Transport.NativeRS232
{
    /// <summary>
    /// Represents the method that handles the <see cref="SerialPort.ErrorReceived"/> event of a <see cref="SerialPort"/> object.
    /// </summary>
    public delegate void SerialErrorReceivedEventHandler(object sender, SerialErrorReceivedEventArgs e);
}
