namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Last peripheral event seen for the scope hardware.
    /// </summary>
    public enum DeviceStatus
    {
        DeviceArrived,
        DeviceRemoved,
        DeviceInitiated
    }
}
