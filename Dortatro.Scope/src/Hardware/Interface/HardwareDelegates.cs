/*
 * Declares the handler types for the hardware layer's events; each gets the hardware as an untyped
 * sender, plus its own event-args type when data is passed or plain EventArgs when nothing is.
 */
using System;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Hardware.Interface
{
    /// <summary>
    /// The four value updates each carry a separate event-args type rather than one shared type.
    /// </summary>
    public delegate void UpdateWaveformValues(object scopeHardware, WaveformUpdateEventArgs eventArgs);
    public delegate void UpdateDigitalValues(object scopeHardware, DigitalUpdateEventArgs eventArgs);
    public delegate void UpdateRpmValues(object scopeHardware, RpmUpdateEventArgs eventArgs);
    public delegate void UpdateIgnitionDigitalValues(object scopeHardware, IgnitionDigitalUpdateEventArgs eventArgs);
    public delegate void OpenHardware(object scopeHardware, ScopeInstanceEventArgs eventArgs);
    public delegate void CloseHardware(object scopeHardware, ScopeInstanceEventArgs eventArgs);
    public delegate void StartRecording(object scopeHardware, EventArgs eventArgs);
    public delegate void StopRecording(object scopeHardware, EventArgs eventArgs);
    /// <summary>
    /// End and abort of a snapshot are separate events, even though
    /// IScopeHardware.EndManualShapshot takes a single abort flag.
    /// </summary>
    public delegate void StartManualSnapshot(object scopeHardware, EventArgs eventArgs);
    public delegate void EndManualSnapshot(object scopeHardware, EventArgs eventArgs);
    public delegate void AbortManualSnapshot(object scopeHardware, EventArgs eventArgs);
    public delegate void StartManualThreshold(object scopeHardware, EventArgs eventArgs);
    public delegate void StopManualThreshold(object scopeHardware, EventArgs eventArgs);
    public delegate void ProbeCalibrationUpdate(object scopeHardware, ProbeCalibrationUpdateEventArgs eventArgs);
}
