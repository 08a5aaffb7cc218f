using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// The edge a calculated probe measures on, saved as XML attribute "V" with U or D.
    /// </summary>
    [Serializable]
    public class ThresholdSlope
    {
        /// <summary>
        /// Positive and Negative are other names some callers use for Up and Down.
        /// </summary>
        public enum ThresholdSlopeType
        {
            [XmlEnum(Name = "U")]
            Up,
            [XmlEnum(Name = "D")]
            Down,
            Positive = Up,
            Negative = Down
        }

        private ThresholdSlopeType m_slope = ThresholdSlopeType.Down;

        /// <summary>
        /// Starts at Down, the default of every probe.
        /// </summary>
        public ThresholdSlope()
        {
        }

        public ThresholdSlope(ThresholdSlopeType slope)
        {
            m_slope = slope;
        }

        /// <summary>
        /// Copy constructor. A null argument throws NullReferenceException.
        /// </summary>
        public ThresholdSlope(ThresholdSlope slope)
        {
            m_slope = slope.m_slope;
        }

        /// <summary>
        /// The slope.
        /// </summary>
        [XmlAttribute("V")]
        public ThresholdSlopeType Slope
        {
            get { return m_slope; }
            set { m_slope = value; }
        }
    }
}
