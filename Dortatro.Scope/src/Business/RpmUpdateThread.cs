using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Hardware.Interface;

namespace Dortatro.Scope.Business
{
    /// <summary>
    /// While recording, asks the hardware for new RPM values each time a repaint has signalled
    /// ReadyForUpdate, at most once per TimerInterval.
    /// </summary>
    internal class RpmUpdateThread: UpdateThread
    {
        IScopeHardware scopeHardware;

        public IScopeHardware ScopeHardware
        {
            set { scopeHardware = value; }
        }

        protected override void Update()
        {
            // The reply arrives through the hardware's OnUpdateRpmValues event.
            if (scopeHardware != null)
            {
                scopeHardware.RequestUpdateRpmValues();
            }
        }
    }
}
