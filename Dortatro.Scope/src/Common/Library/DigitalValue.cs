/*
 * Holds one trace's reading with its minimum, maximum, display precision and two pairs of limits,
 * and tests given values against those limits. Both constructors set every limit and the
 * precision, so the field defaults are always overwritten.
 */
namespace Dortatro.Scope.Common.Library
{
    public class DigitalValue
    {
        float digitalValue;
        float minimumDigitalValue;
        float maximumDigitalValue;
        TraceId traceId;

        float highLimit = float.PositiveInfinity;
        float lowLimit = float.NegativeInfinity;
        float averageHighLimit = float.PositiveInfinity;
        float averageLowLimit = float.NegativeInfinity;

        int precision = 2; // defaulted to 2

        public DigitalValue(TraceId id, float value, float min, float max, float highLimit,
            float lowLimit, float averageHighLimit, float averageLowLimit, int precision)
        {
            TraceId = id;
            digitalValue = value;
            minimumDigitalValue = min;
            maximumDigitalValue = max;
            this.precision = precision;

            this.highLimit = highLimit;
            this.lowLimit = lowLimit;
            this.averageHighLimit = averageHighLimit;
            this.averageLowLimit = averageLowLimit;
        }

        /// <summary>
        /// Reuses the normal high and low limits as the average limits.
        /// </summary>
        public DigitalValue(TraceId id, float value, float min, float max, float highLimit, float lowLimit, int precision)
            : this(id, value, min, max, highLimit, lowLimit, highLimit, lowLimit, precision)
        {
        }

        /// <summary>
        /// The check is inclusive: with a high limit of 14, a value of 14 counts as exceeded.
        /// Positive infinity always counts, even when the limit is itself infinite. NaN fails every
        /// comparison, so it never counts; IsValidValue is how callers detect it.
        /// </summary>
        public bool IsHighLimitExceeded(float value)
        {
            if (value >= highLimit || float.IsPositiveInfinity(value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors the high check: the test is inclusive, and negative infinity always counts.
        /// </summary>
        public bool IsLowLimitExceeded(float value)
        {
            if (value <= lowLimit || float.IsNegativeInfinity(value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule as IsHighLimitExceeded, applied to the average limits.
        /// </summary>
        public bool IsAverageHighLimitExceeded(float value)
        {
            if (value >= averageHighLimit || float.IsPositiveInfinity(value))
            {
                return true;
            }

            return false;
        }

        public bool IsAverageLowLimitExceeded(float value)
        {
            if (value <= averageLowLimit || float.IsNegativeInfinity(value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only NaN is invalid; both infinities pass.
        /// </summary>
        public bool IsValidValue(float value)
        {
            return !float.IsNaN(value);
        }

        public float Value
        {
            get { return digitalValue; }
            set { digitalValue = value; }
        }

        /// <summary>
        /// The limit checks here never read Min or Max.
        /// </summary>
        public float Min
        {
            get { return minimumDigitalValue; }
            set { minimumDigitalValue = value; }
        }

        public float Max
        {
            get { return maximumDigitalValue; }
            set { maximumDigitalValue = value; }
        }

        public float HighLimit
        {
            get { return highLimit; }
            set { highLimit = value; }
        }

        public float LowLimit
        {
            get { return lowLimit; }
            set { lowLimit = value; }
        }

        public float AverageHighLimit
        {
            get { return averageHighLimit; }
            set { averageHighLimit = value; }
        }

        public float AverageLowLimit
        {
            get { return averageLowLimit; }
            set { averageLowLimit = value; }
        }

        public int Precision
        {
            get { return precision; }
            set { precision = value; }
        }

        public TraceId TraceId
        {
            get { return traceId; }
            set { traceId = value; }
        }
    }
}
