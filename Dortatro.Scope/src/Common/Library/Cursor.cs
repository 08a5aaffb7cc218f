using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// A time cursor: its id, its position in seconds from the start of the sweep and whether it
    /// is shown. Item "Cursor" of the saved CursorList.
    /// </summary>
    [Serializable]
    public class Cursor
    {
        private CursorId m_id = new CursorId();
        private CursorPosition m_position = new CursorPosition();
        private CursorEnabled m_enabled = new CursorEnabled();
        private bool m_isModifiablePosition = true;

        /// <summary>
        /// A hidden cursor with id 0 at position 0.
        /// </summary>
        public Cursor()
        {
        }

        /// <summary>
        /// Deep copy. A null argument throws NullReferenceException.
        /// </summary>
        public Cursor(Cursor cursor)
        {
            m_id = new CursorId(cursor.m_id);
            m_position = new CursorPosition(cursor.m_position);
            m_enabled = new CursorEnabled(cursor.m_enabled.Value);
            m_isModifiablePosition = cursor.m_isModifiablePosition;
        }

        /// <summary>
        /// The cursor id, 1 or 2.
        /// </summary>
        public CursorId Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// Position in seconds from the start of the sweep.
        /// </summary>
        public CursorPosition Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        /// <summary>
        /// Whether the cursor is shown.
        /// </summary>
        public CursorEnabled Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        /// <summary>
        /// True when the user may move the cursor.
        /// </summary>
        [XmlIgnore]
        public bool IsModifiablePosition
        {
            get { return m_isModifiablePosition; }
        }

        /// <summary>
        /// Cursors measure recorded data as well as live data, so they stay movable in playback.
        /// </summary>
        public void SetAttibuteVisibility(bool inPlaybackMode)
        {
            m_isModifiablePosition = true;
        }
    }
}
