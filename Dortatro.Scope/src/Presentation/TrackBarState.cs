namespace Dortatro.Scope.IsNotSafeToDelete
{
    /// <summary>
    /// States of the playback position slider.
    /// </summary>
    public enum TrackBarState
    {
        /// <summary>Navigation: the user can move the slider.</summary>
        Normal,
        /// <summary>No navigation (playing, or no data): greyed out.</summary>
        Disabled,
        /// <summary>Recording an ignition sweep: shows the progress only.</summary>
        Manual,
        /// <summary>Recording a time-base sweep: shows the progress only.</summary>
        Blinking
    }
}
