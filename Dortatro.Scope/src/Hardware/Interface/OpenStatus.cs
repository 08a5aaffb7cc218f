namespace Dortatro.Scope.Hardware.Interface
{
    /// <summary>
    /// Result of IScopeHardware.Open.
    /// </summary>
    public enum OpenStatus
    {
        /// <summary>No hardware layer or no scope found.</summary>
        NoHardware,
        /// <summary>The hardware is held by another instance (e.g. recording).</summary>
        InUse,
        /// <summary>The hardware is open.</summary>
        Open,
        /// <summary>The hardware is open but does not communicate.</summary>
        OpenNoComm,
        /// <summary>The scope reported an error.</summary>
        ScopeError
    }
}
