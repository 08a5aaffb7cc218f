namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Units of the pressure probes. psi is 0, so it is the default.
    /// </summary>
    public enum PressureUnits
    {
        psi,
        kPa,
        bar,
        kgcm2
    }
}
