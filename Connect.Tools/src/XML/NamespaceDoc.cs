namespace Connect.Tools.XML
{
    /// <summary>
    /// Connect.Tools.XML is imported by Connect.Core's files but holds no type of its own yet;
    /// this marker makes the namespace exist in the assembly.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
