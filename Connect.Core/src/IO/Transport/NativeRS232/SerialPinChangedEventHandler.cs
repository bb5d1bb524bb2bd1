namespace Connect.Core.IO.Transport.NativeRS232
{
    /// <summary>
    /// Represents the method that handles the <see cref="SerialPort.PinChanged"/> event of a <see cref="SerialPort"/> object.
    /// </summary>
    public delegate void SerialPinChangedEventHandler(object sender, SerialPinChangedEventArgs e);
}
