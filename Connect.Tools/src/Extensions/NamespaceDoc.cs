namespace Connect.Tools.Extensions
{
    /// <summary>
    /// Connect.Tools.Extensions is imported by Connect.Core's files but holds no type of its own yet;
    /// this marker makes the namespace exist in the assembly.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
