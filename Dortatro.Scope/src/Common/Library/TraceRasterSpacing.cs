using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Vertical spacing between the traces of an ignition raster sweep, in the trace's scale units, saved as XML attribute "V".
    /// </summary>
    [Serializable]
    public class TraceRasterSpacing
    {
        private double m_value;

        /// <summary>
        /// Starts at 0.
        /// </summary>
        public TraceRasterSpacing()
        {
        }

        public TraceRasterSpacing(double value)
        {
            m_value = value;
        }

        /// <summary>
        /// The spacing.
        /// </summary>
        [XmlAttribute("V")]
        public double Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }
}
