using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Trigger level in the units of the trigger trace's scale, saved as XML attribute "V".
    /// </summary>
    [Serializable]
    public class TriggerLevel
    {
        private double m_value;

        /// <summary>
        /// Starts at 0.
        /// </summary>
        public TriggerLevel()
        {
        }

        public TriggerLevel(double value)
        {
            m_value = value;
        }

        /// <summary>
        /// The level.
        /// </summary>
        [XmlAttribute("V")]
        public double Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Negates the level, for a trace that is shown inverted.
        /// </summary>
        public void Invert()
        {
            m_value = -m_value;
        }
    }
}
