namespace Connect.Tools
{
    /// <summary>
    /// Bit order, kept apart from Endianess. LSBFirst is 0.
    /// </summary>
    public enum EEndianess
    {
        LSBFirst = 0,
        MSBFirst = 1,
    }
}
