using System;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Event argument used to communicate instance of Scope application running on given instance
    /// </summary>
    public class ScopeInstanceEventArgs : EventArgs
    {
        private ScopeInstanceType m_instanceType;

        /// <summary>
        /// The instance type is fixed at construction and is read-only afterwards.
        /// </summary>
        public ScopeInstanceEventArgs(ScopeInstanceType instanceType)
        {
            m_instanceType = instanceType;
        }

        public ScopeInstanceType ScopeInstanceType
        {
            get
            {
                return m_instanceType;
            }
        }
    }
}
