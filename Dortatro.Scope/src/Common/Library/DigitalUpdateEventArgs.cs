/*
 * Event data carrying a DigitalValueList, which is null until set through the property.
 */
using System;

namespace Dortatro.Scope.Common.Library
{
    public class DigitalUpdateEventArgs : EventArgs
    {
        private DigitalValueList m_digitalList;

        public DigitalValueList DigitalValueList
        {
            get { return m_digitalList; }
            set { m_digitalList = value; }
        }
    }
}
