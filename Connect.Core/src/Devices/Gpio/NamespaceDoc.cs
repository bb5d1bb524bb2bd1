namespace Connect.Core.Devices.Gpio
{
    /// <summary>
    /// Connect.Core.Devices.Gpio is imported by the Builder but holds no type of its own yet; this marker makes the
    /// namespace exist in the assembly.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
