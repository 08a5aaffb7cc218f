using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Cylinder number the ignition scope triggers on, saved as XML attribute "V".
    /// </summary>
    [Serializable]
    public class TriggerCylinder
    {
        private uint m_value;

        /// <summary>
        /// Starts at 0.
        /// </summary>
        public TriggerCylinder()
        {
        }

        public TriggerCylinder(uint value)
        {
            m_value = value;
        }

        /// <summary>
        /// The cylinder number.
        /// </summary>
        [XmlAttribute("V")]
        public uint Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// The cylinder number as text, as the ignition plots label it.
        /// </summary>
        public override string ToString()
        {
            return m_value.ToString();
        }
    }
}
