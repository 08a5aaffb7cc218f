/*
 * Declares the settings commands that the business layer exposes. Callers get read-only access to
 * ScopeSettings and can set SnapshotPercentAfter. Transactions and single changes are opened and
 * closed by bracket calls, and each trace, sweep, trigger, cursor, ignition and unit setting has
 * its own Set or Perform method. Every trace command takes a TraceId first, so one interface
 * serves all traces. The interface itself fixes no call order, and any pairing of Start and End
 * calls is left to the implementation.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business.Interfaces
{
    /// <summary>
    /// Settings changes. Each Set call runs the matching Change chain on a copy of ScopeSettings
    /// and raises OnScopeSettingsChangeEvent once the copy is committed; a refused change leaves
    /// the settings as they were.
    /// </summary>
    public interface IScopeBusinessSettingsCommands
    {
        ScopeSettings ScopeSettings { get; }
        SnapshotPercentAfter SnapshotPercentAfter { get; set; }

        void StartTransaction();
        void EndTransaction();
        /// <summary>
        /// The args are passed by ref, so an implementation may put a new args object in their
        /// place, and the caller then holds that one. The same holds for EndChange and AbortChange.
        /// </summary>
        void StartChange(ref ScopeSettingsChangeEventArgs eventArgs);
        /// <summary>
        /// The compiler picks between these overloads by the type of the first argument, TraceId or
        /// CursorId.
        /// </summary>
        void StartChange(TraceId traceId, ref ScopeSettingsChangeEventArgs eventArgs);
        void StartChange(CursorId cursorId, ref ScopeSettingsChangeEventArgs eventArgs);
        void EndChange(ref ScopeSettingsChangeEventArgs eventArgs);
        void AbortChange(ref ScopeSettingsChangeEventArgs eventArgs);

        void SetScopeType(ScopeType scopeType);
        void ResetDigitalMinMax();

        void SetTraceEnabled(TraceId id, TraceEnabled enabled);
        void SetTraceInverted(TraceId id, TraceInverted inverted);
        void SetTraceCoupling(TraceId id, TraceCoupling coupling);
        void SetTraceFilter(TraceId id, TraceFilter filter);
        void SetTracePeakDetect(TraceId id, TracePeakDetect peakDetect);
        void SetTraceProbe(TraceId id, TraceProbe probe);
        void SetTraceScale(TraceId id, TraceScale scale);
        void SetTraceAutoScale(TraceId id);
        void SetTracePosition(TraceId id, TracePosition position);
        void SetTraceRasterSpacing(TraceId id, TraceRasterSpacing rasterSpacing);
        void SetTraceThresholdSlope(TraceId id, ThresholdSlope thresholdSlope);
        void SetTraceThresholdLevel(TraceId id, ThresholdValue thresholdValue);
        /// <summary>
        /// This takes level and slope in one call, where each of the two calls above sets only one
        /// of them.
        /// </summary>
        void SetTraceThreshold(TraceId id, ThresholdValue thresholdValue, ThresholdSlope thresholdSlope);
        void PerformAutoThreshold(TraceId id);
        void StartManualThreshold(TraceId id);
        void StopManualThreshold();
        /// <summary>
        /// Unlike SetTraceAutoScale, which takes only the id, this method also receives a
        /// DigitalValue.
        /// </summary>
        void PerformAutoScale(TraceId id, DigitalValue digitalValue);
        void PerformTraceAutoFind(TraceId traceId);
        void PerformTraceCalibration(TraceId traceId);

        void SetSweep(Sweep sweep);

        void SetTriggerSource(TriggerSource source);
        void SetTriggerMode(TriggerMode mode);
        void SetTriggerLevel(TriggerLevel level);
        void SetTriggerDelay(TriggerDelay delay);
        void SetTriggerLevelDelay(TriggerLevel level, TriggerDelay delay);
        void SetTriggerSlope(TriggerSlope slope);
        void SetTriggerCylinderNumber(TriggerCylinder cylinderNumber);

        void SetCursorEnabled(CursorEnabled enabled);
        void SetCursorPosition(CursorId id, CursorPosition position);

        void SetIgnitionType(Ignition.Type type);
        void SetIgnitionNumberOfCylinders(uint numberOfCylinders);
        /// <summary>
        /// Firing order and polarity arrive as strings, so the type system does not check their
        /// format.
        /// </summary>
        void SetIgnitionFiringOrder(string firingOrder);
        void SetIgnitionPolarity(string polarity);
        void SetIgnitionNumberOneTrigger(Ignition.Number1Trigger number1Trigger);
        void SetIgnitionRPMFactor(Ignition.RPM_Factor rpmFactor);
        void SetIgnitionEngineStroke(Ignition.Engine_Stroke engineStroke);

        void SetPressureUnits(PressureUnits pressureUnits);
        void SetVacuumUnits(VacuumUnits vacuumUnits);
        void SetTemperatureUnits(TemperatureUnits temperatureUnits);
    }
}
