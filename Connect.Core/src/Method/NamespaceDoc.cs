namespace Connect.Core.Method
{
    /// <summary>
    /// Connect.Core.Method is imported by the Builder but holds no type of its own yet; this marker makes the
    /// namespace exist in the assembly.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
