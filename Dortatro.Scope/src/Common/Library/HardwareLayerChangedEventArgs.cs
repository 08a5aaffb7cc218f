/*
 * Event data giving the scope hardware type after a hardware layer change. The type is fixed at
 * construction.
 */
using System;

namespace Dortatro.Scope.Common.Library
{
    public class HardwareLayerChangedEventArgs:EventArgs
    {
        private ScopeHardwareType m_hardwareType;

        public HardwareLayerChangedEventArgs(ScopeHardwareType hardwareType)
        {
            m_hardwareType = hardwareType;
        }

        public ScopeHardwareType HardwareType
        {
            get { return m_hardwareType; }
        }

    }
}
