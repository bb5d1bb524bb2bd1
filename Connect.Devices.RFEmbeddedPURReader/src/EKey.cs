namespace Connect.Devices.RFEmbeddedPURReader
{
    /// <summary>
    /// The tag bytes that introduce the parts of a frame.
    /// </summary>
    public enum EKey : byte
    {
        TagCommand = Consts.CommandStart,
        TagLenght = Consts.LengthStart,
        TagData = Consts.PayloadStart,
        TagChecksum = Consts.ChecksumStart,
    }
}
