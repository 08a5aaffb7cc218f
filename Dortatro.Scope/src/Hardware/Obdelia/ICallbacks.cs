/*
 * Lets the OBDELIA helpers report readings, manual threshold and snapshot steps, probe
 * calibration, firmware reprogramming and link state to one receiver that raises the matching
 * events. ObdeliaCommands uses three of these: a progress report after each firmware chunk, a
 * reprogramming request when Open finds another firmware version, and link state changes.
 */
using System;

using Dortatro.Scope.Common.Library;
using DortaTro.Interfaces.PeripheralManager;

namespace Dortatro.Scope.Hardware.Obdelia
{
    /// <summary>
    /// Sink through which the OBDELIA helpers (hardware, commands, threads) report to the adapter
    /// that raises the scope and peripheral events.
    /// </summary>
    interface ICallbacks
    {
        void CallbackUpdateWaveforms(WaveformUpdateEventArgs eventArgs);
        void CallbackUpdateDigitalValues(DigitalUpdateEventArgs eventArgs);
        void CallbackUpdateStatus(UpdateBufferValuesEventArgs eventArgs);
        void CallbackStartManualThreshold(EventArgs eventArgs);
        void CallbackStopManualThreshold(EventArgs eventArgs);
        void CallbackManualThresholdData(ManualThresholdEventArgs eventArgs);
        void CallbackEndSnapshot(EventArgs eventArgs);
        void CallbackAbortSnapshot(EventArgs eventArgs);
        void CallbackProbeCalibrationUpdate(ProbeCalibrationUpdateEventArgs eventArgs);
        void CallbackReprogramingProgress(PeripheralReprogrammingStatusEventArgs3 eventArgs);
        /// <summary>
        /// Raised only when a result moves between -2 and any other value, so repeated timeouts
        /// give one NotCommunicating report.
        /// </summary>
        void CallbackPeripheralCommunicationStatus(PeripheralCommunicationState peripheralCommunicationState);
        void CallbackPeripheralReprogrammingRequest(EventArgs eventArgs);
    }
}
