namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// One RPM reading with the lowest and highest reading of the recent history.
    /// </summary>
    public class RpmValue
    {
        public RpmValue(int value, int min, int max)
        {
            Value = value;
            Min = min;
            Max = max;
        }

        /// <summary>
        /// The current reading.
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// Lowest reading of the recent history.
        /// </summary>
        public int Min { get; set; }

        /// <summary>
        /// Highest reading of the recent history.
        /// </summary>
        public int Max { get; set; }
    }
}
