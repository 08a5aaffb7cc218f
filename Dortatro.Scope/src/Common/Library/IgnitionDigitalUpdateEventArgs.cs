/*
 * Event data that carries one IgnitionDigitalValueList; the constructor leaves it null until the
 * property is assigned.
 */
using System;

namespace Dortatro.Scope.Common.Library
{
    public class IgnitionDigitalUpdateEventArgs : EventArgs
    {
        private IgnitionDigitalValueList m_ignitionDigitalList;

        public IgnitionDigitalValueList IgnitionDigitalValueList
        {
            get
            {
                return m_ignitionDigitalList;
            }
            set
            {
                m_ignitionDigitalList = value;
            }
        }

        public IgnitionDigitalUpdateEventArgs()
        {
            
        }
    }
}
