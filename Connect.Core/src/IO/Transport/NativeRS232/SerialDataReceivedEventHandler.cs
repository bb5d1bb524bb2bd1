namespace Connect.Core.IO.Transport.NativeRS232
{
    /// <summary>
    /// Represents the method that will handle the <see cref="SerialPort.DataReceived"/> event of a <see cref="SerialPort"/> object.
    /// </summary>
    /// <param name="sender">The <see cref="SerialPort"/> object raising the event.</param>
    /// <param name="e">A <see cref="SerialDataReceivedEventArgs"/> that contains the event data.</param> 
    public delegate void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e);
}
