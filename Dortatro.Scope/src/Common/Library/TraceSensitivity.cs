namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Another name some callers use for the peak detect (sensitivity) setting of a trace.
    /// </summary>
    public static class TraceSensitivity
    {
        /// <summary>
        /// Peak_Detect is TracePeakDetect.PeakDetectStatus.On.
        /// </summary>
        public static class TraceSensitivityType
        {
            public const TracePeakDetect.PeakDetectStatus Peak_Detect = TracePeakDetect.PeakDetectStatus.On;
        }
    }
}
