/*
 * Frequency band tag. LF is 0, so default(EFrequencyType) is LF, not UHF.
 */
namespace Connect.Tools.Standards
{
    public enum EFrequencyType
    {
        LF = 0,
        HF = 1,
        UHF = 2,
    }
}
