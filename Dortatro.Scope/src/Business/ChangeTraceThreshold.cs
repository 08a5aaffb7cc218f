/*
 * Sets a trace's two threshold values and its slope, either from values given to Execute or from
 * defaults chosen by probe kind when the trace's probe changes. The probe-change handler is
 * created in the constructor and handed out through the TraceProbeChangeEvent property. Both paths
 * write into the trace of NewScopeSettings selected by TraceIdThatCausedChange, then raise
 * OnChangeTraceThresholdEvent with the incoming arguments.
 */
using System;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    public class ChangeTraceThreshold
    {
        /// <summary>
        /// Backing delegate for the public event; null until a handler is added, so each raise
        /// checks it.
        /// </summary>
        private ChangeTraceThresholdEvent onChangeTraceThresholdEvent = null;

        // Handle the change event when a trace probe is different
        TraceProbeChangeEvent traceProbeChangeEvent;

        public event ChangeTraceThresholdEvent OnChangeTraceThresholdEvent
        {
            add
            {
                onChangeTraceThresholdEvent += value;
            }
            remove
            {
                onChangeTraceThresholdEvent -= value;
            }
        }

        public ChangeTraceThreshold()
        {
            traceProbeChangeEvent = new TraceProbeChangeEvent(OnTraceProbeChangeEvent);
        }

        /// <summary>
        /// Change the threshold values and slope for a particular trace
        /// </summary>
        /// <returns></returns>
        public void Execute(
            ThresholdValue thresholdValue1, 
            ThresholdValue thresholdValue2, 
            ThresholdSlope thresholdSlope,
            ScopeSettingsChangeEventArgs eventArgs)
        {
            Trace thisTrace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];

            // Values are copied as given, with no range check here, so any bounds must be kept by
            // the caller.
            thisTrace.ThresholdValue1.Value = thresholdValue1.Value;
            thisTrace.ThresholdValue2.Value = thresholdValue2.Value;
            thisTrace.ThresholdSlope.Slope = thresholdSlope.Slope;

            // Raised after all three fields are written, so handlers see the complete new set.
            if (onChangeTraceThresholdEvent != null)
            {
                onChangeTraceThresholdEvent(this, eventArgs);
            }
        }

        public TraceProbeChangeEvent TraceProbeChangeEvent
        {
            get
            {
                return traceProbeChangeEvent;
            }
        }

        // When the probe changes, we have to also reset
        // the threshold values and slope for the new probe.
        //
        private void OnTraceProbeChangeEvent(object changeTraceProbe, ScopeSettingsChangeEventArgs eventArgs)
        {
            Trace newTrace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];

            // Picks defaults in three cases, all with a downward slope: the injector-pulse-width
            // probe gets 5 and 25, any other calculated probe gets 2.8 and 0, and every other
            // probe gets 0 and 0. The injector case is reached only when IsCalculatedProbe also
            // reports true for that probe.
            if (newTrace.Probe.IsCalculatedProbe())
            {
                // Set the slope to only be down...
                if (newTrace.Probe.Type == TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH)
                {
                    newTrace.ThresholdValue1.Value = 5;
                    newTrace.ThresholdValue2.Value = 25;
                    newTrace.ThresholdSlope.Slope = ThresholdSlope.ThresholdSlopeType.Down;
                }
                else
                {
                    newTrace.ThresholdValue1.Value = 2.8f;
                    newTrace.ThresholdValue2.Value = 0;
                    newTrace.ThresholdSlope.Slope = ThresholdSlope.ThresholdSlopeType.Down;
                }
            }
            else
            {
                // this should be handling "waveform" or raw trace types.
                //
                newTrace.ThresholdValue1.Value = 0;
                newTrace.ThresholdValue2.Value = 0;
                newTrace.ThresholdSlope.Slope = ThresholdSlope.ThresholdSlopeType.Down;
            }

            // Raised on every probe change, even when the defaults equal the values already set.
            if (onChangeTraceThresholdEvent != null)
            {
                onChangeTraceThresholdEvent(this, eventArgs);
            }
        }
    }
}
