/*
 * Describes the data path of the business layer. Handler methods take waveform, digital, RPM,
 * ignition and buffer updates from the hardware or data source, and matching events pass them on
 * to business-layer subscribers.
 */
using Dortatro.Scope.Common.Library;
using DortaTro.Interfaces.PeripheralManager;
using TALTANOR.PrintService.Interface;

namespace Dortatro.Scope.Business.Interfaces
{
    public interface IScopeBusinessDataUpdate
    {
        void ScopeHardware_OnWaveformDataUpdate(object scopeHardware, WaveformUpdateEventArgs eventArgs);
        void ScopeHardware_OnDigitalDataUpdate(object scopeHardware, DigitalUpdateEventArgs eventArgs);
        void ScopeHardware_OnRpmDataUpdate(object scopeHardware, RpmUpdateEventArgs eventArgs);
        void ScopeHardware_OnIgnitionDigitalDataUpdate(object scopeHardware, IgnitionDigitalUpdateEventArgs eventArgs);
        void ScopeHardware_OnUpdateBufferValues(object scopeHardware, UpdateBufferValuesEventArgs eventArgs);
        void ScopeData_OnUpdateBufferValues(object scopeHardware, UpdateBufferValuesEventArgs eventArgs);

        /// <summary>
        /// ScopeHardware can be read and written, while ScopeData can only be assigned.
        /// </summary>
        Hardware.Interface.IScopeHardware ScopeHardware { get; set; }
	    Data.Interfaces.IScopeData ScopeData { set; }
        /// <summary>
        /// The business events use the same event-args types as the handlers above, so an update
        /// can be passed on without conversion.
        /// </summary>
        event BusinessDataUpdate OnBusinessWaveformDataUpdate;
        event BusinessDigitalDataUpdate OnBusinessDigitalDataUpdate;
        event BusinessRpmDataUpdate OnBusinessRpmDataUpdate;
        event BusinessIgnitionDigitalDataUpdate OnBusinessIgnitionDigitalDataUpdate;
        event Data.Interfaces.UpdateBufferValues OnUpdateBufferValues;
    }
}
