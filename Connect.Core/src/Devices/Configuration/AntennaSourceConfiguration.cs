namespace Connect.Core.Devices.Configuration
{
    /// <summary>
    /// One antenna of a reader, by the id the *Impl(int internalId) methods take.
    /// </summary>
    public class AntennaSourceConfiguration
    {
        public int InternalId { get; set; }
    }
}
