/*
 * Read-only view of a frequency: its band, its unit tag, and its value as a uint and as a double.
 */
namespace Connect.Tools.Standards
{
    public interface IFrequency
    {
        EFrequencyType FrequencyType { get; }
        EFrequencyUnit FrequencyUnit { get; }

        uint FrequencyInt { get; }
        double FrequencyDbl { get; }
    }
}
