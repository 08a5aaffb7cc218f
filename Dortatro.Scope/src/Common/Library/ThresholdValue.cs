using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Threshold level of a calculated probe (frequency, pulse width…) in the probe's units,
    /// saved as XML attribute "V".
    /// </summary>
    [Serializable]
    public class ThresholdValue
    {
        private float m_value;

        /// <summary>
        /// Starts at 0.
        /// </summary>
        public ThresholdValue()
        {
        }

        public ThresholdValue(float value)
        {
            m_value = value;
        }

        /// <summary>
        /// Copy constructor. A null argument throws NullReferenceException.
        /// </summary>
        public ThresholdValue(ThresholdValue value)
        {
            m_value = value.m_value;
        }

        /// <summary>
        /// The threshold level.
        /// </summary>
        [XmlAttribute("V")]
        public float Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }
}
