/*
 * Selects how the Phase constructor reads its value: as degrees or as radians.
 */
namespace Connect.Tools.Standards
{
    public enum EPhaseType
    {
        Rad,
        Degree
    }
}
