using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Time from the start of the sweep to the trigger point, in seconds, saved as XML attribute "V".
    /// </summary>
    [Serializable]
    public class TriggerDelay
    {
        private double m_value;

        /// <summary>
        /// Starts at 0.
        /// </summary>
        public TriggerDelay()
        {
        }

        public TriggerDelay(double value)
        {
            m_value = value;
        }

        /// <summary>
        /// The delay in seconds.
        /// </summary>
        [XmlAttribute("V")]
        public double Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }
}
