using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Whether a cursor is shown, saved as XML attribute "V". Starts off.
    /// </summary>
    [Serializable]
    public class CursorEnabled
    {
        private bool m_enabled;

        public CursorEnabled()
        {
        }

        public CursorEnabled(bool enabled)
        {
            m_enabled = enabled;
        }

        /// <summary>
        /// Switches between shown and hidden.
        /// </summary>
        public void Switch()
        {
            m_enabled = !m_enabled;
        }

        /// <summary>
        /// True when the cursor is shown.
        /// </summary>
        [XmlAttribute("V")]
        public bool Value
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }
    }
}
