namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Units of the vacuum probes.
    /// </summary>
    public enum VacuumUnits
    {
        inHg,
        kPa,
        mmHg
    }
}
