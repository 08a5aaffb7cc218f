namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// The hardware a scope setting was made for. Unknown marks settings from an older file that
    /// did not record it. The member names are written to settings files.
    /// </summary>
    public enum ScopeHardwareType
    {
        ScopeHardwareType_Unknown,
        ScopeHardwareType_NoHardware,
        ScopeHardwareType_Simulator,
        ScopeHardwareType_LSPI,
        ScopeHardwareType_M4,
        ScopeHardwareType_M5,
        ScopeHardwareType_GEP_2channel,
        ScopeHardwareType_OBDELIA_M2
    }
}
