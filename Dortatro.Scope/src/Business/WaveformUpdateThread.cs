using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Hardware.Interface;

namespace Dortatro.Scope.Business
{
    /// <summary>
    /// While recording, asks the hardware for new waveform values each time a repaint has signalled
    /// ReadyForUpdate, at most once per TimerInterval.
    /// </summary>
    internal class WaveformUpdateThread: UpdateThread
    {
        IScopeHardware scopeHardware;

        public IScopeHardware ScopeHardware
        {
            set { scopeHardware = value; }
        }

        protected override void Update()
        {
            // The reply arrives through the hardware's OnUpdateWaveformValues event.
            if (scopeHardware != null)
            {
                scopeHardware.RequestUpdateWaveformValues();
            }
        }
    }
}
