/*
 * Holds one trace's ignition readings for firing, spark and burn time, each with a value, minimum,
 * maximum and display precision. The constructor sets all thirteen fields, so the precision
 * defaults of 2 are always overwritten. Every property can be changed afterward.
 */
namespace Dortatro.Scope.Common.Library
{
    public class IgnitionDigitalValue
    {
        TraceId traceId;

        /// <summary>
        /// The firing, spark and burn-time groups are independent, and nothing here checks that a
        /// value lies between its minimum and maximum.
        /// </summary>
        float firingValue;
        float firingMin;
        float firingMax;
        int firingPrecision = 2;

        float sparkValue;
        float sparkMin;
        float sparkMax;
        int sparkPrecision = 2;

        float burnTimeValue;
        float burnTimeMin;
        float burnTimeMax;
        int burnTimePrecision = 2;

        /// <summary>
        /// Arguments come in groups of value, minimum, maximum and precision for firing, then
        /// spark, then burn time. The groups share types, so passing them in the wrong order still
        /// compiles.
        /// </summary>
        public IgnitionDigitalValue(TraceId traceId, float firingValue, float firingMin, float firingMax, int firingPrecision,
           float sparkValue, float sparkMin, float sparkMax, int sparkPrecision,
           float burnTimeValue, float burnTimeMin, float burnTimeMax, int burnTimePrecision)
        {
            this.traceId = traceId;
            this.firingValue = firingValue;
            this.firingMin = firingMin;
            this.firingMax = firingMax;
            this.firingPrecision = firingPrecision;

            this.sparkValue = sparkValue;
            this.sparkMin = sparkMin;
            this.sparkMax = sparkMax;
            this.sparkPrecision = sparkPrecision;

            this.burnTimeValue = burnTimeValue;
            this.burnTimeMin = burnTimeMin;
            this.burnTimeMax = burnTimeMax;
            this.burnTimePrecision = burnTimePrecision;
        }

        /// <summary>
        /// Checks the value passed in, not a stored field, so callers must pass the reading they
        /// want checked. Only NaN counts as invalid; both infinities pass.
        /// </summary>
        public bool IsValidValue(float value)
        {
            return !float.IsNaN(value);
        }

        public TraceId TraceId
        {
            get { return traceId; }
            set { traceId = value; }
        }

        public float FiringValue
        {
            get { return firingValue; }
            set { firingValue = value; }
        }

        public float FiringMin
        {
            get { return firingMin; }
            set { firingMin = value; }
        }

        public float FiringMax
        {
            get { return firingMax; }
            set { firingMax = value; }
        }

        public int FiringPrecision
        {
            get { return firingPrecision; }
            set { firingPrecision = value; }
        }

        public float SparkValue
        {
            get { return sparkValue; }
            set { sparkValue = value; }
        }

        public float SparkMin
        {
            get { return sparkMin; }
            set { sparkMin = value; }
        }

        public float SparkMax
        {
            get { return sparkMax; }
            set { sparkMax = value; }
        }

        public int SparkPrecision
        {
            get { return sparkPrecision; }
            set { sparkPrecision = value; }
        }

        public float BurnTimeValue
        {
            get { return burnTimeValue; }
            set { burnTimeValue = value; }
        }

        public float BurnTimeMin
        {
            get { return burnTimeMin; }
            set { burnTimeMin = value; }
        }

        public float BurnTimeMax
        {
            get { return burnTimeMax; }
            set { burnTimeMax = value; }
        }

        public int BurnTimePrecision
        {
            get { return burnTimePrecision; }
            set { burnTimePrecision = value; }
        }
    }
}
