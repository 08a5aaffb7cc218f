namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// The scope mode. The member names are written to settings files, so they must not change.
    /// </summary>
    public enum ScopeType
    {
        ScopeType_LabScope,
        ScopeType_GraphingMeter,
        ScopeType_IgnitionScope,
        ScopeType_DigitalMeter
    }
}
