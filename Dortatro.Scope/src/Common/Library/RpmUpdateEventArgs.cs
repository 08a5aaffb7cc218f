using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Event args for RpmUpdate event.
    /// </summary>
    public class RpmUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// This stays null until a raiser assigns the list, so handlers must allow for null.
        /// </summary>
        private RpmValueList m_rpmList;
        /// <summary>
        /// List of RPM values.
        /// </summary>
        public RpmValueList RpmValueList
        {
            get { return m_rpmList; }
            // The setter keeps the caller's list instance, so later changes to that list show
            // through here.
            set { m_rpmList = value; }
        }
    }
}
