/*
 * Defines a hardware layer that is also a playback source: it extends IScopeDataPlayback, so it
 * offers buffer position, frame size and GetWaveforms just as the file data does. The Request
 * methods and the On events come in like-named pairs for waveform, digital and rpm values. The
 * buffer pair is split, with RequestUpdateBufferValues here and OnUpdateBufferValues inherited
 * from the playback interface. Open and Close both take a ScopeInstanceType.
 */
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Data.Interfaces;

namespace Dortatro.Scope.Hardware.Interface
{
    /// <summary>
    /// A scope hardware layer: opens the hardware, records and delivers measured data as events.
    /// </summary>
    public interface IScopeHardware : IScopeDataPlayback
    {
        /// <summary>
        /// Same signature as the handler in IScopeData, so one settings-change event can be handed
        /// to both the data and hardware layers.
        /// </summary>
        void ScopeBusiness_OnScopeSettingsChangeEvent(object scopeBusiness, ScopeSettingsChangeEventArgs eventArgs);
        void ScopeController_OnActivationStatusChange(bool isActivated);
        string FirmwareVersion { get; }
        string HardwareVersion { get; }
        double UpdateTimeSegment { get; set; }
        void RequestUpdateWaveformValues();
        void RequestUpdateDigitalValues();
        void RequestUpdateRpmValues();
        void RequestUpdateBufferValues();
        OpenStatus Open(ScopeInstanceType scopeInstanceType);
        void Close(ScopeInstanceType scopeInstanceType, bool powerOff);
        void Suspend();
        void Resume();
        bool IsOpen();
        void StartRecording();
        void StopRecording();
        bool IsRecording();
        bool IsPlaying();
        void StartManualShapshot(int percentAfter);
        void EndManualShapshot(bool abort);
        /// <summary>
        /// Results come back through out parameters: two threshold values and a slope for the given
        /// trace.
        /// </summary>
        void DoAutomaticThreshold(TraceId traceId, out ThresholdValue value1, out ThresholdValue value2, out ThresholdSlope slope);
        void StartManualThreshold(TraceId traceId);
        void StopManualThreshold();
        void ResetDigitalMinMaxValues();
        void ProbeCalibration(TraceId traceId);
        /// <summary>
        /// Besides the returned scale, it reports a min and max through out parameters.
        /// </summary>
        TraceScale FindBestScale(TraceId traceId, out float min, out float max);
        /// <summary>
        /// Same arguments as ScopeSettingsVerus.CreateScopeSettings, minus the leading hardware
        /// type.
        /// </summary>
        ScopeSettings CreateScopeSettings(ScopeType scopeType, PressureUnits pressureUnits, VacuumUnits vacuumUnits, TemperatureUnits temperatureUnits);
        event UpdateWaveformValues OnUpdateWaveformValues;
        event UpdateDigitalValues OnUpdateDigitalValues;
        event UpdateRpmValues OnUpdateRpmValues;
        event UpdateIgnitionDigitalValues OnUpdateIgnitionDigitalValues;
        event OpenHardware OnOpenHardware;
        event CloseHardware OnCloseHardware;
        event StartRecording OnStartRecording;
        event StopRecording OnStopRecording;
        event StartManualSnapshot OnStartManualSnapshot;
        event EndManualSnapshot OnEndManualSnapshot;
        event AbortManualSnapshot OnAbortManualSnapshot;
        event StartManualThreshold OnStartManualThreshold;
        event StopManualThreshold OnStopManualThreshold;
        event ManualThresholdData OnManualThresholdData;
        event ProbeCalibrationUpdate OnProbeCalibrationUpdate;
    }
}
