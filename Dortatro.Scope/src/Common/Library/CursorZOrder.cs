using System;
using System.Collections.Generic;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Carries the id of the cursor that was brought to the top.
    /// </summary>
    public class CursorZOrderChangedEventArgs : EventArgs
    {
        private CursorId m_cursorId;

        public CursorZOrderChangedEventArgs(CursorId cursorId)
        {
            m_cursorId = cursorId;
        }

        /// <summary>
        /// The cursor now on top.
        /// </summary>
        public CursorId CursorId
        {
            get { return m_cursorId; }
        }
    }

    /// <summary>
    /// Raised when a cursor is brought to the top.
    /// </summary>
    public delegate void CursorZOrderChangedEventHandler(object sender, CursorZOrderChangedEventArgs args);

    /// <summary>
    /// Drawing order of the cursors: the topmost is drawn last and hit-tested first.
    /// </summary>
    public class CursorZOrder
    {
        private List<CursorId> m_topToBottom = new List<CursorId>();

        /// <summary>
        /// Raised by MoveToTop.
        /// </summary>
        public event CursorZOrderChangedEventHandler CursorZOrderChanged;

        /// <summary>
        /// The cursor ids, topmost first (a copy, so the order may change while it is walked).
        /// </summary>
        public IEnumerable<CursorId> ZOrderTopToBottom
        {
            get { return new List<CursorId>(m_topToBottom); }
        }

        /// <summary>
        /// The cursor ids, bottom first, in drawing order.
        /// </summary>
        public IEnumerable<CursorId> ZOrderBottomToTop
        {
            get
            {
                List<CursorId> order = new List<CursorId>(m_topToBottom);
                order.Reverse();
                return order;
            }
        }

        /// <summary>
        /// Brings the cursor to the top and raises CursorZOrderChanged.
        /// </summary>
        public void MoveToTop(CursorId cursorId)
        {
            m_topToBottom.Remove(cursorId);
            m_topToBottom.Insert(0, cursorId);
            if (CursorZOrderChanged != null)
            {
                CursorZOrderChanged(this, new CursorZOrderChangedEventArgs(cursorId));
            }
        }

        /// <summary>
        /// Drops the ids of cursors that no longer exist and adds new ones at the bottom, keeping
        /// the order of the others.
        /// </summary>
        public void SynchronizeWithCursors(CursorList cursors)
        {
            List<CursorId> ids = new List<CursorId>();
            foreach (Cursor cursor in cursors)
            {
                ids.Add(new CursorId(cursor.Id));
            }
            m_topToBottom.RemoveAll(id => !ids.Contains(id));
            foreach (CursorId id in ids)
            {
                if (!m_topToBottom.Contains(id))
                {
                    m_topToBottom.Add(id);
                }
            }
        }
    }
}
