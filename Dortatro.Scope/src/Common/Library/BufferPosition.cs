using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// A sample index or sample count in the waveform buffer, saved as XML attribute "V".
    /// </summary>
    [Serializable]
    public class BufferPosition
    {
        private uint m_value;

        /// <summary>
        /// Starts at 0.
        /// </summary>
        public BufferPosition()
        {
        }

        public BufferPosition(uint value)
        {
            m_value = value;
        }

        /// <summary>
        /// Copy constructor. A null argument throws NullReferenceException.
        /// </summary>
        public BufferPosition(BufferPosition position)
        {
            m_value = position.m_value;
        }

        /// <summary>
        /// The index or count.
        /// </summary>
        [XmlAttribute("V")]
        public uint Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }
}
