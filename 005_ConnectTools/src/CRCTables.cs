namespace Connect.Tools
{
    public partial class CRCTables
    {
        /// <summary>
        /// Public parameterless constructor; its body does no setup of its own.
        /// </summary>
        public CRCTables()
        {
        }
    }
}
