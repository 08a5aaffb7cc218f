/*
 * Asks the assigned scope hardware to refresh its buffer values from the UpdateThread worker,
 * which runs Update on Start and after each ReadyForUpdate signal, then waits out the rest of the
 * 1000 ms interval.
 */
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Hardware.Interface;

namespace Dortatro.Scope.Business
{
    internal class BufferUpdateThread: UpdateThread
    {
        IScopeHardware scopeHardware;

        internal BufferUpdateThread()
        {
            this.TimerInterval = 1000;
        }

        public IScopeHardware ScopeHardware
        {
            set { scopeHardware = value; }
        }

        protected override void Update()
        {
            // Does nothing until the ScopeHardware setter has run.
            if (scopeHardware != null)
            {
                scopeHardware.RequestUpdateBufferValues();
            }
        }
    }
}
