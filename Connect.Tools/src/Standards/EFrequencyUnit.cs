/*
 * Unit tag only; nothing here rescales a value when the unit changes.
 */
namespace Connect.Tools.Standards
{
    public enum EFrequencyUnit
    {
        Hz,
        kHz,
        MHz,
        GHz
    }
}
